/*
 * Names two program status values, "Error" and "Busy", for the KcByteParser base to fill from the
 * reply. The class adds nothing else, so this list's order and length define the result.
 */
namespace telneno.KineChain
{
    /// <summary>
    /// the program status parser
    /// </summary>
    public class ProgramStatusParser : KcByteParser
    {
        #region Properties

        protected override string[] Fields
        {
            get { return g_asField; }
        }
        #endregion
        #region Fields

        private static readonly string[] g_asField = new[]
                                                         {
                                                             "Error",
                                                             "Busy",
                                                         };
        #endregion
    }
}
