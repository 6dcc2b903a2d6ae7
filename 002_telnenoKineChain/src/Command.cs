/*
 * Base for outgoing commands: subclasses supply the wire bytes and whether a reply is expected,
 * and the sender stamps the local send time once the bytes are written.
 */
using System;

namespace telneno.KineChain
{
    public abstract class Command
    {
        private System.DateTime m_oTimeSent;

        public abstract bool IsExpectingResponse { get; }
        internal abstract byte[] GetBytes();

        public DateTime TimeSent
        {
            get => m_oTimeSent;
        }
        internal void SetTimeSent()
        {
            m_oTimeSent = System.DateTime.Now;
        }

        protected Command()
        {
        }
    }
}
