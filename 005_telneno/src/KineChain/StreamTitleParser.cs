/*
 * Decodes one 8-byte chunk of a stream title. The fields are named "7" down to "0" and their byte
 * values come from KcByteParser. Zero bytes are then removed, so only the real characters remain.
 */
using System.Collections.Generic;
using System.Linq;

namespace telneno.KineChain
{
    public class StreamTitleParser : KcByteParser
    {
        //
        // Constants
        //
        public const int MAX_SIZE = 128;
        /// <summary>
        /// Names are in descending order, so the dictionary keys give each character's position
        /// within the chunk.
        /// </summary>
        private static readonly string[] g_asField = {"7", "6", "5", "4", "3", "2", "1", "0"};


        //
        // Properties
        //
        protected override string[] Fields
        {
            get { return g_asField; }
        }


        //
        // Methods
        //
        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
        {
            base.Fill(oResponse, cFieldValue, aParameters);
            
            // ToList copies the matches first, so entries can be removed without changing the
            // collection being enumerated.
            foreach (KeyValuePair<string, object> oField in cFieldValue.Where(oField => (byte)oField.Value == 0).ToList())
            {
                cFieldValue.Remove(oField.Key);
            }
        }


        /// <summary>
        /// Only true when all eight entries survived the zero removal and every one is 255. A chunk
        /// with any zero byte therefore never counts as expired.
        /// </summary>
        public static bool IsTitleExpired(IDictionary<string, object> cFieldValue)
        {
            return cFieldValue.Count == g_asField.Length &&
                   cFieldValue.All(oField => (byte)oField.Value == 255);
        }
    }
}
