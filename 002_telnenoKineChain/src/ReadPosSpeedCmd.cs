namespace telneno.KineChain
{
    #region Class
    /// <summary>
    /// Command to get the 16 bits or 24 bits position and the 16 bits speed 
    /// </summary>
    public class ReadPosSpeedCmd : KcCommand
    {
        #region Fields
        private const ushort DATA_DEFAULT_POSITION = 0x0000;
        private const ushort DATA_24B_POSITION = 0x8000;
        #endregion
        #region Constructor
        public ReadPosSpeedCmd(ushort nSeat, EChainCommand eChainCommand, bool b24BitPosition)
            : base(nSeat, eChainCommand, b24BitPosition ? DATA_24B_POSITION : DATA_DEFAULT_POSITION) { }
        #endregion
    }
    #endregion
}
