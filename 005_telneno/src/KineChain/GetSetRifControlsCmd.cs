/*
 * Reads send 0. A write sets the bit numbered by the ERifParam value and puts nValue at bit 15, so
 * parameter 1 with value 1 gives 0x8002.
 */
namespace telneno.KineChain
{
    public class GetSetRifControlsCmd : KcCommand
    {
        //
        // Methods
        //
        public GetSetRifControlsCmd(ushort nSeat, bool bRead, ushort? nValue, ERifParam? otype) :
                                    base(nSeat, EChainCommand.KC_GETSET_RIFCONTROLS,
                                         (ushort)(bRead ? 0 : ((1 << (int)otype.Value) +
                                                               (nValue.Value << 15))))
        {
        }
    }
}
