/*
 * Builds a command aimed at one device type on a seat's chain, sending the device type as the data
 * word. Create looks up the (command, device) pair in a fixed table. A listed pair gets the
 * constructor that also carries a motion state and that pair's set-point array. Any other pair
 * gets the plain constructor.
 */
using System;
using System.Collections.Generic;

namespace telneno.KineChain
{
    public class DeviceTargetedCmd : KcCommand
    {
        //
        // Types
        //
        public enum EDeviceType : ushort
        {
            KcaBootloader = 1,
            KcaApplication = 2,
            Rif = 3,
            Hub = 4,
            Acm = 5,
            Acm2 = 6
        };
        /// <summary>
        /// Set-point arrays for the (command, device) pairs that need the longer command form.
        /// Create passes a listed array as it is, together with MOTION_STATE. A pair that is not in
        /// this table never carries a motion state.
        /// </summary>
        private static readonly Dictionary<Tuple<EChainCommand, EDeviceType>, ushort[]> g_cActivationKey =
                                        new Dictionary<Tuple<EChainCommand, EDeviceType>, ushort[]>
        {
            {
                new Tuple<EChainCommand, EDeviceType>(EChainCommand.kRtcControl, EDeviceType.Acm),
                new ushort[] {0, 0, 0, 0, 0, 0}
            },
            {
                new Tuple<EChainCommand, EDeviceType>(EChainCommand.kAntennaState, EDeviceType.Acm),
                new ushort[] {0, 0, 0, 0, 0, 0}
            }
        };
        /// <summary>
        /// Motion state sent only with commands whose pair is found in g_cActivationKey.
        /// </summary>
        private const ushort MOTION_STATE = 240;


        //
        // Methods
        //
        private DeviceTargetedCmd(ushort nSeat, EChainCommand eChainCommand, EDeviceType eDevice) :
                                  base(nSeat, eChainCommand, (ushort)eDevice)
        {
        }


        private DeviceTargetedCmd(ushort nSeat, EChainCommand eChainCommand, EDeviceType eDevice,
                                  ushort nMotionState, ushort[] anSetPoint) :
                                  base(nSeat, eChainCommand, (ushort)eDevice, nMotionState, anSetPoint)
        {
        }


        public static DeviceTargetedCmd Create(ushort nSeat, EChainCommand eChainCommand, EDeviceType eTarget)
        {
            Tuple<EChainCommand, EDeviceType> tKey = new Tuple<EChainCommand, EDeviceType>(eChainCommand, eTarget);

            // Tuple has value equality, so a fresh key built from the same command and device
            // finds the stored entry.
            if (g_cActivationKey.ContainsKey(tKey))
            {
                return new DeviceTargetedCmd(nSeat, eChainCommand, eTarget, MOTION_STATE, g_cActivationKey[tKey]);
            }
            else
            {
                return new DeviceTargetedCmd(nSeat, eChainCommand, eTarget);
            }
        }
    }
}
