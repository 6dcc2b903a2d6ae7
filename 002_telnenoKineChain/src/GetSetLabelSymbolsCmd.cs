namespace telneno.KineChain
{
    #region GetSetLabelSymbolsCmd
    public class GetSetLabelSymbolsCmd : KcCommand
    {
        #region Constructor
        public GetSetLabelSymbolsCmd(ushort nSeat, bool bClear, bool bWrite, ushort nPosition, char sCharacter)
            : base(nSeat, EChainCommand.GetSetLabelSymbols,
                (ushort)((bClear ? 0x8000 : 0) | (bWrite ? 0x4000 : 0) | ((nPosition << 8) & 0x700) | (sCharacter & 0xff))
        )
        { }
        #endregion
    }
    #endregion
}
