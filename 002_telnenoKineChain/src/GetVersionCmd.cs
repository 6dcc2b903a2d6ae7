namespace telneno.KineChain
{
    /// <summary>
    /// Command to request application software version information.
    /// </summary>
    public class GetVersionCmd : KcCommand
    {
        /// <summary>
        /// Used to define what target the command should be applied to.
        /// </summary>
        public enum CmdTargetType
            : int
        {
            /// <summary>
            /// A Cozmo firmware version will be requested to the ACM application.
            /// </summary>
            MainCpu = 0,
            /// <summary>
            /// A IOP firmware version will be requested to the ACM application.
            /// It is ignored for Cozmo Gen2 targets.
            /// </summary>
            IoProcessor = 1,
            /// <summary>
            /// Smart actuator 0 Hub version
            /// </summary>
            SmartActuator0 = 2,
            /// <summary>
            /// Smart actuator 1 Hub version
            /// </summary>
            SmartActuator1 = 3,
            /// <summary>
            /// Smart actuator 2 Hub version
            /// </summary>
            SmartActuator2 = 4,
            /// <summary>
            /// A RIF firmware version will be requested to the ACM application.
            /// </summary>
            Remote = 10,
            /// <summary>
            /// A Cozmo2 firmware version will be requested to the ACM application.
            /// </summary>
            MainCpu2 = 11
         }
        /// <summary>
        /// Creates a Get Version command
        /// </summary>
        /// <param name="nSeat">ID of the seat of the ACM / actuator to send the message to</param>
        /// <param name="eTargetType">Where on the ACM / actuator the software were to be read on</param>
        public GetVersionCmd(ushort nSeat, CmdTargetType eTargetType)
            : base(nSeat, EChainCommand.GetVersion, (ushort)eTargetType)
        {
        }
    }
}
