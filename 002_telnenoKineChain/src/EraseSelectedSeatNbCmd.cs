namespace telneno.KineChain
{
    #region Class
    /// <summary>
    /// Command to erase the seat # currently stored in the associate KC ACM
    /// </summary>
    public class EraseSelectedSeatNbCmd : KcCommand
    {
        #region Constructor
        public EraseSelectedSeatNbCmd(ushort nSeat) : 
            base(
                nSeat, EChainCommand.KC_ERA_SELECTED_SEATNB, 0xa55a
        ) { }
        #endregion
    }
    #endregion
}
