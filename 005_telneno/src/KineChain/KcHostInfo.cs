/*
 * Reads host details out of a space-separated identification string of KEY:value tokens. Each
 * property reruns the regex lookup on every access and then converts the raw text. A missing key
 * throws, except for the port: any failure there, whether a missing key or a non-numeric value,
 * falls back to 1000.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace telneno.KineChain
{
	public class KcHostInfo
	{
		private const int DEFAULT_PORT = 1000;

		private readonly string m_sUdpString;

		public int HostNumber
		{
			get { return System.Convert.ToInt32(GetValue("KinechainHubNumber", m_sUdpString)); }
		}
		public IPAddress IpAddress
		{
			get { return IPAddress.Parse(ConvertIpAddress(GetValue("DHCPIP", m_sUdpString))); }
		}
		public string MacAddress
		{
			get { return ConvertMacAddr(GetValue("MAC", m_sUdpString)); }
		}
		public string SubnetMask
		{
			get { return ConvertIpAddress(GetValue("DHCPMASK", m_sUdpString)); }
		}
		public string Gateway
		{
			get { return ConvertIpAddress(GetValue("DHCPGATEWAY", m_sUdpString)); }
		}
		public int Port
		{
			get { return GetPort(); }
		}

		public KcHostInfo(string sUdpString)
		{
			m_sUdpString = sUdpString;
		}

		private static string ConvertMacAddr(string sMacAddress)
		{
			// Dash-separated decimal parts become two-digit hex joined by colons, so "10-255"
			// gives "0A:FF"; text without dashes is returned unchanged.
			var asMac = sMacAddress.Split('-');

			if(asMac.Length <= 1)
				return sMacAddress;

			var cMac = new System.Collections.Generic.List<string>();

			foreach(var sByte in asMac)
				cMac.Add(string.Format("{0:X2}", System.Convert.ToInt32(sByte)));

			return string.Join(":", cMac.ToArray());
		}

		private static string ConvertIpAddress(string sIpAddress)
		{
			// The raw value separates its octets with colons, and swapping them for dots gives the
			// dotted form that IPAddress.Parse accepts.
			return sIpAddress.Replace(':', '.');
		}

		private static string GetValue(string sMatchString, string sCompleteString)
		{
			// The captured value is everything after KEY: up to the next space.
			var oRegex = new Regex(string.Format("{0}\\:([^ ]+)", sMatchString));
			var oMatch = oRegex.Match(sCompleteString);

			if(oMatch.Success)
				return oMatch.Groups[1].Value;

			throw new System.Exception("Unexpected identification string");
		}

		private int GetPort()
		{
			int nPort;

			try
			{
				nPort = System.Convert.ToInt32(GetValue("TCPPORT", m_sUdpString));
			}
			catch
			{
				nPort = DEFAULT_PORT;
			}

			return nPort;
		}
	}
}
