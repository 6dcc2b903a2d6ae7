namespace telneno.KineChain
{
    #region GetSelectedSeatNbCmd
    /// <summary>
    /// Command to validate the seat # of the selected module
    /// </summary>
    public class GetSelectedSeatNbCmd : KcCommand
    {
        #region Constructor

        public GetSelectedSeatNbCmd(ushort nSeat) 
            : base(
                nSeat, EChainCommand.KC_GET_SELECTED_SEATNB, 0x8000
        ) { }

        #endregion
    }
    #endregion
}
