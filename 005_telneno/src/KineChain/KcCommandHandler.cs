/*
 * Matches incoming replies to the commands waiting for them. SyncInfo holds a two-level table of
 * CommandInfo entries, keyed first by seat address and then by command code, and the same SyncInfo
 * is shared with every KcSendTxn this handler creates. OnMessageReceived looks an entry up under
 * the table lock, stores the reply in it and signals the entry's event. A reply with no matching
 * entry goes to any registered unexpected-response handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace telneno.KineChain
{
	class KcCommandHandler : CommandHandler
	{
		private readonly SyncInfo m_oSyncInfo;

		private event FUnexpectedResponse m_fUnexpectedResponseEvent;

		internal KcCommandHandler()
		{
			m_oSyncInfo = new SyncInfo();
			m_fUnexpectedResponseEvent = null;
		}

		internal override bool IsCompatible( Command oCommand )
		{
			return ( oCommand is KcCommand );
		}

		internal override SendTxn AcquireSendTxn( Command oCommand )
		{
			// Every transaction gets the same SyncInfo, so all of them and the receive path see
			// one pending table and one set of locks.
			return( new KcSendTxn( (KcCommand)oCommand, m_oSyncInfo ) );
		}

		internal override void OnMessageReceived( Response oResponse )
		{
			KcResponse oReceivedResp = (KcResponse)oResponse;
			Dictionary<EChainCommand, CommandInfo> cCommand;
			CommandInfo oCommandInfo;

			// The table holds only one entry per seat and command code pair, and that pair is all
			// a reply is matched on.
			if( GetCommand( oReceivedResp.Seat, out cCommand, oReceivedResp.ChainCommand, out oCommandInfo ) )
			{
				oCommandInfo.KcResponse = oReceivedResp;
				// A ManualResetEvent stays signalled until it is reset, so a waiter that starts
				// waiting after this call still sees the reply.
				oCommandInfo.RespReceivedEvent.Set();
			}
			else if( null != m_fUnexpectedResponseEvent )
			{
				m_fUnexpectedResponseEvent( oResponse );
			}
		}

		public override void SetUnexpectedResponseEvent( FUnexpectedResponse fUnexpectedResponseEvent )
		{
			// Handlers accumulate: each call adds one more, so registering the same handler twice
			// runs it twice per unexpected reply.
			m_fUnexpectedResponseEvent += fUnexpectedResponseEvent;
		}

		private bool GetCommand( UInt16 nSeat, out Dictionary<EChainCommand, CommandInfo> cCommand,
								 EChainCommand eChainCommand, out CommandInfo oCommandInfo )
		{
			lock( m_oSyncInfo.DictSyncRoot )
			{
				oCommandInfo = null;

				if( m_oSyncInfo.PendingResponse.TryGetValue( nSeat, out cCommand ) &&
					cCommand.TryGetValue( eChainCommand, out oCommandInfo ) )
				{
					return ( true );
				}

				return ( false );
			}
		}

		internal class CommandInfo
		{
			private readonly ManualResetEvent m_oRespReceivedEvent;
			private KcResponse m_oKcResponse;

			internal ManualResetEvent RespReceivedEvent
			{
				get
				{
					return ( m_oRespReceivedEvent );
				}
			}

			internal KcResponse KcResponse
			{
				get
				{
					return ( m_oKcResponse );
				}
				set
				{
					m_oKcResponse = value;
				}
			}

			internal CommandInfo()
			{
				m_oRespReceivedEvent = new ManualResetEvent( false );
				m_oKcResponse = null;
			}
		}

		internal class SyncInfo
		{
			/// <summary>
			/// The outer key is the seat address and the inner key is the command code echoed in
			/// the reply.
			/// </summary>
			private readonly Dictionary<UInt16, Dictionary<EChainCommand, CommandInfo>> m_cPendingResponse;
			private readonly object m_oCommandSyncRoot;
			private readonly object m_oWaitSyncRoot;
			private readonly ManualResetEvent m_oResponseEmptyEvent;

			internal SyncInfo()
			{
				m_cPendingResponse		= new Dictionary<UInt16,Dictionary<EChainCommand,CommandInfo>>();
				m_oCommandSyncRoot		= new object();
				m_oWaitSyncRoot			= new object();
				m_oResponseEmptyEvent	= new ManualResetEvent( false );
			}

			internal Dictionary<UInt16, Dictionary<EChainCommand, CommandInfo>> PendingResponse
			{
				get
				{
					return ( m_cPendingResponse );
				}
			}

			internal object DictSyncRoot
			{
				get
				{
					return ( m_oCommandSyncRoot );
				}
			}

			internal object WaitSyncRoot
			{
				get
				{
					return ( m_oWaitSyncRoot );
				}
			}

			internal ManualResetEvent ResponseEmptyEvent
			{
				get
				{
					return ( m_oResponseEmptyEvent );
				}
			}
		}
	}
}
