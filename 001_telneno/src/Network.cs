/*
 * Runs command-line tools such as netsh, ping and tracert as a hidden child process, optionally
 * under a stored domain user and password, and returns their captured standard output as text.
 * Every instance method goes through the static CallProcessAdmin with the credentials captured by
 * a constructor. Reading and changing a card's IPv4 settings is done by building netsh argument
 * strings and, for reads, by slicing the fixed-width columns of its output. Static helpers convert
 * MAC addresses between PhysicalAddress, colon-separated text and a 32-bit integer made from the
 * last four bytes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security;
using System.Text;

namespace telneno
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class Network
    {
        /// <summary>
        /// Domain, user and password are passed to every command. An empty or whitespace user makes
        /// commands run under the current account, and the other two are then ignored.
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
        /// Copies each character of the plain string into a new SecureString. A null sPass throws
        /// in the foreach.
        /// </summary>
        public Network(string sUser, string sPass, string sDomaineName)
        {
            var oPassWordSecret = new SecureString();
            foreach (var c in sPass)
            {
                oPassWordSecret.AppendChar(c);
            }

            this.sDomaineName = sDomaineName;
            this.sUser = sUser;
            this.oPass = oPassWordSecret;
        }

        /// <summary>
        /// Uses the credentials stored by the constructor.
        /// </summary>
        public string CallProcessAdmin(string sFileName, string sArgument)
        {
            return CallProcessAdmin(sFileName, sArgument, sDomaineName, sUser, oPass);
        }

        /// <summary>
        /// Runs ping with sUrl as its whole argument string; whether the host answered is known
        /// only from the returned text.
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
        /// Appel de programme avec droit élevé.
        /// </summary>
        public static string CallProcessAdmin(string sFileName, string sArgument, string sDomaineName, string sUser, SecureString oPass)
        {
            // The process is never waited on explicitly; ReadToEnd below blocks until the child
            // closes its standard output, so the call returns only after the command has finished
            // writing.
            var oProcess = new Process();
            var oProcessStartInfo = new ProcessStartInfo(sFileName, sArgument);

            // On force le encoding
            oProcessStartInfo.StandardOutputEncoding = Encoding.GetEncoding("cp437");

            // Credentials are set only for a non-blank user; otherwise the process runs as the
            // caller.
            if (!String.IsNullOrWhiteSpace(sUser))
            {
                // Utilisateur et mot de passe ?
                oProcessStartInfo.UserName = sUser;
                oProcessStartInfo.Password = oPass;
                oProcessStartInfo.Domain = sDomaineName;
            }
            // UseShellExecute must be false both for output redirection and for the UserName,
            // Password and Domain fields to be used.
            oProcessStartInfo.UseShellExecute = false;
            oProcessStartInfo.CreateNoWindow = true;
            oProcessStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // Only standard output is captured, so messages a command writes to standard error
            // never reach the returned string.
            oProcessStartInfo.RedirectStandardOutput = true;
            oProcessStartInfo.RedirectStandardError = false;
            oProcessStartInfo.RedirectStandardInput = false;
            oProcess.StartInfo = oProcessStartInfo;
            oProcess.Start();

            // Attendre une réponse.
            string sOutput = oProcess.StandardOutput.ReadToEnd();
            oProcess.Dispose();
            return sOutput;
        }

        /// <summary>
        /// Lists the names in netsh's IPv4 interface table by skipping the first three output lines
        /// and taking each remaining line from column 43 onward, where the name column starts.
        /// Lines shorter than 44 characters are ignored.
        /// </summary>
        public string[] GetNetWorkCard()
        {
            var aListCard = new System.Collections.Generic.List<string>();

            // Splitting on '\n' alone leaves a trailing '\r' on each line, which the Trim below
            // removes.
            string[] aLines = CallProcessAdmin("netsh", "interface ipv4 show interface").Split('\n');
            for (int i = 3; i < aLines.Length; i++)
            {
                if (aLines[i].Length >= 44)
                {
                    var sNetworkCardName = aLines[i].Substring(43).Trim();
                    if (!String.IsNullOrWhiteSpace(sNetworkCardName))
                    {
                        aListCard.Add(sNetworkCardName);
                    }
                }
            }
            return aListCard.ToArray();
        }

        /// <summary>
        /// Applies a whole IPv4 setup to one card. DNS servers are cleared first, then the address
        /// is switched to DHCP or set statically, DNS is re-added only in the static case, and
        /// finally the card is cycled off and on. The netsh output of each step is discarded, so
        /// true and "OK" mean only that no exception was thrown, not that netsh accepted the
        /// settings.
        /// </summary>
        public bool ChangeNetwork(out string sResult, string sNetWorkCard, bool bDHCP, string sIp, string sMask, string sGate, string sDns1, string sDns2)
        {
            try
            {
                // Supprimer DNS.
                CallProcessAdmin("netsh", String.Format("interface ipv4 delete dns \"{0}\" all", sNetWorkCard));

                if (bDHCP)
                {
                    CallProcessAdmin("netsh", String.Format("interface ip set address \"{0}\" dhcp", sNetWorkCard));
                }
                else
                {
                    CallProcessAdmin("netsh", String.Format("interface ip set address \"{0}\" static {1} {2} {3} 1", sNetWorkCard, sIp, sMask, sGate));
                    // Each DNS server is added only when given, so an empty sDns1 with a set sDns2
                    // makes sDns2 the only and first server after the earlier delete.
                    if (!String.IsNullOrWhiteSpace(sDns1))
                    {
                        CallProcessAdmin("netsh", String.Format("interface ipv4 add dns \"{0}\" {1}", sNetWorkCard, sDns1));
                    }
                    if (!String.IsNullOrWhiteSpace(sDns2))
                    {
                        CallProcessAdmin("netsh", String.Format("interface ipv4 add dns \"{0}\" {1}", sNetWorkCard, sDns2));
                    }
                }
                // Runs after all settings are written, so the card comes back up with them.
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
        /// Reads a card's settings by parsing netsh show config output. Each line is split at
        /// column 42 into a label and a value, and the label is matched by English or French
        /// keywords to choose which output receives the value. Outputs keep their defaults (DHCP
        /// true, empty strings) for any label that is not found. An exception returns false with
        /// its message.
        /// </summary>
        public bool GetNetwork(out string sResult, string sNetWorkCard, out bool bDHCP, out string sIp, out string sMask, out string sGate, out string sDns1, out string sDns2)
        {
            bDHCP = true;
            sIp = "";
            sMask = "";
            sGate = "";
            sDns1 = "";
            sDns2 = "";

            try
            {
                // netsh is called by full path here, while the other methods rely on the search
                // path.
                string[] aLines = CallProcessAdmin(@"C:\Windows\System32\netsh.exe", String.Format(@"interface ip show config name=""{0}""", sNetWorkCard)).Split('\n');
                // The first two lines are skipped, and only lines of at least 44 characters, long
                // enough for the label column plus a value, are parsed.
                for (int i = 2; i < aLines.Length; i++)
                {
                    if (aLines[i].Length >= 44)
                    {
                        string sAdName = aLines[i].Substring(0, 42).Trim();
                        string sValue = aLines[i].Substring(42).Trim();

                        // A DHCP label that mentions neither DNS nor WINS is taken as the DHCP
                        // on/off line. Its value may be yes/no, oui/non or true/false; anything
                        // else fails TryParse and leaves DHCP false.
                        if (sAdName.IndexOf("DHCP", StringComparison.OrdinalIgnoreCase) >= 0 &&
                            sAdName.IndexOf("DNS", StringComparison.OrdinalIgnoreCase) < 0 &&
                            sAdName.IndexOf("WINS", StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            bool bResult = false;
                            if (sValue.Equals("yes", StringComparison.OrdinalIgnoreCase) ||
                                sValue.Equals("oui", StringComparison.OrdinalIgnoreCase))
                            {
                                bResult = true;
                            }
                            else
                            {
                                if (sValue.Equals("no", StringComparison.OrdinalIgnoreCase) ||
                                    sValue.Equals("non", StringComparison.OrdinalIgnoreCase))
                                {
                                    bResult = false;
                                }
                                else
                                {
                                    Boolean.TryParse(sValue, out bResult);
                                }
                            }
                            bDHCP = bResult;
                        }
                        else
                        {
                            // The checks run in this order, so a label containing IP anywhere
                            // (case-insensitive) is read as the address before the mask, gateway
                            // and DNS tests are reached.
                            if (sAdName.IndexOf("IP", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                sIp = FormatIP(sValue);
                            }
                            else
                            {
                                // Mask values pass through FormatIP, which keeps only the second
                                // word inside parentheses when parentheses are present.
                                if (sAdName.IndexOf("sous-réseau", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    sAdName.IndexOf("Subnet", StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    sMask = FormatIP(sValue);
                                }
                                else
                                {
                                    // Gateway labels that mention a metric are excluded, so only
                                    // the address line fills sGate.
                                    if ((sAdName.StartsWith("Passerelle", StringComparison.OrdinalIgnoreCase) ||
                                          sAdName.IndexOf("Gateway", StringComparison.OrdinalIgnoreCase) >= 0) &&
                                         sAdName.IndexOf("metric", StringComparison.OrdinalIgnoreCase) < 0)
                                    {
                                        sGate = FormatIP(sValue);
                                    }
                                    else
                                    {
                                        // A DNS label without "suffix" gives the first server. If
                                        // the next line's label column is blank, ignoring anything
                                        // after a '(', that continuation line is taken as the
                                        // second server.
                                        if (sAdName.IndexOf("DNS", StringComparison.OrdinalIgnoreCase) >= 0 &&
                                            sAdName.IndexOf("suffix", StringComparison.OrdinalIgnoreCase) < 0)
                                        {
                                            sDns1 = FormatIP(sValue);

                                            if (i + 1 < aLines.Length && String.IsNullOrWhiteSpace(aLines[i + 1].Substring(0, 42).Trim().Split('(')[0]))
                                            {
                                                // The whole continuation line is passed in; FormatIP
                                                // trims it, which drops the blank label column.
                                                sDns2 = FormatIP(aLines[i + 1]);
                                            }
                                        }
                                    }
                                }
                            }
                        }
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
                {
                    return sValue.Split('(')[1].Split(' ')[1].Split(')')[0];
                }
            }
            catch (Exception)
            {
            }
            return sValue;
        }

        /// <summary>
        /// The two netsh calls run in sequence and their output is discarded, so a failed disable
        /// does not stop the enable.
        /// </summary>
        public void RestartNetWorkCard(string sNetWorkCard)
        {
            CallProcessAdmin("netsh", String.Format("interface set interface \"{0}\" DISABLED", sNetWorkCard));
            CallProcessAdmin("netsh", String.Format("interface set interface \"{0}\" ENABLED", sNetWorkCard));
        }

        /// <summary>
        /// Mac-address of the selected network card. eg: 180373D8377E
        /// </summary>
        public static string GetMac(NetworkInterface oNic)
        {
            return oNic.GetPhysicalAddress().ToString();
        }

        /// <summary>
        /// Look for matching mac-address
        /// </summary>
        public static bool CompareLastFourBytes(PhysicalAddress oMac1, PhysicalAddress oMac2)
        {
            // Matches addresses of any length by their last four bytes only. An address shorter
            // than four bytes never matches.
            byte[] mac1 = oMac1.GetAddressBytes();
            byte[] mac2 = oMac2.GetAddressBytes();
            if (mac1.Length < 4 || mac2.Length < 4) return false;
            return Enumerable.SequenceEqual(mac1.Skip(mac1.Length - 4), mac2.Skip(mac2.Length - 4));
        }

        /// <summary>
        /// Unique mac address as integer
        /// </summary>
        public static int MacToInteger(PhysicalAddress oAddressToConvert)
        {
            // Packs bytes 2 to 5 of the address into an int, most significant byte first, so the
            // first two bytes are lost. For example, 18-03-73-D8-37-7E gives 0x73D8377E. The
            // address needs at least six bytes, or Array.Copy throws.
            byte[] macBytes = oAddressToConvert.GetAddressBytes();
            byte[] intBytes = new byte[4];
            Array.Copy(macBytes, 2, intBytes, 0, 4);
            // Reversing on little-endian hosts makes the copied bytes read as big-endian on any
            // host.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(intBytes);
            }
            return BitConverter.ToInt32(intBytes, 0);
        }

        /// <summary>
        /// Same mac address
        /// </summary>
        public static PhysicalAddress IntegerToMac(int nAddressValue, byte[] aFirstTwoBytes = null)
        {
            // Inverse of MacToInteger: the int fills bytes 2 to 5 big-endian, and aFirstTwoBytes,
            // when given, supplies bytes 0 and 1, which otherwise stay zero. A value of 0 always
            // yields an all-zero six-byte address, even when aFirstTwoBytes is given.
            byte[] macBytes = new byte[6];
            if (nAddressValue != 0)
            {
                byte[] intBytes = BitConverter.GetBytes(nAddressValue);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(intBytes);
                }

                macBytes[0] = (aFirstTwoBytes != null && aFirstTwoBytes.Length > 0) ? aFirstTwoBytes[0] : (byte)0;
                macBytes[1] = (aFirstTwoBytes != null && aFirstTwoBytes.Length > 1) ? aFirstTwoBytes[1] : (byte)0;
                macBytes[2] = intBytes[0];
                macBytes[3] = intBytes[1];
                macBytes[4] = intBytes[2];
                macBytes[5] = intBytes[3];
            }
            return new PhysicalAddress(macBytes);
        }

        public static PhysicalAddress ConvertStringToMac(string sPhysicalAddress)
        {
            // Convert "18:03:73:d8:37:7e" To "18-03-73-D8-37-7E"
            return PhysicalAddress.Parse(sPhysicalAddress.Trim().ToUpper().Replace(':', '-'));
        }

        public static string ConvertMacToString(PhysicalAddress oPhysicalAddress)
        {
            // convert 180373d8377e -> 18:03:73:D8:37:7E
            return String.Join(":", oPhysicalAddress.GetAddressBytes().Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// For addresses of six or more bytes, skips the first two bytes and prefixes "::". For
        /// example, 18-03-73-D8-37-7E gives "::73:D8:37:7E". Shorter addresses are returned in
        /// full.
        /// </summary>
        public static string ConvertMacToStringExcludeFirstByte(PhysicalAddress oPhysicalAddress)
        {
            var aAddress = oPhysicalAddress.GetAddressBytes();
            if (aAddress.Length >= 6)
            {
                return "::" + String.Join(":", aAddress.Skip(2).Select(b => b.ToString("X2")));
            }
            return ConvertMacToString(oPhysicalAddress);
        }
    }
}
