using System.Collections.Generic;
using System.Linq;

namespace telneno.KineChain
{
    internal class KcSendTxn : SendTxn
    {
        #region Private attribut(s)
        private readonly KcCommand m_oCommand;
        private readonly KcCommandHandler.SyncInfo m_oSyncInfo;
        // The pending entry that this transaction added, null when it was refused
        private KcCommandHandler.CommandInfo m_oCommandInfo;
        #endregion

        #region Constant(s)
        private const int CRITICAL_TIMEOUT = 10000;
        private const int RESPONSE_TIMEOUT = 1000;
        #endregion

        #region Constructor(s)
        internal KcSendTxn (KcCommand oCommand, KcCommandHandler.SyncInfo oSyncInfo)
        {
            m_oCommand = oCommand;
            m_oSyncInfo = oSyncInfo;
        }
        #endregion

        #region Overriden method(s)
        public override void Dispose()
        {
            CommandCleanUp();
        }

        internal override bool AcquireSendOk()
        {
            // Make sure only one thread has the permission to wait for responses at a time
            lock (m_oSyncInfo.WaitSyncRoot)
            {                
                // If there is no response expected, we are good to go
                if (!m_oCommand.IsExpectingResponse)
                    return true;

                // Make sure only one thread is accessing responses at a time
                lock (m_oSyncInfo.DictSyncRoot)
                {
                    // From the queue prospective, send is permitted if we are already waiting for some response
                    // from the same hub or if the queue is empty.
                    if (m_oSyncInfo.PendingResponse.Count == 0 ||
                        (m_oSyncInfo.PendingResponse.Keys.First() & 0xFFC0) == (m_oCommand.Seat & 0xFFC0))
                        return AddResponseExpectingCommand();
                }

                // If we reach here, it means we did not find any response that would be expected from the KC Hub.
                // If some commands were still expecting a response, we will need to complete this command before
                // allowing to send the new commands
                bool bSendOk = false;

                // From the queue prospective, send is permited the queue is empty by the time we can go through.
                // The queue can become empty if we are waiting long enough
                if (m_oSyncInfo.ResponseEmptyEvent.WaitOne(CRITICAL_TIMEOUT))
                    bSendOk = AddResponseExpectingCommand();

                return bSendOk;
            }
        }

        internal override Response WaitForResponse()
        {
            // Get ongoing command.
            KcCommandHandler.CommandInfo oCommandInfo;
            Dictionary<EChainCommand, KcCommandHandler.CommandInfo> cCommand;
            if (!GetCommand(m_oCommand.Seat, out cCommand, m_oCommand.ChainCommand, out oCommandInfo))
                throw new System.Exception(string.Format("No command matching Seat {0} and Chain Command {1}.", m_oCommand.Seat, m_oCommand.ChainCommand));

            // Wait till command is done. Even if time out, use last response.
            oCommandInfo.RespReceivedEvent.WaitOne(RESPONSE_TIMEOUT);

            // Send the Response
            return oCommandInfo.KcResponse;
        }
        #endregion

        #region Private method(s)
        private bool AddResponseExpectingCommand()
        {
            lock (m_oSyncInfo.DictSyncRoot)
            {
                Dictionary<EChainCommand, KcCommandHandler.CommandInfo> cCommand;
                if (m_oSyncInfo.PendingResponse.TryGetValue(m_oCommand.Seat, out cCommand))
                {
                    if (cCommand.ContainsKey(m_oCommand.ChainCommand))
                        return false; // Command called twice in a row without response
                }
                else
                {
                    cCommand = new Dictionary<EChainCommand, KcCommandHandler.CommandInfo>();

                    m_oSyncInfo.PendingResponse[m_oCommand.Seat] = cCommand;
                }

                // Adds command to response queue
                KcCommandHandler.CommandInfo oNewCmd = new KcCommandHandler.CommandInfo();
                cCommand.Add(m_oCommand.ChainCommand, oNewCmd);
                m_oCommandInfo = oNewCmd;

                // From the queue prospective, we are now expecting a new response so it is not empty anymore
                m_oSyncInfo.ResponseEmptyEvent.Reset();
                return true;
            }
        }

        private bool GetCommand(ushort nSeat, out Dictionary<EChainCommand, KcCommandHandler.CommandInfo> cCommand, 
            EChainCommand eChainCommand, out KcCommandHandler.CommandInfo oCommandInfo)
        {
            lock (m_oSyncInfo.DictSyncRoot)
            {
                // Get ongoing command for given seat
                oCommandInfo = null;
                if (m_oSyncInfo.PendingResponse.TryGetValue(nSeat, out cCommand))
                {
                    if (cCommand.TryGetValue(eChainCommand, out oCommandInfo))
                        return true;
                }
                return false;
            }
        }

        private void CommandCleanUp()
        {
            lock (m_oSyncInfo.DictSyncRoot)
            {
                // Look among pending command waiting for response, for the one this transaction added.
                Dictionary<EChainCommand, KcCommandHandler.CommandInfo> cCommand;
                KcCommandHandler.CommandInfo oCommand;
                if (GetCommand(m_oCommand.Seat, out cCommand, m_oCommand.ChainCommand, out oCommand) && oCommand == m_oCommandInfo)
                {
                    cCommand.Remove(m_oCommand.ChainCommand);

                    if (cCommand.Count == 0)
                    {
                        // From the queue prospective, we are not expecting a response anymore
                        // Set we are empty now
                        m_oSyncInfo.PendingResponse.Remove(m_oCommand.Seat);
                        if (m_oSyncInfo.PendingResponse.Count == 0)
                            m_oSyncInfo.ResponseEmptyEvent.Set();
                    }
                }
            }
        }

        #endregion
    }
}
