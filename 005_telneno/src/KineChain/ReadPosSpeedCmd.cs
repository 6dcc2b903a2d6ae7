/*
 * Reads position and speed for whichever command code the caller passes in. Asking for 24-bit
 * positions sets bit 15 of the data word. Otherwise the data word is 0.
 */
namespace telneno.KineChain
{
    public class ReadPosSpeedCmd : KcCommand
    {
        //
        // Constants
        //
        private const ushort DATA_DEFAULT_POSITION = 0;
        private const ushort DATA_24B_POSITION = ((ushort)1 << 15);



        //
        // Methods
        //
        public ReadPosSpeedCmd(ushort nSeat, EChainCommand eChainCommand, bool b24BitPosition) :
                               base(nSeat, eChainCommand,
                                    b24BitPosition ? DATA_24B_POSITION : DATA_DEFAULT_POSITION)
        {
        }
    }
}
