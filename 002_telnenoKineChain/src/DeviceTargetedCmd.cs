using System;
using System.Collections.Generic;

namespace telneno.KineChain
{
    #region Class DeviceTargetedCmd
    /// <summary>
    /// Standard KC command with a device target.
    /// </summary>
    public class DeviceTargetedCmd : KcCommand
    {
        #region EDeviceType
        /// <summary>
        /// The type of data that a command can request.
        /// </summary>
        public enum EDeviceType : ushort
        {
            /// <summary>
            /// Kinetone bootloader
            /// </summary>
            KcaBootloader = 1,

            /// <summary>
            /// Kinetone acm application
            /// </summary>
            KcaApplication = 2,

            /// <summary>
            /// Core RIF
            /// </summary>
            Rif = 3,

            /// <summary>
            /// Hub
            /// </summary>
            Hub = 4,
            
            /// <summary>
            /// Motion Control
            /// </summary>
            Acm = 5,

            /// <summary>
            /// Motion Control. Gen2.
            /// </summary>
            Acm2 = 6,

            /// <summary>
            /// Scorpion master or actuator. Uses the Acm2 protocol interface.
            /// </summary>
            Scorpion = 14,

            /// <summary>
            /// Motion Control, C2000. Gen2
            /// </summary>
            AcmC2000 = 16,
        }
        #endregion 
        #region Fields

        private const ushort MOTION_STATE = 0xf0;

        private static readonly Dictionary<Tuple<EChainCommand, EDeviceType>, ushort[]>
            g_cActivationKey = new Dictionary<Tuple<EChainCommand,EDeviceType>,ushort[]>
        {
            { 
                new Tuple<EChainCommand,EDeviceType>(
                    EChainCommand.KC_GETSERIAL_NUMBER,
                    EDeviceType.Acm
                ),
                new ushort[]{ 0x0000, 0x0000, 0x0000, 0x0000, 0x0000, 0x0000 } 
            },
            { 
                new Tuple<EChainCommand,EDeviceType>(
                    EChainCommand.KC_GET_MEASUREMENTS1,
                    EDeviceType.Acm
                ),
                new ushort[]{ 0x0000, 0x0000, 0x0000, 0x0000, 0x0000, 0x0000 } 
            },
        };
        #endregion
        #region Constructor
        private DeviceTargetedCmd(ushort nSeat, EChainCommand eChainCommand, EDeviceType eDevice) 
            : base(nSeat, eChainCommand, (ushort)eDevice) { }
        private DeviceTargetedCmd(
            ushort nSeat, EChainCommand eChainCommand, EDeviceType eDevice, 
            ushort nMotionState, ushort[] anSetPoint
            )
            : base(nSeat, eChainCommand, (ushort)eDevice, nMotionState, anSetPoint) { }

        public static DeviceTargetedCmd Create(ushort nSeat, EChainCommand eChainCommand, EDeviceType eTarget)
        {
            Tuple<EChainCommand, EDeviceType> cKey = 
                new Tuple<EChainCommand, EDeviceType>(eChainCommand, eTarget);
            if (g_cActivationKey.ContainsKey(cKey))
            {
                return new DeviceTargetedCmd(
                    nSeat, eChainCommand, eTarget, 
                    MOTION_STATE, g_cActivationKey[cKey]
                );
            }

            return new DeviceTargetedCmd(nSeat, eChainCommand, eTarget);
        }
        #endregion
    }
    #endregion
}
