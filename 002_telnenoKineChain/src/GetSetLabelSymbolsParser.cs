/*
 * Reads a seven-character label and stores it under "Label".
 */
namespace telneno.KineChain
{
    #region GetSetLabelSymbolsParser
    public class GetSetLabelSymbolsParser : KcStringParser
    {
        #region Protected Property
        protected override int Length
        {
            // Because this is 7 rather than 8, KcStringParser skips the first reply byte and
            // stores the other seven in reverse order.
            get { return 7; }
        }
        #endregion
        #region Protected Method
        protected override string GetFieldName(KcResponse oResponse)
        {
            return "Label";
        }
        #endregion
    }
    #endregion
}
