/*
 * Runs console networking tools (netsh, ping, tracert), optionally under other credentials, and
 * parses their text output to list adapters and to read or change an adapter's IPv4 settings. An
 * instance keeps the credentials given to its constructor, and every instance method goes through
 * CallProcessAdmin, which starts the tool hidden, captures standard output and blocks until that
 * output ends. ChangeNetwork issues netsh commands in a fixed order: clear DNS, set the address,
 * add DNS servers, then disable and re-enable the adapter. GetNetWorkCard and GetNetwork read
 * netsh output by fixed column positions and recognise both English and French labels.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Text;

namespace telneno
{
    /// <summary>
    /// This class centralizes all network commands with Netsh tool in a process call with different parameters
    /// </summary>
    /// <remarks>http://msdn.microsoft.com/fr-FR/library/aa919903(v=winembedded.50).aspx</remarks>
    public class Network
    {
        /// <summary>
        /// Credentials kept for every instance call; a blank sUser makes the tools run as the
        /// current user.
        /// </summary>
        private readonly string sDomaineName;
        private readonly string sUser;
        private readonly SecureString oPass;

        public Network(string sUser, SecureString oPass, string sDomaineName)
        {
            this.sDomaineName = sDomaineName;
            this.sUser = sUser;
            this.oPass = oPass;
        }

        /// <summary>
        /// Copies the plain password into a SecureString one character at a time, so both
        /// constructors end with the same field state.
        /// </summary>
        public Network(string sUser, string sPass, string sDomaineName)
        {
            var secureString = new SecureString();
            foreach (var value in sPass)
                secureString.AppendChar(value);

            this.sDomaineName = sDomaineName;
            this.sUser = sUser;
            this.oPass = secureString;
        }

        /// <summary>
        /// this method call a process with a RunAs option
        /// </summary>
        /// <param name="sFileName">process path</param>
        /// <param name="sArgument">process arguments</param>
        /// <returns>process output</returns>
        public string CallProcessAdmin(string sFileName, string sArgument)
        {
            return CallProcessAdmin(sFileName, sArgument, sDomaineName, sUser, oPass);
        }

        /// <summary>
        /// Returns the tool's raw output text; nothing is parsed, and the same applies to Trace.
        /// </summary>
        public string Ping(string sUrl)
        {
            return CallProcessAdmin("Ping", sUrl);
        }

        public string Trace(string sUrl)
        {
            return CallProcessAdmin("tracert", sUrl);
        }

        /// <summary>
        /// Alternate credentials are applied only when sUser is not blank. Output is decoded with
        /// code page 437 and returned whole; standard error is not captured, so only what the tool
        /// writes to standard output reaches the caller.
        /// </summary>
        public static string CallProcessAdmin(string sFileName, string sArgument, string sDomaineName, string sUser, SecureString oPass)
        {
            var process = new Process();
            var startInfo = new ProcessStartInfo(sFileName, sArgument);
            startInfo.StandardOutputEncoding = Encoding.GetEncoding("cp437");

            if (!string.IsNullOrWhiteSpace(sUser))
            {
                startInfo.UserName = sUser;
                startInfo.Password = oPass;
                startInfo.Domain = sDomaineName;
            }

            // UseShellExecute must be false for output redirection and for starting under another
            // user name.
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = false;
            startInfo.RedirectStandardInput = false;
            process.StartInfo = startInfo;
            process.Start();

            // ReadToEnd blocks until the tool closes its output, which is what makes consecutive
            // calls run one after another.
            var sOutput = process.StandardOutput.ReadToEnd();
            process.Dispose();
            return sOutput;
        }

        /// <summary>
        /// Get all network card name 
        /// </summary>
        /// <returns>name arrays of network cards</returns>
        public string[] GetNetWorkCard()
        {
            var oInterfaces = new List<string>();
            // Each line is split at column 43: the name is everything from index 43 on, and lines
            // shorter than 44 characters are skipped. The first three lines are treated as heading
            // and never read. Splitting on '\n' leaves a trailing '\r' on each line, which Trim
            // removes.
            var sAllNetworkCard = CallProcessAdmin("netsh", "interface ipv4 show interface");
            var aAllNetworkCards = sAllNetworkCard.Split('\n');

            for (var i = 3; i < aAllNetworkCards.Length; i++)
            {
                if (aAllNetworkCards[i].Length < 44) continue;

                var interfaceName = aAllNetworkCards[i].Substring(43).Trim();

                if (!string.IsNullOrWhiteSpace(interfaceName))
                    oInterfaces.Add(interfaceName);
            }

            return oInterfaces.ToArray();
        }

        /// <summary>
        /// change network card parameters
        /// </summary>
        /// <param name="sResult">output message info</param>
        /// <param name="sNetWorkCard">networkcard name</param>
        /// <param name="bDHCP">is DHCP enable? if not, STATIC parameters are taken to fill, else NULL is provided</param>
        /// <param name="sIp">IP address</param>
        /// <param name="sMask">IP masque</param>
        /// <param name="sGate">IP Gate</param>
        /// <param name="sDns1">IP Dns 1</param>
        /// <param name="sDns2">IP Dns 2</param>
        /// <returns></returns>
        public bool ChangeNetwork(out string sResult, string sNetWorkCard, bool bDHCP, string sIp, string sMask, string sGate, string sDns1, string sDns2)
        {
            try
            {
                // DNS servers are cleared first in both modes so no earlier servers remain; in
                // DHCP mode none are added back.
                CallProcessAdmin("netsh", string.Format("interface ipv4 delete dns \"{0}\" all", SafeArg(sNetWorkCard)));

                if (bDHCP)
                {
                    // In DHCP mode the address, mask, gateway and DNS arguments are not used.
                    CallProcessAdmin("netsh", string.Format("interface ip set address \"{0}\" dhcp",
                                          SafeArg(sNetWorkCard)));
                }
                else
                {
                    CallProcessAdmin("netsh", string.Format("interface ip set address \"{0}\" static {1} {2} {3} 1",
                                           SafeArg(sNetWorkCard), SafeValue(sIp), SafeValue(sMask), SafeValue(sGate)));

                    if (!string.IsNullOrWhiteSpace(sDns1))
                    {
                        CallProcessAdmin("netsh", string.Format("interface ipv4 add dns \"{0}\" {1}",
                                               SafeArg(sNetWorkCard), SafeValue(sDns1)));
                    }

                    if (!string.IsNullOrWhiteSpace(sDns2))
                    {
                        CallProcessAdmin("netsh", string.Format("interface ipv4 add dns \"{0}\" {1}",
                                               SafeArg(sNetWorkCard), SafeValue(sDns2)));
                    }
                }

                // The adapter is disabled and re-enabled after the changes; any exception along
                // the way ends in false with the exception message.
                RestartNetWorkCard(sNetWorkCard);

                sResult = "OK";
                return true;
            }
            catch (Exception e)
            {
                sResult = e.Message;
                return false;
            }
        }

        /// <summary>
        /// get the current parameters of networkcard 
        /// </summary>
        /// <param name="sResult">output message info</param>
        /// <param name="sNetWorkCard">networkcard name</param>
        /// <param name="bDHCP">is DHCP enable? if not, STATIC parameters are taken to get, else NULL is provided</param>
        /// <param name="sIp">IP address</param>
        /// <param name="sMask">IP masque</param>
        /// <param name="sGate">IP Gate</param>
        /// <param name="sDns1">IP Dns 1</param>
        /// <param name="sDns2">IP Dns 2</param>
        /// <returns></returns>
        public bool GetNetwork(out string sResult, string sNetWorkCard, out bool bDHCP, out string sIp,
                                      out string sMask, out string sGate, out string sDns1, out string sDns2)
        {
            // These defaults (DHCP on, empty strings) are what the caller gets for any setting
            // whose line is not found, and also on failure.
            bDHCP = true;
            sIp = "";
            sMask = "";
            sGate = "";
            sDns1 = "";
            sDns2 = "";

            try
            {
                var sInfo = CallProcessAdmin(@"C:\Windows\System32\netsh.exe",
                                             string.Format("interface ip show config name=\"{0}\"", SafeArg(sNetWorkCard)));
                var aInfo = sInfo.Split('\n');
                // Parsing starts at the third line. Each line is split at column 42 into a label
                // and a value, and lines shorter than 44 characters are skipped.
                for (var i = 2; i < aInfo.Length; i++)
                {
                    if (aInfo[i].Length < 44) continue;
                    var sType = aInfo[i].Substring(0, 42).Trim();
                    var sValue = aInfo[i].Substring(42).Trim();

                    // The DHCP line is the one whose label mentions DHCP but neither DNS nor WINS.
                    // Yes and oui mean true, no and non mean false, and anything else goes to
                    // bool.TryParse, which yields false when the text does not parse.
                    if (sType.IndexOf("DHCP", StringComparison.OrdinalIgnoreCase) >= 0 &&
                        sType.IndexOf("DNS", StringComparison.OrdinalIgnoreCase) < 0 &&
                        sType.IndexOf("WINS", StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        bool bDHCP2;
                        if (sValue.Equals("yes", StringComparison.OrdinalIgnoreCase) || sValue.Equals("oui", StringComparison.OrdinalIgnoreCase))
                            bDHCP2 = true;
                        else if (sValue.Equals("no", StringComparison.OrdinalIgnoreCase) || sValue.Equals("non", StringComparison.OrdinalIgnoreCase))
                            bDHCP2 = false;
                        else
                            bool.TryParse(sValue, out bDHCP2);

                        bDHCP = bDHCP2;
                    }
                    else if (sType.IndexOf("IP", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        sIp = FormatIP(sValue);
                    }
                    else if (sType.IndexOf("sous-réseau", StringComparison.OrdinalIgnoreCase) >= 0 ||
                             sType.IndexOf("Subnet", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        sMask = FormatIP(sValue);
                    }
                    else if ((sType.StartsWith("Passerelle", StringComparison.OrdinalIgnoreCase) ||
                              sType.IndexOf("Gateway", StringComparison.OrdinalIgnoreCase) >= 0) &&
                             sType.IndexOf("metric", StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        sGate = FormatIP(sValue);
                    }
                    else if (sType.IndexOf("DNS", StringComparison.OrdinalIgnoreCase) >= 0 &&
                             sType.IndexOf("suffix", StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        // A DNS line gives the first server. The next line is taken as the second
                        // server when its label part, cut at any '(', is blank, because netsh
                        // lists further servers under an empty label.
                        sDns1 = FormatIP(sValue);
                        if (i + 1 < aInfo.Length &&
                            (string.IsNullOrWhiteSpace(aInfo[i + 1].Substring(0, 42).Trim().Split('(')[0])))
                            sDns2 = FormatIP(aInfo[i + 1]);
                    }
                }

                sResult = "OK";
                return true;
            }
            catch (Exception e)
            {
                sResult = e.Message;
                return false;
            }
        }

        private static string FormatIP(string sValue)
        {
            sValue = sValue.Trim();
            try
            {
                if (sValue.Contains('(') && sValue.Contains(')'))
                    return sValue.Split('(')[1].Split(' ')[1].Split(')')[0];
            }
            catch (Exception)
            {

            }

            return sValue;
        }

        /// <summary>
        /// Removes double quotes so a value cannot end the quoted netsh argument early; null passes
        /// through as null.
        /// </summary>
        private static string SafeArg(string sValue) => sValue?.Replace("\"", string.Empty);

        private static string SafeValue(string sValue) => SafeArg(sValue)?.Replace(" ", string.Empty);

        /// <summary>
        /// Disable then enable; because each call waits for netsh's output to end, enabling starts
        /// only after disabling has finished.
        /// </summary>
        public void RestartNetWorkCard(string sNetWorkCard)
        {
            CallProcessAdmin("netsh", string.Format("interface set interface \"{0}\" DISABLED", SafeArg(sNetWorkCard)));
            CallProcessAdmin("netsh", string.Format("interface set interface \"{0}\" ENABLED", SafeArg(sNetWorkCard)));
        }
    }
}
