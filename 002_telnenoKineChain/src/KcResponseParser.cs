using System;
using System.Collections.Generic;
using System.Collections;

namespace telneno.KineChain
{
    public abstract class KcResponseParser
    {
        /// <summary>
        /// Expected response data size.
        /// </summary>
        protected const int DATA_SIZE = 8;

        /// <summary>
        /// Dictionnary to relate command to their own parser.
        /// </summary>
        private static readonly IDictionary<EChainCommand, KcResponseParser> g_cCommandParser = new Dictionary<EChainCommand, KcResponseParser>();

        protected abstract void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters);


        #region Public service(s)
        /// <summary>
        /// Associate given command to specific parser.
        /// </summary>
        /// <param name="eChainCommand">Command whose response is parsed.</param>
        /// <param name="oParser">Parser to use for the response of given command.</param>
        public static void Register(EChainCommand eChainCommand, KcResponseParser oParser)
        {
            lock (g_cCommandParser)
            {
                if (!g_cCommandParser.ContainsKey(eChainCommand))
                    g_cCommandParser.Add(eChainCommand, oParser);
            }
        }

        /// <summary>
        /// Parse the response according to its associated parser.
        /// </summary>
        public static IDictionary<string, object> Parse(KcResponse oResponse,  object[] aParameters = null)
        {
            // Get response parser
            KcResponseParser oParser;
            lock (g_cCommandParser)
            {
                if (!g_cCommandParser.TryGetValue(oResponse.ChainCommand, out oParser))
                    throw new Exception(string.Format("No Response Parser registered for Chain Command {0}.", oResponse.ChainCommand));
            }

            // Validate and parse response
            return oParser.ValidateAndParse(oResponse, aParameters);
        }
        #endregion

        #region Methods

        #region ValidateAndParse
        private IDictionary<string, object> ValidateAndParse(KcResponse oResponse, object[] aParameters)
        {
            // Response data must be exactly of required size.
            if (oResponse.Data.Length != DATA_SIZE)
                throw new FormatException(
                    string.Format("Response Data Size ({0}) is different from required size ({1}).", oResponse.Data.Length, DATA_SIZE));

            // Get result
            Dictionary<string, object> cFieldValue = new Dictionary<string, object>();
            Fill(oResponse, cFieldValue, aParameters);
            return cFieldValue;
        }
        #endregion

        #endregion
    }
}
