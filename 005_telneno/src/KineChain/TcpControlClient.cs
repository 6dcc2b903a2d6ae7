/*
 * Front end that callers use to talk to a device: it owns one framed TCP client, keeps a list of
 * registered protocols and routes traffic through them. SendCommand picks the first protocol whose
 * command handler accepts the command and sends its bytes. When a reply is expected, it blocks on
 * the transaction until the handler matches one. Received payloads go to the first protocol whose
 * parser accepts them. Anomalies, unmatched replies and connection events are re-raised as this
 * class's own events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace telneno.KineChain
{
	public class TcpControlClient
	{
		public delegate void FCommunicationAnomaly( string sAnomaly, byte[] aRecvData );
		public event FCommunicationAnomaly CommunicationAnomalyEvent;

		public delegate void FUnexpectedResponse( Response oResponse );
		public event FUnexpectedResponse UnexpectedResponseEvent;

		public delegate void FMissingResponse( Command oCommand );
		public event FMissingResponse MissingResponseEvent;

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

		public double AutoReconnectInterval
		{
			get
			{
				return ( m_oTcpControlTcpClient.AutoReconnectInterval);
			}
			set
			{
				m_oTcpControlTcpClient.AutoReconnectInterval = value;
			}
		}

		public int SendTimeout
		{
			get
            {
                return (m_oTcpControlTcpClient.SendTimeout);
			}
			set
			{
				m_oTcpControlTcpClient.SendTimeout = value;
			}
		}

		public bool Connected
		{
			get
			{
				return ( m_oTcpControlTcpClient.Connected );
			}
		}

		public IPAddress IpAddress
		{
			get
			{
				return ( m_oTcpControlTcpClient.IpAddress );
			}
		}

		private const Int32 DefaultReceptionBufferSize = 256;
		private const Int32 DefaultSendBufferSize = 64;
		/// <summary>
		/// In milliseconds, as the underlying System.Timers.Timer takes them, so a lost connection
		/// is retried every 5 s.
		/// </summary>
		private const double DefaultAutoReconnectInterval = 5000;
		private const Int32 DefaultSendTimeout = 1000;
		private const Int32 DefaultKeepAliveTime = 10000;
		private const Int32 DefaultKeepAliveInterval = 1000;

		private readonly TcpControlTcpClient m_oTcpControlTcpClient;
		private readonly List<ProtocolInfo> m_cProtocolInfo;

		public TcpControlClient()
		{
			m_cProtocolInfo						= new List<ProtocolInfo>();
			m_oTcpControlTcpClient				= new TcpControlTcpClient( DefaultReceptionBufferSize );
			m_oTcpControlTcpClient.AutoReconnectInterval = DefaultAutoReconnectInterval;
			m_oTcpControlTcpClient.SendTimeout	= DefaultSendTimeout;
			m_oTcpControlTcpClient.SendBufferSize = DefaultSendBufferSize;
			m_oTcpControlTcpClient.SetKeepAliveTimes( DefaultKeepAliveTime, DefaultKeepAliveInterval );
			m_oTcpControlTcpClient.DataReceivedEvent += KineChainTcpClient_DataReceivedEvent;
			m_oTcpControlTcpClient.InvalidDataReceivedEvent += KineChainTcpClient_InvalidDataReceivedEvent;
		}

		public void RegisterProtocol( ProtocolInfo oProtocolInfo )
		{
			// Registration order matters: both sending and receiving use the first protocol that
			// fits.
			oProtocolInfo.CommandHandler.SetUnexpectedResponseEvent( CommandHandler_UnexpectedResponse );
			m_cProtocolInfo.Add( oProtocolInfo );
		}

		public void Connect( IPAddress oAddress, Int32 nPort )
		{
			m_oTcpControlTcpClient.Connect( oAddress, nPort );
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

		public Response SendCommand( Command oCommand, bool bNotifyMissingResponse )
		{
			// First match wins, so a protocol registered earlier shadows a later one that accepts
			// the same command type.
			ProtocolInfo oProtocol = m_cProtocolInfo.FirstOrDefault( oInfo => oInfo.CommandHandler.IsCompatible( oCommand ) );

			if( oProtocol == null )
			{
				throw new Exception( "Protocol version required by this command is unsupported." );
			}

			// The using block disposes the transaction on every path, including the exceptions
			// thrown below.
			using( SendTxn oSendTxn = oProtocol.CommandHandler.AcquireSendTxn( oCommand ) )
			{
				if( false == oSendTxn.AcquireSendOk() )
				{
					throw new Exception( "Timeout occurred while waiting for send approval." );
				}

				byte[] aCommand = oCommand.GetBytes();

				// Serialises sends on this client so that frames from concurrent callers do not
				// interleave on the socket.
				lock( this )
				{
					m_oTcpControlTcpClient.Send( aCommand, 0, aCommand.Length );
				}

				// Stamped after Send returns; if Send throws, the command keeps its default time.
				oCommand.SetTimeSent();

				if( oCommand.IsExpectingResponse )
				{
					Response oResponse = oSendTxn.WaitForResponse();
					if( oResponse == null )
					{
                        // The missing-response event fires only when the caller asked for it, but
                        // the exception is thrown either way.
                        if ((MissingResponseEvent != null) & bNotifyMissingResponse)
                        {
                            MissingResponseEvent(oCommand);
                        }

						throw new NoResponseException( "No response received." );
					}

					// The parsed reply is linked to its command only here, and its receipt time is
					// the moment the waiter resumes.
					oResponse.SetAssociatedCommand( oCommand );
					oResponse.SetTimeReceived();
					return ( oResponse );
				}

				// Commands that expect no reply return null right after sending.
				return ( null );
			}
		}

		private void KineChainTcpClient_DataReceivedEvent( byte[] aRecvData )
		{
			try
			{
				Response oResponse = null;
				ProtocolInfo oMatchingProtocol = null;
				foreach( ProtocolInfo oProtocol in m_cProtocolInfo )
				{
					// Each parser returns null for bytes it does not recognise, so the loop stops
					// at the first protocol that produces a reply.
					oResponse = oProtocol.ResponseHandler.FromBytes( aRecvData );
					if( oResponse != null )
					{
						oMatchingProtocol = oProtocol;
						break;
					}
				}

				if( oMatchingProtocol == null )
				{
                    if( null != CommunicationAnomalyEvent )
                        CommunicationAnomalyEvent( "Unsupported protocol", aRecvData );

					// This throw is caught just below and only logged; the anomaly event has
					// already reported the raw bytes.
					throw new Exception( "Protocol version required by this response is unsupported." );
				}

				oMatchingProtocol.CommandHandler.OnMessageReceived( oResponse );
			}
			catch( Exception ex )
			{
				// Exceptions from parsing or matching are written to the event log as errors and
				// not rethrown, so they do not reach the transport's receive path.
				EventLogHelper.Write( EventLogEntryType.Error, string.Format( "Exception occurred in Data Reception: {0}.", ex.Message ) );
			}
		}

		private void KineChainTcpClient_InvalidDataReceivedEvent( byte[] aRecvData )
		{
            if( null != CommunicationAnomalyEvent )
                CommunicationAnomalyEvent( "Invalid data", aRecvData );
		}

		private void CommandHandler_UnexpectedResponse( Response oResponse )
		{
            if( null != UnexpectedResponseEvent )
                UnexpectedResponseEvent( oResponse );
		}
	}
}
