/*
 * Sends commands and routes replies for one or more registered protocol versions over a framed TCP
 * transport. A command goes to the first registered protocol whose command handler accepts it.
 * That handler issues a send transaction, which must grant approval before the bytes go out and
 * then supplies the reply. Incoming payloads flow the other way: each registered response handler
 * tries to decode them, and the first success goes to that protocol's command handler. Connection
 * control and connection events pass straight through to the inner transport client.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Versioning;

namespace telneno.KineChain
{
    [SupportedOSPlatform("windows")]
    public class TcpControlClient
    {
        /// <summary>
        /// Defaults applied by the constructor. The reconnect interval feeds a timer, so 5000 means
        /// a retry every five seconds until it is changed through AutoReconnectInterval.
        /// </summary>
        private const int DefaultReceptionBufferSize = 256;
        private const int DefaultSendBufferSize = 64;
        private const double DefaultAutoReconnectInterval = 5000;
        private const int DefaultSendTimeout = 1000;
        private const int DefaultKeepAliveTime = 10000;
        private const int DefaultKeepAliveInterval = 1000;

        /// <summary>
        /// Does the framing, the socket I/O and the auto-reconnect; this class only adds protocol
        /// routing on top.
        /// </summary>
        private readonly TcpControlTcpClient m_oTcpControlTcpClient;
        /// <summary>
        /// Searched in registration order by both sending and reception, so the first matching
        /// entry wins.
        /// </summary>
        private readonly List<ProtocolInfo> m_cProtocolInfo;

        #region Events and their delegates
        /// <summary>
        /// Raised with a label and the raw bytes when data cannot be framed, hex-decoded or matched
        /// to a registered protocol.
        /// </summary>
        public delegate void FCommunicationAnomaly(string sAnomaly, byte[] aRecvData);

        public event FCommunicationAnomaly CommunicationAnomalyEvent;

        public delegate void FUnexpectedResponse(Response oResponse);

        public event FUnexpectedResponse UnexpectedResponseEvent;

        public delegate void FMissingResponse(Command oCommand);

        public event FMissingResponse MissingResponseEvent;

        /// <summary>
        /// Subscriptions are stored on the transport itself, not on this object.
        /// </summary>
        public event TcpControlTcpClient.FConnectionFailure ConnectionFailure
        {
            add
            {
                m_oTcpControlTcpClient.ConnectionFailureEvent += value;
            }

            remove
            {
                m_oTcpControlTcpClient.ConnectionFailureEvent -= value;
            }
        }

        public event TcpControlTcpClient.FConnectionRecovery ConnectionRecovery
        {
            add
            {
                m_oTcpControlTcpClient.ConnectionRecoveryEvent += value;
            }

            remove
            {
                m_oTcpControlTcpClient.ConnectionRecoveryEvent -= value;
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Milliseconds between automatic reconnect attempts; zero turns auto-reconnect off in the
        /// transport.
        /// </summary>
        public double AutoReconnectInterval
        {
            get => m_oTcpControlTcpClient.AutoReconnectInterval;
            set => m_oTcpControlTcpClient.AutoReconnectInterval = value;
        }

        public int SendTimeout
        {
            get { return m_oTcpControlTcpClient.SendTimeout; }
            set { m_oTcpControlTcpClient.SendTimeout = value; }
        }

        public bool Connected
        {
            get { return m_oTcpControlTcpClient.Connected; }
        }

        /// <summary>
        /// Address of the last successful Connect; it is IPAddress.None before any connect and
        /// after Disconnect.
        /// </summary>
        public IPAddress IpAddress
        {
            get { return m_oTcpControlTcpClient.IpAddress; }
        }
        #endregion

        #region Class Construction/destruction
        /// <summary>
        /// The reception handlers are attached here, so frames reach protocol routing from the
        /// first connection on.
        /// </summary>
        public TcpControlClient()
        {
            m_cProtocolInfo = new List<ProtocolInfo>();
            m_oTcpControlTcpClient = new TcpControlTcpClient(DefaultReceptionBufferSize);
            m_oTcpControlTcpClient.AutoReconnectInterval = DefaultAutoReconnectInterval;
            m_oTcpControlTcpClient.SendTimeout = DefaultSendTimeout;
            m_oTcpControlTcpClient.SendBufferSize = DefaultSendBufferSize;
            m_oTcpControlTcpClient.SetKeepAliveTimes((ulong)DefaultKeepAliveTime, (ulong)DefaultKeepAliveInterval);
            m_oTcpControlTcpClient.DataReceivedEvent += KineChainTcpClient_DataReceivedEvent;
            m_oTcpControlTcpClient.InvalidDataReceivedEvent += KineChainTcpClient_InvalidDataReceivedEvent;
        }
        #endregion

        #region Class Operations
        /// <summary>
        /// Hooks the protocol's unexpected-response callback before adding it. Registration order
        /// decides which protocol handles a command or reply that several protocols could accept.
        /// </summary>
        public void RegisterProtocol(ProtocolInfo oProtocolInfo)
        {
            oProtocolInfo.CommandHandler.SetUnexpectedResponseEvent(CommandHandler_UnexpectedResponse);
            m_cProtocolInfo.Add(oProtocolInfo);
        }

        public void Connect(IPAddress oAddress, int nPort)
        {
            m_oTcpControlTcpClient.Connect(oAddress, nPort);
        }
        public void Disconnect()
        {
            m_oTcpControlTcpClient.Disconnect();
        }

        public void Reconnect()
        {
            m_oTcpControlTcpClient.Reconnect();
        }

        public void PauseConnection()
        {
            m_oTcpControlTcpClient.PauseConnection();
        }

        public void ResumeConnection()
        {
            m_oTcpControlTcpClient.ResumeConnection();
        }

        /// <summary>
        /// Blocks until the command is sent and, if a reply is expected, until it arrives or the
        /// transaction gives up. Throws when no protocol accepts the command, when send approval
        /// times out, when the link fails (TcpConnectionLostException) or when no reply comes
        /// (NoResponseException). Returns null for commands that expect no reply.
        /// </summary>
        public Response SendCommand(Command oCommand, bool bNotifyMissingResponse)
        {
            // Determine which of our supported KineChain protocol versions should be used for this command.
            ProtocolInfo generatingProtocolInfo = m_cProtocolInfo.FirstOrDefault(oInfo => oInfo.CommandHandler.IsCompatible(oCommand));

            // Verify we can handle the command
            if (generatingProtocolInfo == null)
            {
                throw (new Exception("Protocol version required by this command is unsupported."));
            }

            // The transaction is disposed at the end of this block on every path, including the
            // exceptions thrown inside it.
            using (SendTxn oSendTxn = generatingProtocolInfo.CommandHandler.AcquireSendTxn(oCommand))
            {
                // Acquire the right to send the command
                if (!oSendTxn.AcquireSendOk())
                {
                    throw (new Exception("Timeout occurred while waiting for send approval."));
                }

                byte[] aTxData = oCommand.GetBytes();

                // Held only around the socket write so that frames from concurrent callers cannot
                // interleave; the wait for a reply happens outside it.
                lock (this)
                {
                    // Send the data
                    try
                    {
                        m_oTcpControlTcpClient.Send(aTxData, 0, aTxData.Length);
                    }
                    catch (SocketException oException)
                    {
                        // Accessing the client while it's being destroyed or disconnect at another thread would cause a failed send
                        throw (new TcpConnectionLostException(oException.Message, oCommand));
                    }
                    catch (System.IO.IOException oException)
                    {
                        // Accessing the client while it's being destroyed or disconnect at another thread would cause a failed send
                        throw (new TcpConnectionLostException(oException.Message, oCommand));
                    }
                }

                // Now that the command is sent out, we can time it
                oCommand.SetTimeSent();

                // Wait for response when the command expects one before releasing the lock to permit next command
                if (oCommand.IsExpectingResponse)
                {
                    Response oResponse = oSendTxn.WaitForResponse();

                    // If the response is null, it means we timed out waiting and are ready to send a new command
                    if (oResponse == null)
                    {
                        // Notify the parent we have a missing response if we should
                        if ((MissingResponseEvent != null) & bNotifyMissingResponse)
                        {
                            MissingResponseEvent(oCommand);
                        }

                        throw (new NoResponseException("No response received.", oCommand));
                    }

                    // Links the reply to its command and stamps it on the caller's thread, after
                    // the wait has returned.
                    oResponse.SetAssociatedCommand(oCommand);
                    oResponse.SetTimeReceived();

                    return oResponse;
                }
            }

            // Reached only by commands whose IsExpectingResponse is false.
            return null;
        }
        #endregion

        #region TCP Events Handling
        private void KineChainTcpClient_DataReceivedEvent(byte[] aRecvData)
        {
            // Make sure not to crash the tcp client thread with our entire app, which means
            // we need to catch any exception that could occur while parsing the response
            try
            {
                Response oReceivedResponse = null;

                ProtocolInfo generatingProtocolInfo = null;
                foreach (ProtocolInfo oProtocolInfo in m_cProtocolInfo)
                {
                    // A handler signals that the bytes are not its own by returning null; the
                    // first non-null result stops the search.
                    if ((oReceivedResponse = oProtocolInfo.ResponseHandler.FromBytes(aRecvData)) != null)
                    {
                        generatingProtocolInfo = oProtocolInfo;
                        break;
                    }
                }

                if (generatingProtocolInfo == null)
                {
                    // Either the decoding is faulty, or the necessary protocols were not registered
                    CommunicationAnomalyEvent?.Invoke("Unsupported protocol", aRecvData);
                    // Thrown only to reach the catch below, which logs it; the anomaly event has
                    // already reported the bytes.
                    throw (new Exception("Protocol version required by this response is unsupported."));
                }

                generatingProtocolInfo.CommandHandler.OnMessageReceived(oReceivedResponse);
            }
            catch (Exception oException)
            {
                // Every failure, including exceptions from the command handler, ends here as an
                // event-log error and never propagates out of this handler.
                EventLogHelper.Write(EventLogEntryType.Error, string.Format("Exception occurred in Data Reception: {0}.", oException.Message));
            }
        }

        /// <summary>
        /// Receives frames the transport could not parse or hex-decode, partial frames cut short by
        /// a new start byte, and stray bytes outside any frame.
        /// </summary>
        private void KineChainTcpClient_InvalidDataReceivedEvent(byte[] aRecvData)
        {
            CommunicationAnomalyEvent?.Invoke("Invalid data", aRecvData);
        }

        /// <summary>
        /// Bound to every registered protocol's command handler, so replies that cannot be matched
        /// surface as one public event whatever their protocol version.
        /// </summary>
        private void CommandHandler_UnexpectedResponse(Response oResponse)
        {
            UnexpectedResponseEvent?.Invoke(oResponse);
        }
        #endregion
    }
}
