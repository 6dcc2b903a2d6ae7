/*
 * Finds hosts on the local network by broadcasting a UDP info request and collecting replies for a
 * fixed time. DiscoverHosts opens a listening socket on port 65400, sends the request to the
 * broadcast address on port 65500, sleeps for the allotted time, then closes the listener and
 * returns a copy of what arrived. Replies are handled on socket callback threads, and each is
 * parsed into a KcHostInfo, with unparsable replies dropped. A static lock serializes discoveries
 * across all instances, while the host list itself is the lock shared by the callback and
 * EndDiscovery.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace telneno.KineChain
{
    /// <summary>
    /// Kc explorer that will listen to port 65400 and populate a list of available host
    /// </summary>
    public class KcHostExplorer : IDisposable
    {
        #region Variables

        private Socket m_oReceiveSocket;
        /// <summary>
        /// After EndReceiveFrom this holds the sender of the reply, and it is reset before every
        /// new receive.
        /// </summary>
        private EndPoint m_oReceiveEndPoint;
        private IPAddress m_oBindingAddress;
        /// <summary>
        /// Each reply is read into this 256-byte buffer, which is reused for every receive.
        /// </summary>
        private readonly byte[] m_aData;
        /// <summary>
        /// This flag is read by callback threads and checked again under the list lock, so nothing
        /// is received after EndDiscovery.
        /// </summary>
        private volatile bool m_bDiscovering;
        private readonly List<KcHostInfo> m_cDiscoveredHosts;
        /// <summary>
        /// Being static, this lock lets only one discovery run at a time in the process, whatever
        /// the instance.
        /// </summary>
        private static readonly object g_oDiscoveryLock = new object();

        #endregion
        #region Constants

        private const int RECEIVE_PORT = 65400;
        private const int SEND_PORT = 65500;
        private const string HOST_MESSAGE = "UDP-GET MFX1000 INFO";
        #endregion
        #region Constructors

        public KcHostExplorer()
        {
            m_oReceiveSocket = null;
            m_oReceiveEndPoint = null;
            m_oBindingAddress = null;
            m_aData = new byte[256];
            m_bDiscovering = false;
            m_cDiscoveredHosts = new List<KcHostInfo>();
        }
        #endregion
        #region Methods

        /// <summary>
        /// Blocks the caller for nAllocatedTimeMs while replies arrive on other threads.
        /// EndDiscovery runs even if Discover or Sleep throws.
        /// </summary>
        public List<KcHostInfo> DiscoverHosts(IPAddress oBindingAddress, int nAllocatedTimeMs)
        {
            lock (g_oDiscoveryLock)
            {
                try
                {
                    Discover(oBindingAddress);
                    Thread.Sleep(nAllocatedTimeMs);
                }
                finally
                {
                    EndDiscovery();
                }

                // a copy, which the next discovery does not clear while the caller reads it
                return new List<KcHostInfo>(m_cDiscoveredHosts);
            }
        }
        #endregion
        #region Properties

        /// <summary>
        /// Returns the live list, which is cleared at the start of every discovery and filled by
        /// callbacks; DiscoverHosts returns a snapshot instead.
        /// </summary>
        public List<KcHostInfo> DiscoveredHosts
        {
            get { return m_cDiscoveredHosts; }
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Starts the discovery: listens for UDP replies and broadcasts the info request
        /// </summary>
        /// <param name="oBindingAddress">Local IP address that will be used</param>
        private void Discover(IPAddress oBindingAddress)
        {
            // Does nothing if a discovery is already running on this instance.
            if (!m_bDiscovering)
            {
                m_bDiscovering = true;
                m_cDiscoveredHosts.Clear();

                m_oBindingAddress = oBindingAddress;
                m_oReceiveSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                IPEndPoint oLocalEp = new IPEndPoint(m_oBindingAddress, RECEIVE_PORT);
                // Bind throws SocketException if another socket already holds this port on that
                // address.
                m_oReceiveSocket.Bind(oLocalEp);
                m_oReceiveEndPoint = oLocalEp;
                // The receive is posted before the broadcast, so early replies are not missed.
                m_oReceiveSocket.BeginReceiveFrom(m_aData, 0, m_aData.Length, SocketFlags.None, ref m_oReceiveEndPoint,
                                                  ReceiveCallback, this);

                using (Socket oHostSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) {EnableBroadcast = true})
                {
                    // Binding to the chosen local address makes the request go out from it, on an
                    // ephemeral port.
                    oHostSocket.Bind(new IPEndPoint(m_oBindingAddress, 0));
                    ASCIIEncoding cEncoding = new ASCIIEncoding();
                    byte[] aSend = cEncoding.GetBytes(HOST_MESSAGE);
                    oHostSocket.SendTo(aSend, aSend.Length, SocketFlags.None, new IPEndPoint(IPAddress.Broadcast, SEND_PORT));
                    oHostSocket.Close();
                }
            }
        }

        private void EndDiscovery()
        {
            // Taking the list lock waits for any callback in progress, so the socket is not closed
            // while a reply is being added.
            lock (m_cDiscoveredHosts)
            {
                if (m_bDiscovering)
                {
                    m_bDiscovering = false;

                    m_oReceiveSocket.Shutdown(SocketShutdown.Both);
                    m_oReceiveSocket.Close();
                    m_oReceiveSocket = null;
                    m_oReceiveEndPoint = null;
                }
            }
        }

        #endregion
        #region Callback

        /// <summary>
        /// Static entry point, with the explorer instance carried as the async state.
        /// </summary>
        private static void ReceiveCallback(IAsyncResult oAsyncResult)
        {
            (oAsyncResult.AsyncState as KcHostExplorer).OnReceiveCallback(oAsyncResult);
        }

        private void OnReceiveCallback(IAsyncResult oAsyncResult)
        {
            // The socket is not closed and the list not returned while a reply is read
            lock (m_cDiscoveredHosts)
            {
                if (m_bDiscovering)
                {
                    // This only runs while discovering, so the socket is still open here.
                    int nBytes = m_oReceiveSocket.EndReceiveFrom(oAsyncResult, ref m_oReceiveEndPoint);
                    try
                    {
                        ASCIIEncoding cEncoding = new ASCIIEncoding();
                        // ASCII decoding turns any byte above 0x7F into '?'.
                        string sData = cEncoding.GetString(m_aData, 0, nBytes);
                        // Parse errors from KcHostInfo are swallowed, so one bad reply does not
                        // stop the receive loop.
                        m_cDiscoveredHosts.Add(new KcHostInfo(sData));
                    }
                    catch
                    {
                    }

                    // Resets the endpoint that EndReceiveFrom overwrote with the sender, then
                    // posts the next receive.
                    m_oReceiveEndPoint = new IPEndPoint(m_oBindingAddress, RECEIVE_PORT);
                    m_oReceiveSocket.BeginReceiveFrom(m_aData, 0, m_aData.Length, SocketFlags.None, ref m_oReceiveEndPoint,
                                                      ReceiveCallback, this);
                }
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes only a socket that is still set; after DiscoverHosts it is already closed and
        /// null.
        /// </summary>
        public void Dispose()
        {
            if (m_oReceiveSocket != null)
            {
                m_oReceiveSocket.Dispose();
            }
        }

        #endregion
    }
}
