namespace telneno.KineChain
{
    /// <summary>
    /// To read the stream title
    /// </summary>
    public class GetStreamTitleCmd : KcCommand
    {
        /// <summary>
        /// Constructor for the stream title retrieval command.
        /// </summary>
        /// <param name="nSeat">The KC seat at which the command should be interpreted.</param>
        /// <param name="nPacketIndex">The index of the packet being read.</param>
        public GetStreamTitleCmd(ushort nSeat, ushort nPacketIndex) : base(
                nSeat, EChainCommand.KC_GET_STREAM_TITLE,
                (ushort)(nPacketIndex * 8 << 8)
        ) { }

    }
}
