using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace telneno.KineChain
{
    public class KcHostInfo
    {
        /// <summary>
        /// Port number by default.
        /// </summary>
        private const int DEFAULT_PORT = 1000;

        /// <summary>
        /// Udp string containing information on the hub.
        /// </summary>
        private readonly string m_sUdpString;

        /// <summary>
        /// Hub number.
        /// </summary>
        public int HostNumber
        {
            get
            {
                return Convert.ToInt32(GetValue("KinechainHubNumber", m_sUdpString));
            }
        }

        /// <summary>
        /// Ip address of the hub.
        /// </summary>
        public IPAddress IpAddress
        {
            get
            {
                return IPAddress.Parse(ConvertIpAddress(GetValue("DHCPIP", m_sUdpString)));
            }
        }

        /// <summary>
        /// MAC address of the chain.
        /// </summary>
        public string MacAddress
        {
            get
            {
                return ConvertMacAddr(GetValue("MAC", m_sUdpString));
            }
        }

        /// <summary>
        /// Subnet mask of the host.
        /// </summary>
        public string SubnetMask
        {
            get
            {
                return ConvertIpAddress(GetValue("DHCPMASK", m_sUdpString));
            }        
        }

        /// <summary>
        /// Gateway of the host.
        /// </summary>
        public string Gateway
        {
            get
            {
                return ConvertIpAddress(GetValue("DHCPGATEWAY", m_sUdpString));
            }
        }

        /// <summary>
        /// Port for TCP/UDP communication with this chain
        /// </summary>
        public int Port
        {
            get
            {
                return GetPort();
            }
        }

        #region Constructor(s)
        public KcHostInfo(string sUdpString)
        {
            m_sUdpString = sUdpString;
        }
        #endregion

        #region Private method(s)
        private static string ConvertMacAddr(string sMacAddress)
        {
            string[] asMac = sMacAddress.Split(new char[] { '-' });
            if (asMac.Length > 1)
            {
                List<string> cMac = new List<string>();
                foreach (string sByte in asMac)
                    cMac.Add(String.Format("{0:X2}", Convert.ToInt32(sByte)));

                return String.Join<string>(":", cMac.ToArray());
            }
            return sMacAddress;
        }

        private static string ConvertIpAddress(string sIpAddress)
        {
            return sIpAddress.Replace(':', '.');
        }

        /// <summary>
        /// Parse given string to find given pattern.
        /// </summary>
        /// <param name="sMatchString">Given pattern to find.</param>
        /// <param name="sCompleteString">The string in which the parsing is made.</param>
        private static string GetValue(string sMatchString, string sCompleteString)
        {
            // Build regex according to pattern
            Regex regex = new Regex(String.Format("{0}\\:([^ ]+)", sMatchString));

            // Search for pattern
            Match m = regex.Match(sCompleteString);
            if (m.Success)
                return m.Groups[1].Value;
            else
                throw new Exception("Unexpected identification string");
        }

        /// <summary>
        /// Extract host port from UDP string.
        /// </summary>
        private int GetPort()
        {
            try
            {
                return Convert.ToInt32(GetValue("TCPPORT", m_sUdpString));
            }
            catch
            {
                return DEFAULT_PORT;
            }
        }
        #endregion
    }
}
