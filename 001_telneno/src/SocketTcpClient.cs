/************************************************************************/
/* Encapsulation d'un socket TCP côté client asynchroneame              */
/************************************************************************/
using System;
using System.Net;
using System.Net.Sockets;

namespace telneno
{
    /// <summary>
    /// Base class for a TCP connection that sends synchronously and receives continuously in the
    /// background. After Connect or SetReceivingSocket, each completed receive passes data to
    /// OnReceiveData and immediately posts the next receive. This continues until an error, a
    /// zero-byte read (the remote end closed the connection), or Disconnect. All socket access,
    /// including the receive callback, is serialised on m_oSocketLock, so subclass callbacks run
    /// while the lock is held.
    /// </summary>
    public abstract class SocketTcpClient : IDisposable
    {
        /// <summary>
        /// The single socket, null when not connected. CreateSocket replaces it, and Disconnect and
        /// AbortSocketConnection clear it.
        /// </summary>
        private Socket m_oReceiveSocket;

        /// <summary>
        /// Guards the socket. The nested Apply and Abort calls re-enter this lock, which works
        /// because a C# lock is reentrant on the same thread.
        /// </summary>
        private object m_oSocketLock;

        /// <summary>
        /// One buffer is reused for every receive and cleared before each one, so data passed to
        /// OnReceiveData must be copied if it is kept past the callback.
        /// </summary>
        private byte[] m_aRecvBuffer;

        /// <summary>
        /// This setting and the ones below are stored here and reapplied to each new socket by
        /// CreateSocket, so they can be set before connecting.
        /// </summary>
        private int m_nSendTimeout;

        private int m_nSendBufferSize;

        /// <summary>
        /// Keep-alive time and interval in milliseconds. If either is zero, keep-alive is switched
        /// off.
        /// </summary>
        private ulong m_nKeepAliveTime;

        private ulong m_nKeepAliveInterval;

        /// <summary>
        /// A zero-byte read ends the connection: when true it is reported as a remote disconnection,
        /// when false as a connection failure.
        /// </summary>
        private bool m_bDisconnectOnEmptyReception;

        /// <summary>
        /// Receives the shared buffer and the number of valid bytes at its start. Exceptions thrown
        /// here are swallowed.
        /// </summary>
        protected abstract void OnReceiveData(byte[] aRecvData, int nRecvSize);

        protected abstract void OnConnectionFailure(SocketError eError, string sError);

        protected SocketTcpClient(int nRecvBufferSize)
        {
            m_oReceiveSocket            = null;
            m_oSocketLock               = new object();
            m_aRecvBuffer               = new byte[nRecvBufferSize];
            m_nSendTimeout              = 0;
            m_nSendBufferSize           = 8192;
            m_nKeepAliveTime            = 0;
            m_nKeepAliveInterval        = 0;
            m_bDisconnectOnEmptyReception = false;
        }

        /// <summary>
        /// The finalizer closes the socket without shutdown or notification.
        /// </summary>
        ~SocketTcpClient()
        {
            AbortSocketConnection();
        }

        public bool Connected
        {
            get
            {
                lock (m_oSocketLock)
                {
                    return (m_oReceiveSocket == null) ? false : m_oReceiveSocket.Connected;
                }
            }
        }

        public int SendTimeout
        {
            get { return m_nSendTimeout; }
            set { m_nSendTimeout = value; ApplySendTimeout(); }
        }

        public int SendBufferSize
        {
            get { return m_nSendBufferSize; }
            set { m_nSendBufferSize = value; ApplySendBufferSize(); }
        }

        public bool DisconnectOnEmptyReception
        {
            get { return m_bDisconnectOnEmptyReception; }
            set { m_bDisconnectOnEmptyReception = value; }
        }

        public bool IsConnected
        {
            get { return (m_oReceiveSocket != null) && m_oReceiveSocket.Connected; }
        }

        public void SetKeepAliveTimes(ulong nKeepAliveTime, ulong nKeepAliveInterval)
        {
            m_nKeepAliveTime = nKeepAliveTime;
            m_nKeepAliveInterval = nKeepAliveInterval;
            ApplyKeepAlive();
        }

        /// <summary>
        /// Builds a new IPv4 TCP socket, connects synchronously, then starts receiving. Any failure
        /// closes the socket and rethrows, leaving m_oReceiveSocket null so Connect can be called
        /// again.
        /// </summary>
        public virtual void Connect(IPAddress oAddress, int nPort)
        {
            lock (m_oSocketLock)
            {
                // A socket that exists but is no longer connected is closed and replaced by a new one.
                if ((m_oReceiveSocket != null) && m_oReceiveSocket.Connected)
                    throw new Exception("Already connected");

                try
                {
                    AbortSocketConnection();
                    CreateSocket(null);
                    m_oReceiveSocket.Connect(oAddress, nPort);
                    StartAsyncReception();
                }
                catch
                {
                    AbortSocketConnection();
                    throw;
                }
            }
        }

        /// <summary>
        /// Adopts an already-connected socket and starts receiving on it. Unlike Connect, it
        /// refuses any existing socket, even a disconnected one.
        /// </summary>
        protected void SetReceivingSocket(Socket oSocket)
        {
            lock (m_oSocketLock)
            {
                if (m_oReceiveSocket != null)
                    throw new Exception("Already connected");

                try
                {
                    CreateSocket(oSocket);
                    StartAsyncReception();
                }
                catch
                {
                    AbortSocketConnection();
                    throw;
                }
            }
        }

        /// <summary>
        /// Shuts down both directions, disconnects and closes the socket. On any error the socket
        /// is force-closed and the exception is rethrown. With no socket this does nothing.
        /// </summary>
        public virtual void Disconnect()
        {
            lock (m_oSocketLock)
            {
                try
                {
                    if (m_oReceiveSocket != null)
                    {
                        m_oReceiveSocket.Shutdown(SocketShutdown.Both);
                        m_oReceiveSocket.Disconnect(false);
                        m_oReceiveSocket.Close();
                        m_oReceiveSocket = null;
                    }
                }
                catch
                {
                    AbortSocketConnection();
                    throw;
                }
            }
        }

        /// <summary>
        /// Sends synchronously while holding the lock, so receive processing waits until the send
        /// returns. With no socket the error stays NotConnected, so sending while disconnected also
        /// aborts, reports OnConnectionFailure and throws SocketException.
        /// </summary>
        public virtual int Send(byte[] aBuffer, int nOffset, int nSize)
        {
            lock (m_oSocketLock)
            {
                int nSent       = 0;
                SocketError eSocketError = SocketError.NotConnected;

                if (m_oReceiveSocket != null)
                    nSent = m_oReceiveSocket.Send(aBuffer, nOffset, nSize, SocketFlags.None, out eSocketError);

                if (eSocketError != SocketError.Success)
                {
                    AbortSocketConnection();
                    NotifyConnectionFailure(eSocketError, string.Format("Synchronous send failed (offset={0}, size={1}). SocketError={2}", nOffset, nSize, eSocketError));
                    throw new SocketException((int)eSocketError);
                }

                return nSent;
            }
        }

        /// <summary>
        /// The Notify wrappers swallow exceptions from subclass handlers, so an exception thrown by
        /// a handler cannot stop the receive loop or the abort path.
        /// </summary>
        private void NotifyReceiveData(byte[] aRecvData, int nRecvSize)
        {
            try { OnReceiveData(aRecvData, nRecvSize); }
            catch {}
        }

        private void NotifyConnectionFailure(SocketError eError, string sError)
        {
            try { OnConnectionFailure(eError, sError); }
            catch {}
        }

        protected virtual void OnRemoteDisconnection() {}

        private void NotifyRemoteDisconnection()
        {
            try { OnRemoteDisconnection(); }
            catch {}
        }

        private void CreateSocket(Socket oSocket)
        {
            lock (m_oSocketLock)
            {
                // An adopted socket is used as given but still receives the stored timeout, buffer
                // size and keep-alive settings.
                m_oReceiveSocket = (oSocket == null) ?
                    new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) : oSocket;

                ApplySendTimeout();
                ApplySendBufferSize();
                ApplyKeepAlive();
            }
        }

        private void AbortSocketConnection()
        {
            lock (m_oSocketLock)
            {
                try
                {
                    if (m_oReceiveSocket != null)
                    {
                        m_oReceiveSocket.Close();
                        m_oReceiveSocket = null;
                    }
                }
                catch {}
            }
        }

        private void ApplySendTimeout()
        {
            lock (m_oSocketLock)
            {
                if (m_oReceiveSocket != null)
                    m_oReceiveSocket.SendTimeout = m_nSendTimeout;
            }
        }

        private void ApplySendBufferSize()
        {
            lock (m_oSocketLock)
            {
                if (m_oReceiveSocket != null)
                    m_oReceiveSocket.SendBufferSize = m_nSendBufferSize;
            }
        }

        private void ApplyKeepAlive()
        {
            lock (m_oSocketLock)
            {
                if (m_oReceiveSocket != null)
                {
                    // Output buffer for the IOControl call; the keep-alive control writes no data
                    // back.
                    byte[] aOutValue = BitConverter.GetBytes(0);
                    m_oReceiveSocket.IOControl(IOControlCode.KeepAliveValues, GetKeepAliveTimeValue(m_nKeepAliveTime, m_nKeepAliveInterval), aOutValue);
                }
            }
        }

        /// <summary>
        /// Clears the buffer and posts one asynchronous receive over its full length. Success or
        /// IOPending means the receive is under way. Any other immediate error throws to the
        /// caller, which is Connect, SetReceivingSocket or the receive callback, and each of these
        /// aborts.
        /// </summary>
        private void StartAsyncReception()
        {
            SocketError eError = SocketError.NotConnected;
            Array.Clear(m_aRecvBuffer, 0, m_aRecvBuffer.Length);
            m_oReceiveSocket.BeginReceive(m_aRecvBuffer, 0, m_aRecvBuffer.GetLength(0), SocketFlags.None, out eError, ReceiveCallback, this);

            switch (eError)
            {
                case SocketError.Success:
                case SocketError.IOPending:
                    break;

                default:
                    throw new SocketException((int)eError);
            }
        }

        /// <summary>
        /// Static callback; the instance arrives as the async state passed to BeginReceive.
        /// </summary>
        private static void ReceiveCallback(IAsyncResult oAsyncResult)
        {
            SocketTcpClient oSocketClient = oAsyncResult.AsyncState as SocketTcpClient;
            oSocketClient.OnReceiveCallback(oAsyncResult);
        }

        /// <summary>
        /// Completes a receive under the lock. An error aborts and reports OnConnectionFailure, and
        /// data goes to OnReceiveData. A zero-byte read aborts and calls OnRemoteDisconnection or,
        /// when the flag is false, OnConnectionFailure. Otherwise the next receive is posted. If
        /// the socket was already closed or disconnected, nothing is done and the loop stops.
        /// </summary>
        private void OnReceiveCallback(IAsyncResult oAsyncResult)
        {
            lock (m_oSocketLock)
            {
                try
                {
                    if ((m_oReceiveSocket != null) && m_oReceiveSocket.Connected)
                    {
                        SocketError eError;
                        int nReceived = m_oReceiveSocket.EndReceive(oAsyncResult, out eError);

                        if (eError != SocketError.Success)
                        {
                            AbortSocketConnection();
                            NotifyConnectionFailure(eError, string.Format("Asynchronous receive failed during EndReceive. SocketError={0}", eError));
                            return;
                        }

                        if (nReceived > 0)
                            NotifyReceiveData(m_aRecvBuffer, nReceived);
                        else
                        {
                            // The remote end closed the connection: no receive can follow
                            AbortSocketConnection();
                            if (m_bDisconnectOnEmptyReception)
                                NotifyRemoteDisconnection();
                            else
                                NotifyConnectionFailure(SocketError.ConnectionReset, "Connection closed by the remote end");
                            return;
                        }

                        StartAsyncReception();
                    }
                }
                catch (Exception oEx)
                {
                    AbortSocketConnection();
                    NotifyConnectionFailure(SocketError.SocketError, oEx.Message);
                }
            }
        }

        /// <summary>
        /// Builds the 12-byte keep-alive structure as three little-endian 32-bit fields: the on/off
        /// flag, the time and the interval. Only the low 32 bits of each ulong are kept. Example:
        /// time 5000 and interval 1000 give 01 00 00 00, 88 13 00 00, E8 03 00 00.
        /// </summary>
        private static byte[] GetKeepAliveTimeValue(ulong nTime, ulong nInterval)
        {
            byte[] aBuffer = new byte[12];

            ulong[] aKeepAlive = new ulong[3];

            if ((nTime == 0) || (nInterval == 0))
                aKeepAlive[0] = 0;
            else
                aKeepAlive[0] = 1;

            aKeepAlive[1] = nTime;
            aKeepAlive[2] = nInterval;

            for (int i = 0; i < aKeepAlive.Length; i++)
            {
                aBuffer[(i * 4) + 3] = (byte)((aKeepAlive[i] >> 24) & 0xFF);
                aBuffer[(i * 4) + 2] = (byte)((aKeepAlive[i] >> 16) & 0xFF);
                aBuffer[(i * 4) + 1] = (byte)((aKeepAlive[i] >> 8) & 0xFF);
                aBuffer[(i * 4) + 0] = (byte)(aKeepAlive[i] & 0xFF);
            }

            return aBuffer;
        }

        /// <summary>
        /// Disconnect errors are ignored, then the socket is disposed if it is still present.
        /// </summary>
        void IDisposable.Dispose()
        {
            try
            {
                Disconnect();
            }
            catch (Exception)
            {
            }
            m_oReceiveSocket?.Dispose();
        }
    }
}
