/*
 * Wraps the socket client with a text transport and automatic reconnection. Outgoing payloads are
 * hex-encoded and prefixed with '*' and a four-digit hex byte count. Incoming bytes run through a
 * state machine that hunts for '*', reads the count, collects twice that many hex characters and
 * decodes them. Each good frame raises DataReceivedEvent and each discarded one raises
 * InvalidDataReceivedEvent. A send that throws, a connection failure or a failed manual reconnect
 * starts a one-shot timer that retries the last target until it succeeds or is stopped.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Globalization;
using System.Timers;
using System.Threading;

namespace telneno.KineChain
{
	public class TcpControlTcpClient : SocketTcpClient
	{
		public delegate void FDataReceived( byte[] aRecvData );
		public delegate void FInvalidDataReceived( byte[] aRecvData );
		public delegate void FConnectionFailure( SocketError eError );
		public delegate void FConnectionRecovery();

		//-------------------------------------------------------------------
		private const byte TCP_TRANSPORT_FRAMING = (byte)(42);			// '*'

        // format of frame is <TCP_TRANSPORT_FRAMING>XXXX<messaage>
        // where XXXX = 4-digits indicating the byte count of the message
        //------------------------------------------------------------
		private const Int32 TCP_TRANSPORT_HEADER_SIZE = 5;

		/// <summary>
		/// Pause in milliseconds between dropping and reopening the link in Reconnect.
		/// </summary>
		private const int RECONNECT_WAIT_TIME = 1000;

		//-------------------------------------------------------------------
		private readonly object m_oIncomingReceptionLock;
		/// <summary>
		/// Holds the '*' and the four count characters of the frame being read.
		/// m_nIncomingHeaderIndex counts how many are filled: 0 means no frame is in progress and 5
		/// means the payload is being read.
		/// </summary>
		private readonly byte[] m_aIncomingHeader;
		private Int32 m_nIncomingHeaderIndex;
		/// <summary>
		/// Hex characters of the current payload, twice the byte count from the header; the array
		/// is kept and reused while successive frames have the same size.
		/// </summary>
		private byte[] m_aIncomingData;
		private Int32 m_nIncomingDataIndex;

		/// <summary>
		/// Last address passed to Connect. IPAddress.None means no target, which makes Reconnect,
		/// ResumeConnection and the auto-reconnect timer do nothing.
		/// </summary>
		private IPAddress m_oAutoReconnectAddress;
		private int m_nAutoReconnectPort;
		private double m_dAutoReconnectInterval;
		/// <summary>
		/// True while a retry cycle is scheduled or running; it is read and written from timer
		/// threads and callers' threads.
		/// </summary>
		private volatile bool m_bAutoReconnectTimerEnabled;
		private readonly System.Timers.Timer m_oAutoReconnectTimer;
		//-------------------------------------------------------------------

        //-------------------------------------------------------------------
        public event FDataReceived DataReceivedEvent;
		public event FInvalidDataReceived InvalidDataReceivedEvent;
		public event FConnectionFailure ConnectionFailureEvent;
		public event FConnectionRecovery ConnectionRecoveryEvent;

		public double AutoReconnectInterval
		{
			get
			{
				return ( m_dAutoReconnectInterval );
			}
			set
			{
				m_dAutoReconnectInterval = value;
			}
		}

		public IPAddress IpAddress
		{
			get
			{
				return ( m_oAutoReconnectAddress );
			}
		}
		//-------------------------------------------------------------------

        //-------------------------------------------------------------------
        public TcpControlTcpClient( int nBuffersize )
			: base( nBuffersize )
		{
			m_oIncomingReceptionLock					= new object();
			m_aIncomingHeader							= new byte[TCP_TRANSPORT_HEADER_SIZE];
			m_nIncomingHeaderIndex						= 0;
			m_aIncomingData								= null;
			m_nIncomingDataIndex						= 0;

			m_oAutoReconnectAddress						= IPAddress.None;
			m_nAutoReconnectPort						= 0;
			m_dAutoReconnectInterval					= 0;
			m_bAutoReconnectTimerEnabled				= false;

			m_oAutoReconnectTimer						= new System.Timers.Timer();
			m_oAutoReconnectTimer.Elapsed				+= new ElapsedEventHandler( AutoReconnectEventHandler );
			// One-shot: each Start fires the handler once, and the handler restarts the timer
			// itself after a failed attempt.
			m_oAutoReconnectTimer.AutoReset				= false;
		}
		//-------------------------------------------------------------------

        //-------------------------------------------------------------------
        public override void Connect( IPAddress oAddress, int nPort )
		{
			StopAutoReconnectTimer();

			// The target is recorded only after base.Connect returns without throwing.
			base.Connect( oAddress, nPort );
			m_oAutoReconnectAddress = oAddress;
			m_nAutoReconnectPort = nPort;
		}

		public override void Disconnect()
		{
			StopAutoReconnectTimer();
			// Because the target is cleared before the socket closes, any OnConnectionFailure
			// raised during the close finds no target and starts no timer.
			m_oAutoReconnectAddress = IPAddress.None;
			m_nAutoReconnectPort = 0;
			base.Disconnect();
		}

		public void Reconnect()
		{
			if( m_oAutoReconnectAddress != IPAddress.None && false == m_bAutoReconnectTimerEnabled )
			{
				base.Disconnect();

				// Blocks the calling thread for one second before reconnecting.
				Thread.Sleep( RECONNECT_WAIT_TIME );

				try
				{
					base.Connect( m_oAutoReconnectAddress, m_nAutoReconnectPort );
				}
				catch
				{
					// A failed attempt hands over to the timer instead of throwing to the caller.
					StartAutoReconnectTimer();
				}
			}
		}

		public void PauseConnection()
		{
			// Unlike Disconnect, this keeps the target, so ResumeConnection can reopen the same
			// address later.
			if( m_oAutoReconnectAddress != IPAddress.None )
			{
				StopAutoReconnectTimer();
				base.Disconnect();
			}
		}

		public void ResumeConnection()
		{
			// Connects once, synchronously; if that throws, the timer takes over and the caller
			// sees no exception.
			if( false == Connected && m_oAutoReconnectAddress != IPAddress.None && false == m_bAutoReconnectTimerEnabled )
			{
				try
				{
					base.Connect( m_oAutoReconnectAddress, m_nAutoReconnectPort );
				}
				catch
				{
					StartAutoReconnectTimer();
				}
			}
		}

		public override int Send( byte[] aBuffer, int nOffset, int nSize )
		{
			try
			{
				byte[] aSendData;
				// Returns 0 without sending when the frame cannot be built. An exception from the
				// socket send starts the retry timer and is rethrown to the caller.
				if( BuildTransportFrame( aBuffer, nOffset, nSize, out aSendData ) )
				{
					return( base.Send( aSendData, 0, aSendData.Length ) );
				}
			}
			catch
			{
				StartAutoReconnectTimer();
				throw;
			}

			return ( 0 );
		}

		protected override void OnReceiveData( byte[] aRecvData, int nRecvSize )
		{
			// The header, payload buffer and both indexes persist between calls, since one frame
			// can arrive split over several receives; the lock keeps them consistent if receives
			// overlap.
			lock( m_oIncomingReceptionLock )
			{
                bool bInvalidSent = false;
				int nOffset = 0;
				while( nOffset < nRecvSize )
				{
					// The hex text this class sends never contains '*', and any '*' received
					// restarts the frame, even in the middle of a header or payload.
					if( aRecvData[nOffset] == TCP_TRANSPORT_FRAMING )
					{
						//-------------------------------------------------------------------
						// Start of frame bit received.
						//-------------------------------------------------------------------

						// Check what the current state was before resetting.
						//-------------------------------------------------------------------
						if( m_nIncomingHeaderIndex != 0 )
						{
							//-------------------------------------------------------------------
							// Current header was corrupted.
							//-------------------------------------------------------------------
							NotifyInvalidDataReceivedEvent( GetCurrentIncomingRx() );
						}
					
                        //-------------------------------------------------------------------
                        // Reset header and data processing state machines to start new frame.
						//-------------------------------------------------------------------
						m_nIncomingDataIndex = 0;

                        //-------------------------------------------------------------------
                        // Save start of frame header
						//-------------------------------------------------------------------
						m_aIncomingHeader[0] = aRecvData[nOffset];
						// Index 1 means the marker is stored and the next four bytes are count
						// characters.
						m_nIncomingHeaderIndex = 1;
						nOffset++;
					}
					else
					{
						if( m_nIncomingHeaderIndex > 0 )
						{
							//-------------------------------------------------------------------
							// Frame is in process.
							//-------------------------------------------------------------------
							if( m_nIncomingHeaderIndex < TCP_TRANSPORT_HEADER_SIZE )
							{
								//-------------------------------------------------------------------
								// Currently reading in header.
								//-------------------------------------------------------------------
								m_aIncomingHeader[m_nIncomingHeaderIndex] = aRecvData[nOffset];
								m_nIncomingHeaderIndex++;

								//-------------------------------------------------------------------
								// Check to see if we are done with the header.
								//-------------------------------------------------------------------
								if( m_nIncomingHeaderIndex >= TCP_TRANSPORT_HEADER_SIZE )
								{
									// Example: header "*0002" parses as hex 2, so 4 characters are
									// expected; "*0017" gives 23 bytes and 46 characters. Non-hex
									// characters make Parse throw, and the catch discards the
									// header and goes back to hunting for '*'.
									try
									{
										// Header received.
                                        // 4 digit character string representing the byte count of the message is stored at offset 1.
                                        // There are twice as many characters as there are byte counts.
                                        //------------------------------------------------------------------------------
										Int32 nExpectedDataSize = Int32.Parse( new ASCIIEncoding().GetString( m_aIncomingHeader, 1, TCP_TRANSPORT_HEADER_SIZE - 1 ),
																			   NumberStyles.AllowHexSpecifier ) * 2; // data is in byte chars; double for payload size

										// Allocate data buffer if necessary.
										//-------------------------------------------------------------------
										if( null == m_aIncomingData || m_aIncomingData.Length != nExpectedDataSize )
										{
											// Replaced only when the size changes; DecodeData
											// builds a new output array, so reusing this one does
											// not alter payloads already delivered.
											m_aIncomingData = new byte[nExpectedDataSize];
										}

										// A frame without payload is complete once its header is read.
										//-------------------------------------------------------------------
										if( 0 == nExpectedDataSize )
										{
											NotifyDataReceivedEvent( new byte[0] );
											m_nIncomingHeaderIndex = 0;
											m_nIncomingDataIndex = 0;
										}
									}
									catch( Exception )
									{
										// The reported bytes are just the five header characters,
										// since the payload index was reset when the '*' arrived.
										NotifyInvalidDataReceivedEvent( GetCurrentIncomingRx() );
										m_nIncomingHeaderIndex = 0;
									}
								}
							}
							else
							{
								//-------------------------------------------------------------------
								// Currently reading in message.
								//-------------------------------------------------------------------
								m_aIncomingData[m_nIncomingDataIndex] = aRecvData[nOffset];
								m_nIncomingDataIndex++;

								// Completion is by count alone; after it the state machine hunts
								// for '*' again, and any bytes before the next marker are treated
								// as stray.
								if( m_nIncomingDataIndex >= m_aIncomingData.Length )
								{
									//-------------------------------------------------------------------
									// Message has been completely received
									//-------------------------------------------------------------------
									byte[] aData;
									// Decoding fails on any non-hex character pair, and then the
									// whole frame is reported as invalid instead of delivered.
									if( DecodeData( m_aIncomingData,m_aIncomingData.Length, out aData ) )
									{
										// Data received successfully
										//-------------------------------------------------------------------
										NotifyDataReceivedEvent( aData );
									}
									else
									{
										NotifyInvalidDataReceivedEvent( GetCurrentIncomingRx() );
									}

									// Reset only after the notifications above, since
									// GetCurrentIncomingRx reads these indexes to rebuild the raw
									// frame.
									m_nIncomingHeaderIndex = 0;
									m_nIncomingDataIndex = 0;
								}
							}
						}
						else
						{
						    //-------------------------------------------------------------------
						    // Didn't detect the framing bit yet,
						    // so report the invalid data and move to the next byte.
						    // Issue- EK doesn't consistently write START_FRAME at its response frame for some reason.
						    // This case could trigger frequently, which causes IO processing burden.
						    // Just notify this event once at first.
                            //-------------------------------------------------------------------
						    if( (null != InvalidDataReceivedEvent) && (bInvalidSent == false) && (nRecvSize-nOffset>2))
						    {
                                // bInvalidSent is local, so there is at most one report per
                                // OnReceiveData call, and a stray run of two bytes or fewer at the
                                // end of a receive is not reported.
                                bInvalidSent = true;
						        NotifyInvalidDataReceivedEvent(GetRemainingIncomingRx(aRecvData, nOffset, nRecvSize));
						    }
						}

                        //-------------------------------------------------------------------
                        // Increment buffer offset to next byte in array.
                        //-------------------------------------------------------------------
						nOffset++;
					}
				}
			}
		}

		protected override void OnConnectionFailure( SocketError eError )
		{
			try
			{
				if( ConnectionFailureEvent != null )
				{
					ConnectionFailureEvent( eError );
				}
			}
			finally
			{
				// In a finally block, so the retry timer starts even if a failure handler throws.
				StartAutoReconnectTimer();
			}
		}

		/// <summary>
		/// Handler exceptions are swallowed so a throwing subscriber cannot stop the receive state
		/// machine in the middle of a frame.
		/// </summary>
		private void NotifyDataReceivedEvent( byte[] aRecvData )
		{
			try
			{
				if( DataReceivedEvent != null )
				{
					DataReceivedEvent( aRecvData );
				}
			}
			catch
			{
			}
		}

		private void NotifyInvalidDataReceivedEvent( byte[] aRecvData )
		{
			try
			{
				if( InvalidDataReceivedEvent != null )
				{
					InvalidDataReceivedEvent( aRecvData );
				}
			}
			catch
			{
			}
		}

		private void NotifyConnectionRecoveryEvent()
		{
			try
			{
				if( ConnectionRecoveryEvent != null )
				{
					ConnectionRecoveryEvent();
				}
			}
			catch
			{
			}
		}

		private void AutoReconnectEventHandler( object sender, ElapsedEventArgs e )
		{
			// a Disconnect waits for the attempt under way, or the attempt sees it was stopped
			lock( m_oAutoReconnectTimer )
			{
				if( m_bAutoReconnectTimerEnabled )
				{
					try
					{
						base.Connect( m_oAutoReconnectAddress, m_nAutoReconnectPort );
						m_bAutoReconnectTimerEnabled = false;
						// Recovery is announced only for timed reconnects; Connect, Reconnect and
						// ResumeConnection raise no recovery event.
						NotifyConnectionRecoveryEvent();
					}
					catch
					{
						// After a failure the timer is re-armed with its current interval, so
						// retries repeat until a connect succeeds or the cycle is stopped.
						if( m_oAutoReconnectTimer.Interval != 0 )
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

		private void StartAutoReconnectTimer()
		{
			// An interval of 0 turns auto-reconnect off, and without a target there is nothing to
			// reconnect to. The interval is read here, so a change to AutoReconnectInterval takes
			// effect from the next cycle.
			if( m_dAutoReconnectInterval != 0 &&
				m_oAutoReconnectAddress != IPAddress.None )
			{
				// The flag is set before Start so the handler finds it enabled when the timer
				// fires.
				m_bAutoReconnectTimerEnabled = true;
				m_oAutoReconnectTimer.Interval = m_dAutoReconnectInterval;
				m_oAutoReconnectTimer.Start();
			}
		}

		private void StopAutoReconnectTimer()
		{
			lock( m_oAutoReconnectTimer )
			{
				// Because the flag is cleared under the same lock, a tick already queued finds it
				// false and does nothing.
				m_bAutoReconnectTimerEnabled = false;
				m_oAutoReconnectTimer.Stop();
			}
		}

		private static bool DecodeData( byte[] aEncodedSource, int nEncodedSourceSize, out byte[] aDecodedDestination )
		{
			try
			{
				// Allocate destination buffer half the size of the source buffer.
				//-------------------------------------------------------------------
				aDecodedDestination = new byte[nEncodedSourceSize / 2];

				// Convert the ASCII hex characters of the source into a string
				// and decode each pair of characters into one binary byte.
				//-------------------------------------------------------------------
				string sEncodedSource = new ASCIIEncoding().GetString( aEncodedSource, 0, nEncodedSourceSize );
				for( Int32 nByteIndex = 0; nByteIndex < sEncodedSource.Length; nByteIndex += 2 )
				{
					aDecodedDestination[nByteIndex / 2] = Convert.ToByte( sEncodedSource.Substring( nByteIndex, 2 ), 16 );
				}

				return( true );
			}
			catch( Exception )
			{
				aDecodedDestination = null;
				return ( false );
			}
		}

		private static bool BuildTransportFrame( byte[] aSourceData, int nSourceOffset, int nSourceSize, out byte[] aDestinationFrame )
		{
			try
			{
				string sEncodedSource;
				// Example: bytes 0x01, 0xAB give "01-AB", then "01AB" once the dashes are removed.
				// With count "0002" and the marker in front, the frame is the 9 ASCII bytes
				// "*000201AB"; in general it is 2n + 5 bytes.
				sEncodedSource = BitConverter.ToString( aSourceData, nSourceOffset, nSourceSize );
				sEncodedSource = sEncodedSource.Replace( "-", "" );
				aDestinationFrame = new byte[sEncodedSource.Length + TCP_TRANSPORT_HEADER_SIZE];

                // prefix the message with its byte count
                //------------------------------------------------------------
			    sEncodedSource = nSourceSize.ToString("X4") + sEncodedSource;

				aDestinationFrame[0] = TCP_TRANSPORT_FRAMING;

                // copy the byte count and encoded message after the framing byte
                //-------------------------------------------
                new ASCIIEncoding().GetBytes( sEncodedSource, 0, sEncodedSource.Length, aDestinationFrame, 1 );

				return ( true );
			}
			catch( Exception )
			{
				aDestinationFrame = null;
				return ( false );
			}
		}

		/// <summary>
		/// Copies rather than returns the buffers, so the report stays intact when later bytes
		/// overwrite them; callers invoke it before the indexes are reset.
		/// </summary>
		private byte[] GetCurrentIncomingRx()
		{
			// Allocate RX data buffer
			//-------------------------------------------------------------------
			byte[] aIncomingRx;

			if( m_nIncomingHeaderIndex >= TCP_TRANSPORT_HEADER_SIZE )
			{
				// Reading in data frame header and data.  Combine into single buffer.
				//-------------------------------------------------------------------
				aIncomingRx = new byte[m_nIncomingDataIndex + TCP_TRANSPORT_HEADER_SIZE];
				Buffer.BlockCopy( m_aIncomingHeader, 0, aIncomingRx, 0, TCP_TRANSPORT_HEADER_SIZE );
				if( m_nIncomingDataIndex > 0 )
				{
					Buffer.BlockCopy( m_aIncomingData, 0, aIncomingRx, TCP_TRANSPORT_HEADER_SIZE, m_nIncomingDataIndex );
				}
			}
			else
			{
				// Reading in data frame header.
				//-------------------------------------------------------------------
				aIncomingRx = new byte[m_nIncomingHeaderIndex];
				Buffer.BlockCopy( m_aIncomingHeader, 0, aIncomingRx, 0, m_nIncomingHeaderIndex );
			}

			return ( aIncomingRx );
		}

		private static byte[] GetRemainingIncomingRx( byte[] aIncomingData, int nIncomingDataIndex, int nIncomingDataSize )
		{
			// Allocate RX data buffer
			//-------------------------------------------------------------------
			byte[] aIncomingRx = new byte[nIncomingDataSize - nIncomingDataIndex];
			// Copies the unread tail of one receive, from the stray byte onward, for the single
			// invalid-data report.
			Buffer.BlockCopy( aIncomingData, nIncomingDataIndex, aIncomingRx, 0, nIncomingDataSize - nIncomingDataIndex );

			return ( aIncomingRx );
		}
	}
}
