/*
 * Base for outgoing commands: subclasses supply the wire bytes and whether a reply is awaited, and
 * the sender stamps the send time.
 */
using System;

namespace telneno.KineChain
{
	public abstract class Command
	{
		private DateTime m_oTimeSent;

		public abstract bool IsExpectingResponse
		{
			get;
		}

		internal abstract byte[] GetBytes();

		public DateTime TimeSent
		{
			get
			{
				return ( m_oTimeSent );
			}
		}

		internal void SetTimeSent()
		{
			m_oTimeSent = DateTime.Now;
		}
	}
}
