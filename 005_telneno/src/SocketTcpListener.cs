using System;
using System.Net;
using System.Net.Sockets;

namespace telneno
{
  //----------------------------------------------------------------------
  // Abstract TCP listener socket
  //----------------------------------------------------------------------
  public abstract class SocketTcpListener : SocketTcpClient
  {
    //--------------------------------------------------------------------
    // construction / destruction
    //--------------------------------------------------------------------
    
    // c'tor
    protected SocketTcpListener( int nRecvBufferSize ) 
      : base( nRecvBufferSize )
    {
      m_oListenSocket = null;
      m_oSocketLock = new object();
      m_oCurrentAcceptAsyncResult = null;
      DisconnectOnEmptyReception = true;
    }

    // d'tor
    ~SocketTcpListener()
    {
      AbortSocketConnection();
    }

    //--------------------------------------------------------------------
    // public methods
    //--------------------------------------------------------------------
  
    // retrieve connection state
    public bool IsListening
    {
      get
      {
        lock( m_oSocketLock )
        {
          return ( m_oListenSocket != null ) || Connected;
        }
      }
    }

    //--------------------------------------------------------------------
    // start listening
    public virtual void Listen( IPAddress oAddress, int nPort )
    {
      lock( m_oSocketLock )
      {
        // make sure we are not already listening or connected
        if( IsListening )
        {
          throw( new Exception( "Already listening or connected" ) );
        }

        try 
        {
          // create listen socket
          m_oListenSocket = new System.Net.Sockets.Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );

          // bind socket
          m_oListenSocket.Bind( new IPEndPoint( oAddress, nPort ) );

          // make socket listening
          m_oListenSocket.Listen( 1 );

          // start asynchronous accept
          StartAsyncAccept();
        }
        catch
        {
          AbortSocketConnection();
          throw;
        }
      }
    }

    //--------------------------------------------------------------------
    // not implemented (interface is inherited from socket tcp client class but not used here)
    private void Connect( IPAddress oAddress, int nPort )
    {
      // not implemented
    }

    //--------------------------------------------------------------------
    // disconnect from server
    public override void Disconnect()
    {
      lock( m_oSocketLock )
      {
        try 
        {
          if( m_oListenSocket != null )
          {
            m_oListenSocket.Close();
            m_oListenSocket = null;
          }

          // dicsonnect receive socket
          base.Disconnect();
        }
        catch 
        {
          AbortSocketConnection();
          throw;
        }
      }
    }

    //--------------------------------------------------------------------
    // private methods
    //--------------------------------------------------------------------

    // notify new connection
    void NotifyNewConnection( IPAddress oClientAddress )
    {
      // notify new connection
      try 
      {
        OnNewConnection( oClientAddress );
      } 
      catch
      {
      }
    }

    // notify connection attempt failure
    void NotifyConnectionAttemptFailure()
    {
      // notify connection attempt failure
      try 
      {
        OnConnectionAttemptFailure();
      } 
      catch
      {
      }
    }

    // interface to be implemented in order to manage client connection 
    protected abstract void OnNewConnection( IPAddress oClientAddress ); 
    protected abstract void OnConnectionAttemptFailure(); 

    //--------------------------------------------------------------------
    // start socket asynchronous accept
    private void StartAsyncAccept()
    {
      m_oCurrentAcceptAsyncResult = m_oListenSocket.BeginAccept( new AsyncCallback( SocketTcpListener.AcceptCallback ), this );
    }

    //--------------------------------------------------------------------
    // callback static method (forward to instance)
    private static void AcceptCallback( IAsyncResult oAsyncResult )
    {
      ( oAsyncResult.AsyncState as SocketTcpListener ).OnAcceptCallback( oAsyncResult );
    }

    //--------------------------------------------------------------------
    // callback instance method
    private void OnAcceptCallback( IAsyncResult oAsyncResult )
    {
      lock( m_oSocketLock )
      {
        // only accept if corresponds with last asynchronous call
        if( oAsyncResult == m_oCurrentAcceptAsyncResult )
        {
          // clear asynchronous result
          m_oCurrentAcceptAsyncResult = null;

          try 
          {
            // retrieve client socket
            Socket oClientSocket = null;
            if( m_oListenSocket != null )
            {
              oClientSocket = m_oListenSocket.EndAccept( oAsyncResult );

              // clean listening socket
              m_oListenSocket.Close();
              m_oListenSocket = null;
            }

            // initialize connection
            if( oClientSocket != null )
            {
              // receive connection, so that the new connection's handler can already send
              SetReceivingSocket( oClientSocket );

              // notify new connection
              IPEndPoint oClientIPE = (IPEndPoint)oClientSocket.RemoteEndPoint;
              NotifyNewConnection( oClientIPE.Address );
            }
          }
          catch
          {
            AbortSocketConnection();
            NotifyConnectionAttemptFailure();
          }
        }
      }
    }
    
    //--------------------------------------------------------------------
    // members
    //--------------------------------------------------------------------
    private Socket        m_oListenSocket;
    private object        m_oSocketLock;
    private IAsyncResult  m_oCurrentAcceptAsyncResult;

    //--------------------------------------------------------------------
    // abort socket connection
    private void AbortSocketConnection()
    {
      lock( m_oSocketLock )
      {
        try 
        {
          if( m_oListenSocket != null )
          {
            m_oListenSocket.Close();
            m_oListenSocket = null;
          }
          // disconnect client socket
          base.Disconnect();
        }
        catch
        {
        }
      }
    }
  };
}
