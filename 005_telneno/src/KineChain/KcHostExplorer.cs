/*
 * Finds controller hosts by broadcasting an ASCII query and collecting UDP replies for a fixed
 * time. DiscoverHosts holds a process-wide lock for the whole run. Inside it, a receive socket is
 * bound to the given address on port 65400 and an asynchronous receive is started. The query is
 * then broadcast to port 65500 from an ephemeral port on the same address. The caller's thread
 * sleeps for the allotted time, and then the receive socket is closed. Each reply is parsed into a
 * KcHostInfo on the socket callback thread and the receive is re-armed, so several replies can
 * arrive in one run. The callback and the end of the discovery run one at a time, under the lock
 * of the list of hosts.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace telneno.KineChain
{
    public class KcHostExplorer
    {
        //
        // Constants
        //
        private const int RECEIVE_PORT = 65400;
        private const int SEND_PORT = 65500;
        private const string HOST_MESSAGE = "UDP-GET MFX1000 INFO";
        /// <summary>
        /// Static, so discoveries from separate KcHostExplorer instances also run one at a time.
        /// </summary>
        private static readonly object g_oDiscoveryLock = new Object();


        //
        // Members
        //
        private Socket m_oReceiveSocket;
        private EndPoint m_oReceiveEndPoint;
        private IPAddress m_oBindingAddress;
        /// <summary>
        /// One shared buffer serves every receive. This works because only one receive is pending
        /// at a time.
        /// </summary>
        private readonly byte[] m_aData;
        /// <summary>
        /// Volatile because the flag is written on the caller's thread and read on the callback
        /// thread.
        /// </summary>
        private volatile bool m_bDiscovering;
        /// <summary>
        /// The same list instance is returned on every call and cleared when the next discovery
        /// starts. Callers holding it will see its contents replaced.
        /// </summary>
        private readonly List<KcHostInfo> m_cDiscoveredHosts;


        //
        // Constructors
        //
        public KcHostExplorer()
        {
            m_oReceiveSocket = null;
            m_oReceiveEndPoint = null;
            m_oBindingAddress = null;
            m_aData = new byte[256];
            m_bDiscovering = false;
            m_cDiscoveredHosts = new List<KcHostInfo>();
        }


        public List<KcHostInfo> DiscoverHosts(IPAddress oBindingAddress, int nAllocatedTimeMs)
        {
            lock (g_oDiscoveryLock)
            {
                try
                {
                    Discover(oBindingAddress);
                    // Blocks the calling thread for the whole listening window. Replies are
                    // collected meanwhile on the callback thread.
                    Thread.Sleep(nAllocatedTimeMs);
                }
                finally
                {
                    // The finally block closes the receive socket even if the bind or the
                    // broadcast throws.
                    EndDiscovery();
                }
            }
            return m_cDiscoveredHosts;
        }


        public List<KcHostInfo> DiscoveredHosts
        {
            get { return m_cDiscoveredHosts; }
        }

        private void Discover(IPAddress oBindingAddress)
        {
            // Without this flag check, a second call could bind the same receive port again while
            // the first socket is still open.
            if (!m_bDiscovering)
            {
                m_bDiscovering = true;
                m_cDiscoveredHosts.Clear();

                m_oBindingAddress = oBindingAddress;
                m_oReceiveSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                IPEndPoint endpoint = new IPEndPoint(m_oBindingAddress, RECEIVE_PORT);
                m_oReceiveSocket.Bind(endpoint);
                // The endpoint is passed by ref and is overwritten with each sender's address. The
                // callback resets it before every new receive.
                m_oReceiveEndPoint = endpoint;

                // The receive starts before the broadcast is sent, so fast replies are not missed.
                m_oReceiveSocket.BeginReceiveFrom(m_aData, 0, m_aData.Length, SocketFlags.None, ref m_oReceiveEndPoint,
                                                  ReceiveCallback, this);

                using (Socket oBroadcastSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    oBroadcastSocket.EnableBroadcast = true;
                    // Port 0 lets the system pick a free port. Binding to the given address makes the
                    // broadcast leave through that interface.
                    IPEndPoint oRemoteEndPoint = new IPEndPoint(m_oBindingAddress, 0);
                    oBroadcastSocket.Bind(oRemoteEndPoint);

                    IPEndPoint oBroadcastEndPoint = new IPEndPoint(IPAddress.Broadcast, SEND_PORT);
                    byte[] aMessage = new ASCIIEncoding().GetBytes(HOST_MESSAGE);
                    oBroadcastSocket.SendTo(aMessage, aMessage.Length, SocketFlags.None, oBroadcastEndPoint);
                    oBroadcastSocket.Close();
                }
            }
        }


        private void EndDiscovery()
        {
            lock (m_cDiscoveredHosts)
            {
                if (m_bDiscovering)
                {
                    // The flag is cleared before Close. The callback that Close triggers then sees
                    // false and neither ends nor re-arms the receive.
                    m_bDiscovering = false;
                    m_oReceiveSocket.Shutdown(SocketShutdown.Both);
                    m_oReceiveSocket.Close();
                    m_oReceiveSocket = null;
                    m_oReceiveEndPoint = null;
                }
            }
        }


        /// <summary>
        /// The static callback gets the instance back from the async state passed to
        /// BeginReceiveFrom.
        /// </summary>
        private static void ReceiveCallback(IAsyncResult oAsyncResult)
        {
            (oAsyncResult.AsyncState as KcHostExplorer).OnReceiveCallback(oAsyncResult);
        }


        private void OnReceiveCallback(IAsyncResult oAsyncResult)
        {
            // EndDiscovery cannot close the socket while a reply is read from it
            lock (m_cDiscoveredHosts)
            {
                if (m_bDiscovering)
                {
                    int nMsgLength = m_oReceiveSocket.EndReceiveFrom(oAsyncResult, ref m_oReceiveEndPoint);
                    string sMessage;
                    // A reply that KcHostInfo cannot parse is dropped silently, so a bad reply does
                    // not stop listening for the others.
                    try
                    {
                        sMessage = new ASCIIEncoding().GetString(m_aData, 0, nMsgLength);
                        m_cDiscoveredHosts.Add(new KcHostInfo(sMessage));
                    }
                    catch
                    {
                    }

                    // Puts back a fresh local endpoint, because EndReceiveFrom replaced it with the
                    // last sender's address.
                    EndPoint oNewEndPoint = new IPEndPoint(m_oBindingAddress, RECEIVE_PORT);
                    m_oReceiveEndPoint = oNewEndPoint;

                    m_oReceiveSocket.BeginReceiveFrom(m_aData, 0, m_aData.Length, SocketFlags.None, ref m_oReceiveEndPoint,
                                                      ReceiveCallback, this);
                }
            }
        }
    }
}
