/*
 * Dispatches chain responses to parsers registered per chain command. Parse looks the parser up
 * under a lock. ValidateAndParse then insists on exactly DATA_SIZE data bytes and lets the
 * subclass Fill a fresh name-to-value dictionary.
 */
using System.Collections.Generic;

namespace telneno.KineChain
{
	public abstract class KcResponseParser
	{
		private static readonly IDictionary<EChainCommand, KcResponseParser> g_cCommandParser = new Dictionary<EChainCommand, KcResponseParser>();
		protected const int DATA_SIZE = 8;

		public static void Register(EChainCommand eChainCommand, KcResponseParser oParser)
		{
			lock(g_cCommandParser)
			{
				// The first parser registered for a command wins; later registrations for that
				// command are silently ignored.
				if(!g_cCommandParser.ContainsKey(eChainCommand))
					g_cCommandParser.Add(eChainCommand, oParser);
			}
		}

		public static IDictionary<string, object> Parse(KcResponse oResponse, object[] aParameters = null)
		{
			KcResponseParser oParser;

			lock(g_cCommandParser)
			{
				if(!g_cCommandParser.TryGetValue(oResponse.ChainCommand, out oParser))
					throw new System.Exception(string.Format("No Response Parser registered for Chain Command {0}.", oResponse.ChainCommand));
			}

			return oParser.ValidateAndParse(oResponse, aParameters);
		}

		private IDictionary<string, object> ValidateAndParse (KcResponse oResponse, object[] aParameters)
		{
			// This check is what lets every subclass read eight bytes without bounds checks; seven
			// or nine bytes throw FormatException here.
			if(oResponse.Data.Length != DATA_SIZE)
				throw new System.FormatException(string.Format("Response Data Size ({0}) is different from required size ({1}).", oResponse.Data.Length, DATA_SIZE));

			var cFieldValue = new Dictionary<string, object>();

			Fill(oResponse, cFieldValue, aParameters);

			return cFieldValue;
		}

		protected abstract void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters);
	}
}
