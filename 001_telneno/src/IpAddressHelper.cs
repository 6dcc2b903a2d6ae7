/*
 * Treats an address as local when it is a loopback address or equals any address that DNS resolves
 * for this machine's host name; the lookup runs on every call.
 */
using System.Net;

namespace telneno
{
    public class IpAddressHelper
    {
        public static bool IsLocalAddress(IPAddress oIpAddress)
        {
            if (IPAddress.IsLoopback(oIpAddress)) { return true; }
            foreach (IPAddress oAddress in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (oIpAddress.Equals(oAddress)) { return true; }
            }
            return false;
        }
    }
}
