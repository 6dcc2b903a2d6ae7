using System;
using System.Runtime.Versioning;
using System.Net;
using System.Net.Sockets;

namespace telneno
{
	/// <summary>
	/// Allows to listen for a tcp incoming connection on a local port
	/// </summary>
	[SupportedOSPlatform("windows")]
	public abstract class SocketTcpListener : SocketTcpClient
	{
		private Socket m_oListenSocket;
		private object m_oSocketLock;
		private IAsyncResult m_oCurrentAcceptAsyncResult;

		/// <summary>
		/// Indicates if the socket is listening for connection
		/// </summary>
		public bool IsListening
		{
			get
			{
				lock (m_oSocketLock)
					return m_oListenSocket != null || Connected;
			}
		}
		// ----------------------------------------------------------------------

		/// <summary>
		/// Handler called when a new client is connected
		/// </summary>
		protected abstract void OnNewConnection(IPAddress oClientAddress);
		// ------------------------------------------------------------------

		/// <summary>
		/// Handler called when a connection attempt has failed
		/// </summary>
		protected abstract void OnConnectionAttemptFailure();
		// ----------------------------------------------------------------------

		/// <summary>
		/// Notifies outside that a new client is connected
		/// </summary>
		/// <param name="oClientAddress"></param>
		private void NotifyNewConnection(IPAddress oClientAddress)
		{
			try
			{
				OnNewConnection(oClientAddress);
			}
			catch
			{
				// NOTHING
			}
		}
		// ----------------------------------------------------------------------

		/// <summary>
		/// Notifies outside that a connection attempt has failed
		/// </summary>
		private void NotifyConnectionAttemptFailure()
		{
			try
			{
				OnConnectionAttemptFailure();
			}
			catch
			{
				// NOTHING
			}
		}


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="nRecvBufferSize"></param>
		protected SocketTcpListener(int nRecvBufferSize)
			: base(nRecvBufferSize)
		{
			m_oListenSocket = null;
			m_oSocketLock = new object();
			m_oCurrentAcceptAsyncResult = null;

			// tcp packets are streamed, so empty packets are useless
			DisconnectOnEmptyReception = true;
		}
		// ------------------------------------------------------------------

		/// <summary>
		/// Destructor
		/// </summary>
		~SocketTcpListener()
		{
			AbortSocketConnection();
		}
		// ----------------------------------------------------------------------

		/// <summary>
		/// Starts listening for an incoming connection on a local port
		/// </summary>
		/// <param name="oAddress"></param>
		/// <param name="nPort"></param>
		public virtual void Listen(IPAddress oAddress, int nPort)
		{
			lock (m_oSocketLock)
			{
				if (IsListening)
					throw new Exception("Already listening or connected");

				try
				{
					m_oListenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					m_oListenSocket.Bind(new IPEndPoint(oAddress, nPort));
					m_oListenSocket.Listen(1);
					StartAsyncAccept();
				}
				catch
				{
					AbortSocketConnection();
					throw;
				}
			}
		}
		// ----------------------------------------------------------------------


		/// <summary>
		/// Close any socket, and stop all server activities
		/// </summary>
		public override void Disconnect()
		{
			lock (m_oSocketLock)
			{
				try
				{
					// close server socket if opened
					if (m_oListenSocket != null)
					{
						m_oListenSocket.Close();
						m_oListenSocket = null;
					}

					// stop the connection
					base.Disconnect();
				}
				catch
				{
					AbortSocketConnection();
					throw;
				}
			}
		}
		// ------------------------------------------------------------------

		/// <summary>
		/// Start asynchronous accept
		/// </summary>
		private void StartAsyncAccept()
		{
			m_oCurrentAcceptAsyncResult = m_oListenSocket.BeginAccept(AcceptCallback, this);
		}
		// ------------------------------------------------------------------

		/// <summary>
		/// Static async accept callback
		/// </summary>
		/// <param name="oAsyncResult"></param>
		private static void AcceptCallback(IAsyncResult oAsyncResult)
		{
			(oAsyncResult.AsyncState as SocketTcpListener).OnAcceptCallback(oAsyncResult);
		}
		// ------------------------------------------------------------------

		/// <summary>
		/// Called when an accept attempt is done, either
		/// successfully or not
		/// </summary>
		/// <param name="oAsyncResult"></param>
		private void OnAcceptCallback(IAsyncResult oAsyncResult)
		{
			lock (m_oSocketLock)
			{
				// if not aborted, complete the accept
				if (oAsyncResult == m_oCurrentAcceptAsyncResult)
				{
					m_oCurrentAcceptAsyncResult = null;

					try
					{
						Socket oConnectedSocket = null;

						// if not already closed, close it
						if (m_oListenSocket != null)
						{
							// end the accept operation
							oConnectedSocket = m_oListenSocket.EndAccept(oAsyncResult);

							// close the listening socket
							m_oListenSocket.Close();
							m_oListenSocket = null;
						}

						if (oConnectedSocket != null)
						{
							// start to receive data with the accepted connection's socket, so that the
							// handler of the new connection can already send through it
							SetReceivingSocket(oConnectedSocket);

							// notivation of the new client connection
							IPEndPoint oRemoteEndPoint = (IPEndPoint)oConnectedSocket.RemoteEndPoint;
							NotifyNewConnection(oRemoteEndPoint.Address);
						}
					}
					catch
					{
						AbortSocketConnection();

						// Notivation of the failure
						NotifyConnectionAttemptFailure();
					}
				}
			}
		}
		// ------------------------------------------------------------------


		/// <summary>
		/// Closes the socket connections
		/// </summary>
		private void AbortSocketConnection()
		{
			lock (m_oSocketLock)
			{
				try
				{
					// close server socket if opened
					if (m_oListenSocket != null)
					{
						m_oListenSocket.Close();
						m_oListenSocket = null;
					}

					// stop the connection
					base.Disconnect();
				}
				catch
				{
					// NOTHING
				}
			}
		}
	}
}
