/*
 * Coordinates one chain command's send and wait against a pending-response table shared through
 * SyncInfo. AcquireSendOk runs first, and a command that expects a response adds a seat and
 * command entry there, waiting while a different seat group is pending. WaitForResponse blocks on
 * that entry's event. Dispose removes the entry, and once nothing is pending it sets
 * ResponseEmptyEvent, which releases any sender blocked in AcquireSendOk.
 */
using System.Collections.Generic;

namespace telneno.KineChain
{
	internal class KcSendTxn : SendTxn
	{
		private readonly KcCommand m_oCommand;
		private readonly KcCommandHandler.SyncInfo m_oSyncInfo;
		// the pending entry that this transaction added, null when it was refused
		private KcCommandHandler.CommandInfo m_oCommandInfo;

		/// <summary>
		/// Milliseconds AcquireSendOk waits for the pending table to empty before refusing the
		/// send.
		/// </summary>
		private const int CRITICAL_TIMEOUT = 10000;
		/// <summary>
		/// Milliseconds WaitForResponse waits before returning whatever response is stored.
		/// </summary>
		private const int RESPONSE_TIMEOUT = 500;

		public override void Dispose()
		{
			CommandCleanUp();
		}

		internal KcSendTxn(KcCommand oCommand, KcCommandHandler.SyncInfo oSyncInfo)
		{
			m_oCommand = oCommand;
			m_oSyncInfo = oSyncInfo;
		}

		internal override bool AcquireSendOk()
		{
			// WaitSyncRoot is held across the wait, so other senders queue behind this one instead
			// of racing it for the emptied table.
			lock(m_oSyncInfo.WaitSyncRoot)
			{
				if(!m_oCommand.IsExpectingResponse)
					return true;

				lock(m_oSyncInfo.DictSyncRoot)
				{
					// Masking with 0xFFC0 drops the low six bits, so seats 0x0041 and 0x0075 share
					// group 0x0040 and may be pending together, while seat 0x0081 must wait.
					if(m_oSyncInfo.PendingResponse.Count == 0 || (FirstPendingSeat() & 0xFFC0) == (m_oCommand.Seat & 0xFFC0))
						return AddResponseExpectingCommand();
				}

				bool bEventStatus = m_oSyncInfo.ResponseEmptyEvent.WaitOne(CRITICAL_TIMEOUT);

				if(!bEventStatus)
					return bEventStatus;

				return AddResponseExpectingCommand();
			}
		}

		private ushort FirstPendingSeat()
		{
			var oEnumerator = m_oSyncInfo.PendingResponse.GetEnumerator();
			oEnumerator.MoveNext();
			return oEnumerator.Current.Key;
		}

		internal override Response WaitForResponse()
		{
			Dictionary<EChainCommand, KcCommandHandler.CommandInfo> cCommand;
			KcCommandHandler.CommandInfo oCommandInfo;

			if(!GetCommand(m_oCommand.Seat, out cCommand, m_oCommand.ChainCommand, out oCommandInfo))
				throw new System.Exception(string.Format("No command matching Seat {0} and Chain Command {1}.", m_oCommand.Seat, m_oCommand.ChainCommand));

			// The wait result is ignored, so on a timeout the stored KcResponse is returned as it
			// stands.
			oCommandInfo.RespReceivedEvent.WaitOne(RESPONSE_TIMEOUT);
			return oCommandInfo.KcResponse;
		}

		private bool AddResponseExpectingCommand()
		{
			lock(m_oSyncInfo.DictSyncRoot)
			{
				Dictionary<EChainCommand, KcCommandHandler.CommandInfo> cCommand;

				// A seat already pending with the same chain command is refused, which leaves
				// m_oCommandInfo null so that cleanup cannot remove the other transaction's entry.
				if(!m_oSyncInfo.PendingResponse.TryGetValue(m_oCommand.Seat, out cCommand))
				{
					cCommand = new Dictionary<EChainCommand, KcCommandHandler.CommandInfo>();
					m_oSyncInfo.PendingResponse[m_oCommand.Seat] = cCommand;
				}
				else if(cCommand.ContainsKey(m_oCommand.ChainCommand))
					return false;

				var oCommandInfo = new KcCommandHandler.CommandInfo();

				cCommand.Add(m_oCommand.ChainCommand, oCommandInfo);
				m_oCommandInfo = oCommandInfo;
				m_oSyncInfo.ResponseEmptyEvent.Reset();
				return true;
			}
		}

		private bool GetCommand(ushort nSeat, out Dictionary<EChainCommand, KcCommandHandler.CommandInfo> cCommand, EChainCommand eChainCommand, out KcCommandHandler.CommandInfo oCommandInfo)
		{
			lock(m_oSyncInfo.DictSyncRoot)
			{
				oCommandInfo = null;

				if(m_oSyncInfo.PendingResponse.TryGetValue(nSeat, out cCommand) && cCommand.TryGetValue(eChainCommand, out oCommandInfo))
					return true;

				return false;
			}
		}

		private void CommandCleanUp()
		{
			lock(m_oSyncInfo.DictSyncRoot)
			{
				Dictionary<EChainCommand, KcCommandHandler.CommandInfo> cCommand;
				KcCommandHandler.CommandInfo oCommandInfo;

				if(GetCommand(m_oCommand.Seat, out cCommand, m_oCommand.ChainCommand, out oCommandInfo) && oCommandInfo == m_oCommandInfo)
				{
					cCommand.Remove(m_oCommand.ChainCommand);

					if(cCommand.Count == 0)
					{
						m_oSyncInfo.PendingResponse.Remove(m_oCommand.Seat);

						if(m_oSyncInfo.PendingResponse.Count == 0)
							m_oSyncInfo.ResponseEmptyEvent.Set();
					}
				}
			}
		}
	}
}
