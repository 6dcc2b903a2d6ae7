using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Versioning;
using System.Text;
using System.Timers;

namespace telneno
{
    /// <summary>
    /// Tcp Listener implementation using commands for data reception.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class SocketTcpListenerCmdInterpreter : SocketTcpListener
    {
        //Command ending
        private readonly List<string> m_cCommandEnding;

        //Command reception timeout
        private TimeSpan m_oCommandValidity;

        //Incoming data
        private readonly object m_oIncomingReceptionLock;
        private readonly StringBuilder m_oIncomingData;
        private DateTime? m_oIncomingDataDT;

        //Auto listen
        private IPAddress m_oAutoListenAddress;
        private int m_nAutoListenPort;
        private volatile bool m_bAutoListenTimerEnabled;
        private readonly Timer m_oAutoListenTimer;

        // Idle disconnection
        private double m_dIdleDisconnectionInterval;
        private readonly Timer m_oIdleDisconnectionTimer;
        
        //Properties
        /// <summary>
        /// Interval used for automatic listen to arise once disconnected, in millisseconds
        /// Indicate 0 to disable (Default:0)
        /// </summary>
        public double AutoListenInterval { get; set; }

        /// <summary>
        /// Interval used to automatically disconnect once idle, in milliseconds
        /// Indicate 0 to disable (Default:0)
        /// </summary>
        public double IdleDisconnectionTime
        {
            get => m_dIdleDisconnectionInterval;

            set
            {
                m_dIdleDisconnectionInterval = value;
                if (m_dIdleDisconnectionInterval > 0) { m_oIdleDisconnectionTimer.Interval = m_dIdleDisconnectionInterval; }
            }
        }

        /// <summary>
        /// Maximum amount of time to keep a command in the buffer before it becomes invalid and is then discarded
        /// used to restore correct command reception once a command is received only partially.
        ///  0:  No timeout (Received commands are discarded as they are received, by that no command is kept in the buffer)
        /// -1: No Restriction: once initiated a command will never become invalid due to timeout, but will never be able to be composed as long as there's not enough received data
        /// Other value: Commands are kept in buffer and are discarded once they exceed the assigned validity time, in milliseconds.
        /// (Default: 0 - No timeout)
        /// </summary>
        public int CommandValidityTime
        {
            get => (Int32)m_oCommandValidity.TotalMilliseconds;
            set => m_oCommandValidity = new TimeSpan(0, 0, 0, 0, value);
        }

        /// <summary>
        /// Command needs to be wrapped between CommandBeginning and CommandEnding to be recognized. Set to null to disable (Default: null)
        /// </summary>
        public string CommandBeginning { get; set; }

        //Events
        public event FDataReceived DataReceivedEvent;
        public event FNewConnection NewConnectionEvent;
        public event FRemoteDisconnection RemoteDisconnectionEvent;
        public event FIdleDisconnection IdleDisconnectionEvent;
        public event FConnectionFailure ConnectionFailureEvent;
        public event FConnectionAttemptFailure ConnectionAttemptFailureEvent;

        /// <summary>
        /// Creates Instance using commands for data reception.
        /// </summary>
        /// <param name="cCommandEnding">Possible commands ends</param>
        /// <param name="nBuffersize">Buffer size for data exchange in bytes </param>
        public SocketTcpListenerCmdInterpreter(List<string> cCommandEnding, int nBuffersize) : base(nBuffersize)
        {
            //Initialize properties with default values
            CommandBeginning = null;

            //Initialize members
            m_cCommandEnding = cCommandEnding;
            m_oCommandValidity = TimeSpan.Zero;
            m_oIncomingReceptionLock = new object();
            m_oIncomingData = new StringBuilder();
            m_oIncomingDataDT = null;
            m_oAutoListenAddress = IPAddress.None;
            m_nAutoListenPort = 0;
            AutoListenInterval = 0;
            m_bAutoListenTimerEnabled = false;
            m_oAutoListenTimer = new Timer(); m_oAutoListenTimer.Elapsed += AutoListenEventHandler; m_oAutoListenTimer.AutoReset = false;
            m_dIdleDisconnectionInterval = 0;
            m_oIdleDisconnectionTimer = new Timer(); m_oIdleDisconnectionTimer.Elapsed += IdleDisconnectionEventHandler; m_oIdleDisconnectionTimer.AutoReset = false;
        }

        // destructor
        ~SocketTcpListenerCmdInterpreter() { Disconnect(); }


        //Overrides
        /// <summary>
        /// Disconnect current connection if exists, and starts listening to a socket connections.
        /// Works asynchronously, not locking the calling thread.
        /// </summary>
        /// <param name="oAddress">Address to listen to</param>
        /// <param name="nPort">Port to listen to</param>
        public override void Listen(IPAddress oAddress, int nPort)
        {
            StopAutoListenTimer();  //Stop Auto Listen Timer
            base.Disconnect();      //Call base disconnection implementation ensuring any previous active connections are closed and won't interfere with the newly assigned connection

            //Update members
            m_oAutoListenAddress = oAddress;
            m_nAutoListenPort = nPort;

            base.Listen(oAddress, nPort);
        }

        /// <summary>
        /// Disconnect current connection if exists, and truely stop listening to the socket channel thus disabling AutoListen (if enabled)
        /// </summary>
        public override void Disconnect()
        {
            StopAutoListenTimer();

            //Update members
            m_oAutoListenAddress = IPAddress.None;
            m_nAutoListenPort = 0;

            base.Disconnect();
        }

        // Called when data has been received
        protected override void OnReceiveData(byte[] aRecvData, int nRecvSize)
        {
            lock (m_oIncomingReceptionLock)
            {
                //Reset idle disconnection if enabled
                if (m_dIdleDisconnectionInterval > 0) { m_oIdleDisconnectionTimer.Enabled = false; m_oIdleDisconnectionTimer.Enabled = true; }

                DateTime oNow = DateTime.Now;

                //Check previously received command validity
                if (m_oIncomingData.Length > 0 && m_oIncomingDataDT.HasValue && m_oCommandValidity > TimeSpan.Zero)
                {
                    if (oNow - m_oIncomingDataDT > m_oCommandValidity)
                    {
                        m_oIncomingData.Clear();
                    }
                }

                //New data available
                ASCIIEncoding oASCIIEncoder = new ASCIIEncoding();
                m_oIncomingData.Append(oASCIIEncoder.GetString(aRecvData, 0, nRecvSize));
                m_oIncomingDataDT = oNow;   //Save new timestamp

                //Handle command as many times as commands are found in the buffer
                int nPosEnding;
                do
                {
                    //Find closest alternative ending
                    nPosEnding = -1;
                    string sClosestEnding = "";
                    foreach (string sEnding in m_cCommandEnding)
                    {
                        //Find it in buffer
                        int nPosCurrEnding = m_oIncomingData.ToString().IndexOf(sEnding);

                        //Check if is the closest one found
                        if (nPosEnding == -1 || nPosCurrEnding != -1 && nPosCurrEnding < nPosEnding)
                        {
                            nPosEnding = nPosCurrEnding;
                            sClosestEnding = sEnding;
                        }
                    }

                    //Something found
                    if (nPosEnding != -1)
                    {
                        //Find beginning if needed
                        int nPosStart = string.IsNullOrEmpty(CommandBeginning) ? 0 : m_oIncomingData.ToString().LastIndexOf(CommandBeginning, nPosEnding);
                        if (nPosStart >= 0)
                        {
                            //Notify
                            NotifyDataReceived(m_oIncomingData.ToString(nPosStart, nPosEnding + sClosestEnding.Length - nPosStart), sClosestEnding);
                        }

                        //Remove from Buffer
                        m_oIncomingData.Remove(0, nPosEnding + sClosestEnding.Length);
                    }
                } while (nPosEnding != -1); //Repeat until no more data to evaluate


            }
        }

        // Called when connection fails to proceed any further, after connected
        protected override void OnConnectionFailure(SocketError eError, string sError)
        {
            try
            {
                ConnectionFailureEvent?.Invoke(eError);
            }
            finally
            {
                m_oIdleDisconnectionTimer.Stop();
                StartAutoListenTimer();
            }
        }

        // Called when the listener is unable to correctly establish a connection with a remote producer
        protected override void OnConnectionAttemptFailure()
        {
            try
            {
                ConnectionAttemptFailureEvent?.Invoke();
            }
            finally
            {
                m_oIdleDisconnectionTimer.Stop();
                StartAutoListenTimer();
            }
        }

        // Called when a new connection has been successfully established
        protected override void OnNewConnection(IPAddress oClientAddress)
        {
            try
            {
                NewConnectionEvent?.Invoke(oClientAddress);
            }
            finally
            {
                //Start idle disconnection if enabled
                lock (m_oIncomingReceptionLock)
                {
                    m_oIncomingDataDT = null;
                    m_oIncomingData.Clear();
                    if (m_dIdleDisconnectionInterval > 0) { m_oIdleDisconnectionTimer.Start(); }
                }
            }
        }

        // Called when current connection has been lost, as a consequence of communication problem
        protected override void OnRemoteDisconnection()
        {
            try
            {
                RemoteDisconnectionEvent?.Invoke();
            }
            finally
            {
                m_oIdleDisconnectionTimer.Stop();
                StartAutoListenTimer();
            }
        }

        protected void NotifyIdleDisconnection()
        {
            if (IdleDisconnectionEvent == null) { return; }

            try
            {
                IdleDisconnectionEvent();
            }
            catch
            {
            }
        }

        //Helpers
        //Delegates
        public delegate void FConnectionAttemptFailure();
        public delegate void FConnectionFailure(SocketError eError);
        public delegate void FDataReceived(string sReceivedCommand, string sEndCommand);
        public delegate void FIdleDisconnection();
        public delegate void FNewConnection(IPAddress oClientAddress);
        public delegate void FRemoteDisconnection();

        /// <summary>
        /// Notify Data Received (will occur on a foreign thread)
        /// </summary>
        private void NotifyDataReceived(string sReceivedCommand, string sEndCommand)
        {
            try
            {
                DataReceivedEvent?.Invoke(sReceivedCommand, sEndCommand);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Disconnects current connection once idle
        /// </summary>
        private void IdleDisconnectionEventHandler(object sender, ElapsedEventArgs e)
        {
            base.Disconnect();
            NotifyIdleDisconnection();
            StartAutoListenTimer();
        }

        private void AutoListenEventHandler(object sender, ElapsedEventArgs e)
        {
            if (m_bAutoListenTimerEnabled)
            {
                try
                {
                    base.Listen(m_oAutoListenAddress, m_nAutoListenPort);
                    m_bAutoListenTimerEnabled = false;
                }
                catch
                {
                    if (m_oAutoListenTimer.Interval != 0) { m_oAutoListenTimer.Start(); } //Reconfigure timer up and running
                    else { m_bAutoListenTimerEnabled = false; } // Disable timer since interval is no longer valid
                }
            }
        }

        private void StartAutoListenTimer()
        {
            if (AutoListenInterval != 0 && m_oAutoListenAddress != IPAddress.None)   //Need to have valid values for parameters and a prior listen command assigned (assumes that there is always values to prior assignments to listen to socket)
            {
                m_bAutoListenTimerEnabled = true;
                m_oAutoListenTimer.Interval = AutoListenInterval;
                m_oAutoListenTimer.Start();
            }
        }

        private void StopAutoListenTimer()
        {
            m_bAutoListenTimerEnabled = false;
            m_oAutoListenTimer.Stop();
        }
    }
}
