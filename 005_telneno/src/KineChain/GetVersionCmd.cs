/*
 * Requests a module version, using the target enum value itself as the data word. MainCpu through
 * SmartActuator2 send 0 to 4, and Remote and MainCpu2 send 10 and 11.
 */
namespace telneno.KineChain
{
    public class GetVersionCmd : KcCommand
    {
        //
        // Types
        //
        public enum CmdTargetType
        {
            MainCpu,
            IoProcessor,
            SmartActuator0,
            SmartActuator1,
            SmartActuator2,
            /// <summary>
            /// Explicit values leave 5 to 9 unused. Adding a member after MainCpu2 would continue
            /// from 12.
            /// </summary>
            Remote = 10,            
            MainCpu2 = 11,
        };


        //
        // Methods
        //
        public GetVersionCmd(ushort nSeat, CmdTargetType eTargetType) :
                             base(nSeat, EChainCommand.kModuleVersion, (ushort)(int)eTargetType)
        {
        }
    }
}
