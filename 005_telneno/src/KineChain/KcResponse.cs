/*
 * Holds one decoded reply: the seat address and command code from its header, and the raw payload
 * bytes found between the header and the checksum, as produced by KcResponseHandler.FromBytes.
 */
using System;
namespace telneno.KineChain
{
	public class KcResponse : Response
	{
		protected UInt16 m_nSeat;
		protected EChainCommand m_eChainCommand;
		protected byte[] m_ayData;

		public UInt16 Seat
		{
			get
			{
				return ( m_nSeat );
			}
		}

		public EChainCommand ChainCommand
		{
			get
			{
				return ( m_eChainCommand );
			}
		}

		public byte[] Data
		{
			get
			{
				return ( m_ayData );
			}
		}

	    public KcResponse( UInt16 nSeat, EChainCommand eChainCommand, byte[] ayData )
		{
			m_nSeat				= nSeat;
			m_eChainCommand		= eChainCommand;
		    m_ayData = ayData;
		}
	}
}
