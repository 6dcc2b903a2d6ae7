/*
 * The label is seven characters, read through the forward KcStringParser path. That path skips the
 * first byte and stores the text under "Label".
 */
namespace telneno.KineChain
{
    public class GetSetLabelSymbolsParser : KcStringParser
    {
        //
        // Properties
        //
        protected override int Length
        {
            get { return 7; }
        }

        protected override string GetFieldName(KcResponse oResponse)
        {
            return "Label";
        }
    }
}
