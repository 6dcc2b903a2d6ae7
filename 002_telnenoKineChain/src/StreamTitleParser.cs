/*
 * Reads eight title bytes through KcByteParser under the keys "7" to "0", then drops any zero
 * bytes so only the non-zero characters remain.
 */
using System.Collections.Generic;
using System.Linq;

namespace telneno.KineChain
{
    /// <summary>
    /// StreamTitle parser
    /// </summary>
    public class StreamTitleParser : KcByteParser
    {
        public const int MAX_SIZE = 128;

        protected override string[] Fields
        {
            get { return g_asField; }
        }

        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue,
            object[] aParameters)
        {
            base.Fill(oResponse, cFieldValue, aParameters);

            // ToList takes a snapshot of the matches first, because removing while enumerating the
            // dictionary would throw; every value is unboxed as byte.
            foreach (KeyValuePair<string, object> oField in
                cFieldValue.Where(oField => (byte) oField.Value == 0).ToList())
            {
                cFieldValue.Remove(oField.Key);
            }
        }

        public static bool IsTitleExpired(IDictionary<string, object> cFieldValue)
        {
            // Returns true only when no entry was removed and all eight bytes are 0xFF; removing
            // any zero byte changes the count and gives false.
            if (cFieldValue.Count == g_asField.Length)
            {
                return cFieldValue.All(oField => (byte) oField.Value == 0xff);
            }

            return false;
        }

        private static readonly string[] g_asField = new[]
        {
            "7",
            "6",
            "5",
            "4",
            "3",
            "2",
            "1",
            "0"
        };
    }
}
