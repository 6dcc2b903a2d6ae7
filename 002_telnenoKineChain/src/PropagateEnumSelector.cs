namespace telneno.KineChain
{
    #region Class
    /// <summary>
    /// Returns the eChainCommand result of the ACM seat above for the single seat given as parameter.
    /// </summary>
    public class PropagateEnumSelector : KcCommand
    {
        #region Constructor
        public PropagateEnumSelector(ushort nSeat, bool bEnable) : 
            base(
                nSeat, EChainCommand.KC_PROPAGATE_ENUMSELECTOR, bEnable ? MessageConsts.ENABLE_PROPAGATE_ENUMSELECTOR : MessageConsts.DISABLE_PROPAGATE_ENUMSELECTOR
        ) { }
        #endregion
    }
    #endregion
}
