using System;
using System.Net;
using System.Net.Sockets;

namespace telneno
{
  //----------------------------------------------------------------------
  // Abstract TCP client socket
  //----------------------------------------------------------------------
  public abstract class SocketTcpClient 
  {
    //--------------------------------------------------------------------
    // construction / destruction
    //--------------------------------------------------------------------

    // c'tor
    protected SocketTcpClient( int nRecvBufferSize )
    {
      m_oReceiveSocket = null;
      m_oSocketLock = new object();
      m_aRecvBuffer = new byte[nRecvBufferSize];
      m_nSendTimeout = 0;
      m_nSendBufferSize = 8192;
      m_nKeepAliveTime = 0;
      m_nKeepAliveInterval = 0;
      m_bDisconnectOnEmptyReception = false;
    }

    // d'tor
    ~SocketTcpClient()
    {
      AbortSocketConnection();
    }

    //--------------------------------------------------------------------
    // public methods
    //--------------------------------------------------------------------
    
    // client connection test
    public bool Connected
    {
      get
      {
        lock( m_oSocketLock )
        {
          return( ( m_oReceiveSocket != null ) && m_oReceiveSocket.Connected );
        }
      }
    }

    // access to send timeout
    public int SendTimeout
    {
      set
      {
        m_nSendTimeout = value;
        ApplySendTimeout();
      }
      get
      {
        return m_nSendTimeout;
      }
    }

    // access to send buffer size
    public int SendBufferSize
    {
      set
      {
        m_nSendBufferSize = value;
        ApplySendBufferSize();
      }
      get
      {
        return m_nSendBufferSize;
      }
    }
    
    // access to empty reception disconnection flag
    public bool DisconnectOnEmptyReception
    {
      set
      {
        m_bDisconnectOnEmptyReception = value;
      }
      get
      {
        return m_bDisconnectOnEmptyReception;
      }
    }

    //--------------------------------------------------------------------
    // set timeout values for keepalive mechanism
    public void SetKeepAliveTimes( ulong nKeepAliveTime, ulong nKeepAliveInterval )
    {
      m_nKeepAliveTime = nKeepAliveTime;
      m_nKeepAliveInterval = nKeepAliveInterval;
      ApplyKeepAlive();
    }

    //--------------------------------------------------------------------
    // connect to server
    public virtual void Connect( IPAddress oAddress, int nPort )
    {
      lock( m_oSocketLock )
      {
        // make sure we are not already connected
        if( ( m_oReceiveSocket != null ) && m_oReceiveSocket.Connected )
        {
          throw( new Exception( "Already connected" ) );
        }

        try 
        {
          // close a socket left from an earlier connection, then create blank receiving socket
          AbortSocketConnection();
          CreateSocket( null );

          // connect socket to server
          m_oReceiveSocket.Connect( oAddress, nPort );

          // start asynchronous reception
          StartAsyncReception();
        }
        catch
        {
          AbortSocketConnection();
          throw;
        }
      }
    }

    //--------------------------------------------------------------------
    // set receiving socket
    protected void SetReceivingSocket( Socket oSocket )
    {
      lock( m_oSocketLock )
      {
        // make sure we are not already connected
        if( m_oReceiveSocket != null )
        {
          throw( new Exception( "Already connected" ) );
        }

        try 
        {
          // create receiving socket from server socket
          CreateSocket( oSocket );

          // start asynchronous reception
          StartAsyncReception();
        }
        catch
        {
          AbortSocketConnection();
          throw;
        }
      }
    }

    //--------------------------------------------------------------------
    // disconnect from server
    public virtual void Disconnect()
    {
      lock( m_oSocketLock )
      {
        try 
        {
          if( m_oReceiveSocket != null )
          {
            m_oReceiveSocket.Shutdown( SocketShutdown.Both );
            m_oReceiveSocket.Disconnect( false );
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

    //--------------------------------------------------------------------
    // synchronously send data
    public virtual int Send( byte[] aBuffer, int nOffset, int nSize )
    {
      lock( m_oSocketLock )
      {
        int nWrittenBytes = 0;
        SocketError eError = SocketError.NotConnected;
        if( m_oReceiveSocket != null )
        {
          nWrittenBytes = m_oReceiveSocket.Send( aBuffer, nOffset, nSize, SocketFlags.None, out eError );
        }
        if( SocketError.Success != eError )
        {
          AbortSocketConnection();
          NotifyConnectionFailure( eError );
          throw( new Exception( eError.ToString() ) );
        }
        return nWrittenBytes;
      }
    }

    //--------------------------------------------------------------------
    // private methods
    //--------------------------------------------------------------------
    
    // notify data reception
    void NotifyReceiveData( byte[] aRecvData, int nRecvSize )
    {
      // notify data reception
      try 
      {
        OnReceiveData( aRecvData, nRecvSize );
      } 
      catch
      {
      }
    }

    // notify connection failure
    void NotifyConnectionFailure( SocketError eError )
    {
      // notify connection failure
      try 
      {
        OnConnectionFailure( eError );
      } 
      catch
      {
      }
    }

    // interface to be implemented in order to manage client connection 
    protected abstract void OnReceiveData( byte[] aRecvData, int nRecvSize ); 
    protected abstract void OnConnectionFailure( SocketError eError ); 

    // after client was connected, if client was disconnected from server, notification 
    // should be performed within read loop in order to perform socket abort before calling 
    // notification function. So the mentioned function is not abstract and has an empty body
    protected virtual void OnRemoteDisconnection() 
    {
    }

    // notify remote disconnection
    void NotifyRemoteDisconnection()
    {
      try 
      {
        OnRemoteDisconnection();
      } 
      catch
      {
      }
    }

    // create socket
    private void CreateSocket( Socket oSocket )
    {
      lock( m_oSocketLock )
      {
        m_oReceiveSocket = ( null == oSocket ) ? new System.Net.Sockets.Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp ) : oSocket;
        ApplySendTimeout();
        ApplySendBufferSize();
        ApplyKeepAlive();
      }
    }

    // abort socket connection
    private void AbortSocketConnection()
    {
      lock( m_oSocketLock )
      {
        try 
        {
          if( m_oReceiveSocket != null )
          {
            m_oReceiveSocket.Close();
            m_oReceiveSocket = null;
          }
        }
        catch
        {
        }
      }
    }

    //--------------------------------------------------------------------
    // apply send timeout to socket
    private void ApplySendTimeout()
    {
      lock( m_oSocketLock )
      {
        if( m_oReceiveSocket != null )
        {
          m_oReceiveSocket.SendTimeout = m_nSendTimeout;
        }
      }
    }

    //--------------------------------------------------------------------
    // apply send buffer size to socket
    private void ApplySendBufferSize()
    {
      lock( m_oSocketLock )
      {
        if( m_oReceiveSocket != null )
        {
          m_oReceiveSocket.SendBufferSize = m_nSendBufferSize;
        }
      }
    }

    //--------------------------------------------------------------------
    // enable/disable keepalive mechanism
    private void ApplyKeepAlive()
    {
      lock( m_oSocketLock )
      {
        if( m_oReceiveSocket != null )
        {
          // initialize latency parameters
          byte[] aOutValue = BitConverter.GetBytes( 0 );
      
          // set keepalive parameters
          m_oReceiveSocket.IOControl( IOControlCode.KeepAliveValues, GetKeepAliveTimeValue( m_nKeepAliveTime, m_nKeepAliveInterval ), aOutValue );
        }
      }
    }

    //--------------------------------------------------------------------
    // start socket asynchronous reception
    private void StartAsyncReception()
    {
      SocketError eError = SocketError.NotConnected;
    
      // clear reception buffer
      Array.Clear( m_aRecvBuffer, 0, m_aRecvBuffer.Length );
     
      // start reception
      m_oReceiveSocket.BeginReceive( m_aRecvBuffer, 0, m_aRecvBuffer.GetLength( 0 ), SocketFlags.None, out eError, new AsyncCallback( SocketTcpClient.ReceiveCallback ), this );

      switch( eError )
      {
        case SocketError.Success:
        {
          // do nothing
          break;
        }
        case SocketError.IOPending:
        {
          // do nothing
          break;
        }
        default:
        {
          throw( new Exception( eError.ToString() ) );
        }
      }
    }

    //--------------------------------------------------------------------
    // callback static method (forward to instance)
    private static void ReceiveCallback( IAsyncResult oAsyncResult )
    {
      ( oAsyncResult.AsyncState as SocketTcpClient ).OnReceiveCallback( oAsyncResult );
    }

    //--------------------------------------------------------------------
    // callback instance method
    private void OnReceiveCallback( IAsyncResult oAsyncResult )
    {
      lock( m_oSocketLock )
      {
        try 
        {
          // check client is connected
          if( ( m_oReceiveSocket != null ) && m_oReceiveSocket.Connected )
          {
            // complete asynchronous reception
            SocketError eError;
            int nReadByteCount = m_oReceiveSocket.EndReceive( oAsyncResult, out eError );
            switch( eError ) 
            {
              case SocketError.Success:
              {
                // filter empty receptions
                if( nReadByteCount > 0 )
                {
                  // client has sent data, notify reception
                  NotifyReceiveData( m_aRecvBuffer, nReadByteCount );
                }
                else
                {
                  // the remote end closed the connection, no reception can follow
                  AbortSocketConnection();
                  if( m_bDisconnectOnEmptyReception )
                    NotifyRemoteDisconnection();
                  else
                    NotifyConnectionFailure( SocketError.ConnectionReset );
                  return;
                }
                
                // start new reception
                StartAsyncReception();

                break;
              }
              default:
              {
                // notify connection failure
                AbortSocketConnection();
                NotifyConnectionFailure( eError );
                break;
              }
            }
          }
        }
        catch 
        {
          AbortSocketConnection();
          NotifyConnectionFailure( SocketError.SocketError );
        }
      }
    }
    
    //--------------------------------------------------------------------
    // convert keepalive timeout values into binary array
    private static byte[] GetKeepAliveTimeValue( ulong nTime, ulong nInterval)
    {
      byte[] aKeepAliveTimeValue = new byte[12];
      ulong[] aValues = new ulong[3];
      if( ( 0 == nTime ) || ( 0 == nInterval ) )
      {
        aValues[0] = 0;
      }
      else
      {
        aValues[0] = 1;
      }
      aValues[1] = nTime;
      aValues[2] = nInterval;
      for( int i = 0; i < aValues.Length; i++ )
      {
        aKeepAliveTimeValue[ i * 4 + 3 ] = (byte)((aValues[i] >> 24) & 0xff);
        aKeepAliveTimeValue[ i * 4 + 2 ] = (byte)((aValues[i] >> 16) & 0xff);
        aKeepAliveTimeValue[ i * 4 + 1 ] = (byte)((aValues[i] >> 8) & 0xff);
        aKeepAliveTimeValue[ i * 4 + 0 ] = (byte)((aValues[i]) & 0xff);
      }
      return aKeepAliveTimeValue;
    }
    
    //--------------------------------------------------------------------
    // members
    private Socket      m_oReceiveSocket;
    private object      m_oSocketLock;
    private byte[]      m_aRecvBuffer;
    private int         m_nSendTimeout;
    private int         m_nSendBufferSize;
    private ulong       m_nKeepAliveTime;
    private ulong       m_nKeepAliveInterval;
    private bool        m_bDisconnectOnEmptyReception;
  };
}
