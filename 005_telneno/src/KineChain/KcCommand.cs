/*
 * Builds the fixed 23-byte request for one seat. The bytes are a '$' marker, then the seat
 * address, command code, transmit data, motion state and six set-point values, each written as a
 * big-endian 16-bit word, then a 16-bit sum of the first 21 bytes. Derived command types choose
 * these fields through the protected constructors. The array from GetBytes is what
 * TcpControlClient.SendCommand hands to the transport.
 */
using System;
using System.Net;
using System.IO;

namespace telneno.KineChain
{
	public class KcCommand : Command
	{
		private const int SETPOINT_SIZE = 6;

		private readonly UInt16 m_nSeat;
		private readonly EChainCommand m_eChainCommand;
		private readonly UInt16 m_nTxData;
		private readonly UInt16 m_nMotionState;
		private readonly UInt16[] m_anSetPoint;

		public override bool IsExpectingResponse
		{
			get
			{
				// Bit test: any command code carrying the ResponseExpected flag makes SendCommand
				// wait for a reply.
				return ( ( m_eChainCommand & EChainCommand.ResponseExpected ) != 0 );
			}
		}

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

		public UInt16 TxData
		{
			get
			{
				return ( m_nTxData );
			}
		}

		protected internal UInt16 MotionState
		{
			get
			{
				return ( m_nMotionState );
			}
		}

		protected internal UInt16[] SetPoint
		{
			get
			{
				return ( m_anSetPoint );
			}
		}

		protected KcCommand( UInt16 nSeat, EChainCommand eChainCommand, UInt16 nTxData )
		{
			m_nSeat				= nSeat;
			m_eChainCommand		= eChainCommand;
			m_nTxData			= nTxData;
			m_nMotionState		= 0;
			m_anSetPoint		= new UInt16[SETPOINT_SIZE];
		}

		protected KcCommand( UInt16 nSeat, EChainCommand eChainCommand, UInt16 nTxData, UInt16 nMotionState, UInt16[] anSetPoint )
		{
			m_nSeat				= nSeat;
			m_eChainCommand		= eChainCommand;
			m_nTxData			= nTxData;
			m_nMotionState		= nMotionState;
			m_anSetPoint		= new UInt16[SETPOINT_SIZE];
			// Copies at most six values: a shorter array leaves the remaining set points at zero,
			// a longer one is cut off, and a null array throws.
			Array.Copy( anSetPoint, 0, m_anSetPoint, 0, Math.Min( SETPOINT_SIZE, anSetPoint.Length ) );
		}

		internal override byte[] GetBytes()
		{
			MemoryStream oStrm = new MemoryStream( 23 );
			BinaryWriter oWriter = new BinaryWriter( oStrm );

			oWriter.Write( '$' );
			oWriter.Write( IPAddress.HostToNetworkOrder( (Int16)m_nSeat ) );
			oWriter.Write( IPAddress.HostToNetworkOrder( (Int16)ChainCommand ) );
			oWriter.Write( IPAddress.HostToNetworkOrder( (Int16)m_nTxData ) );
			oWriter.Write( IPAddress.HostToNetworkOrder( (Int16)m_nMotionState ) );
			foreach( UInt16 nValue in m_anSetPoint )
			{
				oWriter.Write( IPAddress.HostToNetworkOrder( (Int16)nValue ) );
			}

			Int16 nChecksum = 0;
			// GetBuffer returns the stream's own 23-byte array, so the checksum written afterwards
			// lands in this same array and the returned frame is exactly 23 bytes.
			byte[] aMsgBytes = oStrm.GetBuffer();
			for( int nByteIndex = 0; nByteIndex < 21; nByteIndex++ )
			{
				nChecksum = (Int16)( nChecksum +  Convert.ToInt16( aMsgBytes[nByteIndex] ) );
			}
			oWriter.Write( IPAddress.HostToNetworkOrder( nChecksum ) );

			return ( aMsgBytes );
		}
	}
}
