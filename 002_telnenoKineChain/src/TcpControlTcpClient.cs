/*
 * Adds an ASCII hex framing layer and automatic reconnection on top of a socket client. Outgoing
 * payloads become a start byte, four hex digits giving the payload length in bytes, then each byte
 * as two hex characters. Incoming chunks run through a resumable state machine that rebuilds such
 * frames across reads and raises a data or invalid-data event for each frame. Connect records the
 * last address and port so that Reconnect, ResumeConnection and a one-shot retry timer can
 * reconnect. Disconnect clears them, which disables all three, and send failures and reported
 * connection failures arm the timer.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;


namespace telneno.KineChain
{
    [SupportedOSPlatform("windows")]
    public class TcpControlTcpClient : SocketTcpClient, IDisposable
    {
        #region Events and their delegates
        public delegate void FDataReceived(byte[] aRecvData);

        public event FDataReceived DataReceivedEvent;

        public delegate void FInvalidDataReceived(byte[] aRecvData);

        public event FInvalidDataReceived InvalidDataReceivedEvent;

        public delegate void FConnectionFailure(SocketError eError, string sError);

        public event FConnectionFailure ConnectionFailureEvent;
        public delegate void FConnectionRecovery();

        public event FConnectionRecovery ConnectionRecoveryEvent;
        #endregion

        /// <summary>
        /// Start-of-frame byte. It never equals an ASCII hex digit, so seeing it always means a new
        /// frame begins.
        /// </summary>
        private const byte TCP_TRANSPORT_FRAMING = 0x2A;
        /// <summary>
        /// Start byte plus four ASCII hex digits of payload length.
        /// </summary>
        private const int TCP_TRANSPORT_HEADER_SIZE = 5;
        /// <summary>
        /// Milliseconds Reconnect sleeps between dropping and reopening the socket.
        /// </summary>
        private const int RECONNECT_WAIT_TIME = 1000;

        // Reception state
        private object m_oIncomingReceptionLock = null;
        /// <summary>
        /// Header bytes are kept, start byte included, so that a broken frame can be reported raw.
        /// </summary>
        private byte[] m_aIncomingHeader = null;
        /// <summary>
        /// Parser state: 0 waits for a start byte, 1 to 4 collects length digits, and 5 collects
        /// payload characters into m_aIncomingData up to m_nIncomingDataIndex.
        /// </summary>
        private int m_nIncomingHeaderIndex = 0;
        /// <summary>
        /// Sized to the hex-character count of the current frame and reused while successive frames
        /// have the same length.
        /// </summary>
        private byte[] m_aIncomingData = null;
        private int m_nIncomingDataIndex = 0;

        // Auto-reconnection state
        private IPAddress m_oAutoReconnectAddress = null;
        /// <summary>
        /// Target of the last successful Connect. IPAddress.None means no target, and every
        /// reconnect path then does nothing.
        /// </summary>
        private int m_nAutoReconnectPort = 0;
        private double m_dAutoReconnectInterval = 0;
        /// <summary>
        /// True while a timer retry is pending. It is volatile because the timer callback reads and
        /// writes it from a pool thread.
        /// </summary>
        private volatile bool m_bAutoReconnectTimerEnabled = false;
        /// <summary>
        /// One-shot timer (AutoReset false) that the callback restarts after each failed attempt;
        /// the timer object also serves as the lock shared with StopAutoReconnectTimer.
        /// </summary>
        private Timer m_oAutoReconnectTimer = null;

        public double AutoReconnectInterval
        {
            get { return m_dAutoReconnectInterval; }
            set { m_dAutoReconnectInterval = value; }
        }

        public IPAddress IpAddress
        {
            get { return m_oAutoReconnectAddress; }
        }

        #region Constructor / Destructor
        /// <summary>
        /// Only the reception buffer size goes to the base. The interval starts at zero, so
        /// auto-reconnect stays off until AutoReconnectInterval is set.
        /// </summary>
        public TcpControlTcpClient(int nBuffersize) : base(nBuffersize)
        {
            // Reception state
            m_oIncomingReceptionLock = new object();
            m_aIncomingHeader = new byte[TCP_TRANSPORT_HEADER_SIZE];
            m_nIncomingHeaderIndex = 0;
            m_aIncomingData = null;
            m_nIncomingDataIndex = 0;

            // Auto-reconnection state
            m_oAutoReconnectAddress = IPAddress.None;
            m_nAutoReconnectPort = 0;
            m_dAutoReconnectInterval = 0;
            m_bAutoReconnectTimerEnabled = false;
            m_oAutoReconnectTimer = new Timer();
            m_oAutoReconnectTimer.Elapsed += AutoReconnectEventHandler;
            m_oAutoReconnectTimer.AutoReset = false;
        }
        #endregion

        #region Overrides
        public override void Connect(IPAddress oAddress, int nPort)
        {
            // Stopping first keeps a pending retry from racing this connect. The target is
            // recorded only after base.Connect returns, so a connect that throws leaves the
            // previous target in place.
            StopAutoReconnectTimer();

            base.Connect(oAddress, nPort);

            m_oAutoReconnectAddress = oAddress;
            m_nAutoReconnectPort = nPort;
        }

        public override void Disconnect()
        {
            StopAutoReconnectTimer();

            // Clearing the target first makes StartAutoReconnectTimer do nothing for anything this
            // close triggers.
            m_oAutoReconnectAddress = IPAddress.None;
            m_nAutoReconnectPort = 0;

            base.Disconnect();
        }

        /// <summary>
        /// Does nothing without a target or while a timer retry is pending. It blocks the caller
        /// for RECONNECT_WAIT_TIME, and a failed connect is not thrown but handed to the retry
        /// timer.
        /// </summary>
        public void Reconnect()
        {
            if (m_oAutoReconnectAddress != IPAddress.None && !m_bAutoReconnectTimerEnabled)
            {
                // Subject to a shutdown of the existing socket for proper notification of connection breakage
                base.Disconnect();

                // Necessary time out for the remote end to detect
                // the dropped connection for proper back-to-back connection re-establishment
                Thread.Sleep(RECONNECT_WAIT_TIME);
                try
                {
                    base.Connect(m_oAutoReconnectAddress, m_nAutoReconnectPort);
                }
                catch
                {
                    StartAutoReconnectTimer();
                }
            }
        }

        /// <summary>
        /// Keeps the target, unlike Disconnect, so ResumeConnection can reopen it; the timer is
        /// stopped so the link stays down in the meantime.
        /// </summary>
        public void PauseConnection()
        {
            if (m_oAutoReconnectAddress != IPAddress.None)
            {
                StopAutoReconnectTimer();

                base.Disconnect();
            }
        }

        /// <summary>
        /// Reconnects at once only when the link is down, a target is set and no retry is pending;
        /// a failure falls back to the timer instead of throwing.
        /// </summary>
        public void ResumeConnection()
        {
            if (!Connected && m_oAutoReconnectAddress != IPAddress.None && !m_bAutoReconnectTimerEnabled)
            {
                try
                {
                    base.Connect(m_oAutoReconnectAddress, m_nAutoReconnectPort);
                }
                catch
                {
                    StartAutoReconnectTimer();
                }
            }
        }

        /// <summary>
        /// Wraps the payload in a transport frame before writing it. Returns 0 without writing if
        /// the frame cannot be built. Any exception from the write arms the retry timer and is
        /// rethrown to the caller.
        /// </summary>
        public override int Send(byte[] aBuffer, int nOffset, int nSize)
        {
            try
            {
                if (BuildTransportFrame(aBuffer, nOffset, nSize, out byte[] aTransportFrame))
                {
                    return base.Send(aTransportFrame, 0, aTransportFrame.Length);
                }
            }
            catch
            {
                StartAutoReconnectTimer();
                throw;
            }
            return 0;
        }

        /// <summary>
        /// Called with each chunk read from the socket. A frame can span chunks and one chunk can
        /// hold several frames, because all parser state lives in fields; the lock keeps concurrent
        /// calls from interleaving that state.
        /// </summary>
        protected override void OnReceiveData(byte[] aRecvData, int nRecvSize)
        {
            lock (m_oIncomingReceptionLock)
            {
                int nRecvIndex = 0;

                // Special case to flag only the first invalid incoming data sequence during parsing
                bool bInvalidDataReceivedReceived = false;

                while (nRecvIndex < nRecvSize)
                {
                    if (aRecvData[nRecvIndex] == TCP_TRANSPORT_FRAMING)
                    {
                        // If a SoF is received while already wrongfully receiving reply data, we notify the invalid incoming data, and start the new reply data acquisition process
                        if (m_nIncomingHeaderIndex != 0)
                        {
                            NotifyInvalidDataReceivedEvent(GetCurrentIncomingRx());
                        }

                        // The payload index is reset so the new frame starts empty; the
                        // m_aIncomingData buffer itself is kept for reuse.
                        m_nIncomingDataIndex = 0;
                        m_aIncomingHeader[0] = aRecvData[nRecvIndex];
                        m_nIncomingHeaderIndex = 1;

                        ++nRecvIndex;
                    }
                    else
                    {
                        // Combine data without SoF to complete header then add data until packet is completed
                        if (m_nIncomingHeaderIndex != 0)
                        {
                            // Header indexes 1 to 4 take a length digit; index 5 means the header
                            // is complete and payload is being collected.
                            if (m_nIncomingHeaderIndex < 5)
                            {
                                m_aIncomingHeader[m_nIncomingHeaderIndex] = aRecvData[nRecvIndex];
                                ++m_nIncomingHeaderIndex;
                                if (m_nIncomingHeaderIndex >= TCP_TRANSPORT_HEADER_SIZE)
                                {
                                    try
                                    {
                                        // The four hex digits give the payload length in bytes,
                                        // and doubling it gives the character count to collect.
                                        // Example: digits 0010 mean 16 bytes, so 32 hex characters
                                        // follow. Four digits keep the result between 0 and
                                        // 131070.
                                        int nIncomingDataSize = int.Parse(new ASCIIEncoding().GetString(m_aIncomingHeader, 1, 4), NumberStyles.AllowHexSpecifier) * 2;
                                        if (m_aIncomingData == null || m_aIncomingData.Length != nIncomingDataSize)
                                        {
                                            m_aIncomingData = new byte[nIncomingDataSize];
                                        }

                                        // A frame without payload is complete once its header is read
                                        if (nIncomingDataSize == 0)
                                        {
                                            NotifyDataReceivedEvent(new byte[0]);
                                            m_nIncomingHeaderIndex = 0;
                                            m_nIncomingDataIndex = 0;
                                        }
                                    }
                                    catch
                                    {
                                        // A non-hex length digit lands here. With the header index
                                        // at 5 and no payload yet, the report holds just the five
                                        // header bytes, and parsing then waits for the next start
                                        // byte.
                                        NotifyInvalidDataReceivedEvent(GetCurrentIncomingRx());
                                        m_nIncomingHeaderIndex = 0;
                                    }
                                }
                            }
                            else
                            {
                                // Payload characters are stored undecoded; hex conversion waits
                                // until the whole frame has arrived.
                                m_aIncomingData[m_nIncomingDataIndex] = aRecvData[nRecvIndex];
                                ++m_nIncomingDataIndex;
                                if (m_nIncomingDataIndex >= m_aIncomingData.Length)
                                {
                                    // Either outcome ends the frame and returns the parser to
                                    // waiting for a start byte.
                                    if (DecodeData(m_aIncomingData, m_aIncomingData.Length, out byte[] aDecodedData))
                                    {
                                        NotifyDataReceivedEvent(aDecodedData);
                                    }
                                    else
                                    {
                                        NotifyInvalidDataReceivedEvent(GetCurrentIncomingRx());
                                    }

                                    m_nIncomingHeaderIndex = 0;
                                    m_nIncomingDataIndex = 0;
                                }
                            }
                        }
                        else if (InvalidDataReceivedEvent != null)
                        {
                            if (bInvalidDataReceivedReceived == false)
                            {
                                // Reports the rest of this chunk, starting at the stray byte, at
                                // most once per call. Two or fewer trailing stray bytes are
                                // dropped without a report. Later stray bytes in the same chunk
                                // are skipped silently, but a start byte still opens a frame.
                                if (nRecvSize - nRecvIndex > 2)
                                {
                                    bInvalidDataReceivedReceived = true;
                                    NotifyInvalidDataReceivedEvent(GetRemainingIncomingRx(aRecvData, nRecvIndex, nRecvSize));
                                }
                            }
                        }
                        // Advances past header, payload and stray bytes alike.
                        ++nRecvIndex;
                    }
                }
            }
        }

        /// <summary>
        /// The finally arms the retry timer even when a failure handler throws; that exception
        /// still propagates.
        /// </summary>
        protected override void OnConnectionFailure(SocketError eError, string sError)
        {
            try
            {
                ConnectionFailureEvent?.Invoke(eError, sError);
            }
            finally
            {
                StartAutoReconnectTimer();
            }
        }
        #endregion

        #region Notifications
        /// <summary>
        /// Handler exceptions are swallowed so they cannot stop the parse loop or leave its state
        /// half-updated; the two notifiers below do the same.
        /// </summary>
        private void NotifyDataReceivedEvent(byte[] aRecvData)
        {
            try
            {
                DataReceivedEvent?.Invoke(aRecvData);
            }
            catch {}
        }

        private void NotifyInvalidDataReceivedEvent(byte[] aRecvData)
        {
            try
            {
                InvalidDataReceivedEvent?.Invoke(aRecvData);
            }
            catch {}
        }

        private void NotifyConnectionRecoveryEvent()
        {
            try
            {
                ConnectionRecoveryEvent?.Invoke();
            }
            catch {}
        }
        #endregion

        #region Auto-reconnect mechanism
        // Auto-reconnect is used by default because of the possibility of a connection break-down.
        // The auto-reconnect timer is delayed by the configured interval, so as not to spam the network with connection attempts.
        // No reconnection is attempted while no address is set.
        private void AutoReconnectEventHandler(object oSender, ElapsedEventArgs oEventArgs)
        {
            // A Disconnect waits for the attempt under way, or the attempt sees it was stopped
            lock (m_oAutoReconnectTimer)
            {
                // Checked under the lock: a Stop that ran after the timer fired has already
                // cleared the flag, so this attempt is skipped.
                if (m_bAutoReconnectTimerEnabled)
                {
                    try
                    {
                        base.Connect(m_oAutoReconnectAddress, m_nAutoReconnectPort);
                        // Cleared only after a successful connect, so Reconnect and
                        // ResumeConnection stay blocked while retries continue.
                        m_bAutoReconnectTimerEnabled = false;

                        NotifyConnectionRecoveryEvent();
                    }
                    catch
                    {
                        // The one-shot timer is restarted after each failure, so retries repeat at
                        // the set interval until one succeeds or the timer is stopped.
                        if (m_oAutoReconnectTimer.Interval != 0)
                        {
                            m_oAutoReconnectTimer.Start();
                        }
                        else
                        {
                            m_bAutoReconnectTimerEnabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Arms a retry only when a nonzero interval and a target are both set. The interval is
        /// read each time the timer is armed, so a changed property applies from the next arming.
        /// </summary>
        private void StartAutoReconnectTimer()
        {
            if (m_dAutoReconnectInterval != 0 && m_oAutoReconnectAddress != IPAddress.None)
            {
                m_bAutoReconnectTimerEnabled = true;
                m_oAutoReconnectTimer.Interval = m_dAutoReconnectInterval;
                m_oAutoReconnectTimer.Start();
            }
        }

        /// <summary>
        /// Takes the same lock as the timer callback, so no attempt is running once this returns. A
        /// callback that fires later finds the flag cleared and does nothing.
        /// </summary>
        private void StopAutoReconnectTimer()
        {
            lock (m_oAutoReconnectTimer)
            {
                m_bAutoReconnectTimerEnabled = false;
                m_oAutoReconnectTimer.Stop();
            }
        }
        #endregion

        #region TransportData
        /// <summary>
        /// Turns each pair of ASCII hex characters into one byte, so 01AB gives {0x01, 0xAB}. A
        /// non-hex pair makes Convert.ToByte throw, which is reported as false with a null result.
        /// </summary>
        private static bool DecodeData(byte[] aEncodedSource, int nEncodedSourceSize, out byte[] aDecodedDestination)
        {
            try
            {
                aDecodedDestination = new byte[nEncodedSourceSize / 2];

                string sEncoded = new ASCIIEncoding().GetString(aEncodedSource, 0, nEncodedSourceSize);

                for (int j = 0; j < sEncoded.Length; j += 2)
                {
                    aDecodedDestination[j / 2] = Convert.ToByte(sEncoded.Substring(j, 2), 16);
                }
                return true;
            }
            catch
            {
                aDecodedDestination = null;
                return false;
            }
        }

        /// <summary>
        /// Worked example for the bytes {0x01, 0xAB}: BitConverter gives 01-AB, removing the dashes
        /// leaves 01AB, and prefixing the byte count 0002 gives 000201AB. That string is written
        /// after the start byte, from index 1, into a 9-byte array.
        /// </summary>
        private static bool BuildTransportFrame(byte[] aSourceData, int nSourceOffset, int nSourceSize, out byte[] aDestinationFrame)
        {
            try
            {
                string sFrame = BitConverter.ToString(aSourceData, nSourceOffset, nSourceSize);
                sFrame = sFrame.Replace("-", "");
                aDestinationFrame = new byte[sFrame.Length + TCP_TRANSPORT_HEADER_SIZE];

                sFrame = nSourceSize.ToString("X4") + sFrame;

                aDestinationFrame[0] = TCP_TRANSPORT_FRAMING;
                new ASCIIEncoding().GetBytes(sFrame, 0, sFrame.Length, aDestinationFrame, sizeof(byte));
                return true;
            }
            catch
            {
                aDestinationFrame = null;
                return false;
            }
        }
        /// <summary>
        /// Rebuilds the raw bytes of the frame received so far, for invalid-data reports. These are
        /// the header bytes, followed by any payload characters once the header is complete.
        /// </summary>
        private byte[] GetCurrentIncomingRx()
        {
            byte[] aIncomingRx;

            if (m_nIncomingHeaderIndex >= TCP_TRANSPORT_HEADER_SIZE)
            {
                aIncomingRx = new byte[m_nIncomingDataIndex + TCP_TRANSPORT_HEADER_SIZE];
                System.Buffer.BlockCopy(m_aIncomingHeader, 0, aIncomingRx, 0, TCP_TRANSPORT_HEADER_SIZE);
                // no data buffer exists yet when the first header was not valid
                if (m_nIncomingDataIndex > 0)
                {
                    System.Buffer.BlockCopy(m_aIncomingData, 0, aIncomingRx, TCP_TRANSPORT_HEADER_SIZE, m_nIncomingDataIndex);
                }
            }
            else
            {
                aIncomingRx = new byte[m_nIncomingHeaderIndex];
                System.Buffer.BlockCopy(m_aIncomingHeader, 0, aIncomingRx, 0, m_nIncomingHeaderIndex);
            }

            return aIncomingRx;
        }
        /// <summary>
        /// Copies everything from the given index to the end of the chunk.
        /// </summary>
        private static byte[] GetRemainingIncomingRx(byte[] aIncomingData, int nIncomingDataIndex, int nIncomingDataSize)
        {
            byte[] aIncomingRx = new byte[nIncomingDataSize - nIncomingDataIndex];
            System.Buffer.BlockCopy(aIncomingData, nIncomingDataIndex, aIncomingRx, 0, nIncomingDataSize - nIncomingDataIndex);
            return aIncomingRx;

        }
        #endregion

        #region IDispose Members
        /// <summary>
        /// Disposes only the retry timer; it does not disconnect.
        /// </summary>
        public void Dispose()
        {
            m_oAutoReconnectTimer?.Dispose();
        }
        #endregion
    }
}
