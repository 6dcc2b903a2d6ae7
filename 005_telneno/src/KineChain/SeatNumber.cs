/*
 * Seat addressing plus the abstract protocol plumbing. SeatNumber packs hub, chain and seat
 * numbers into one 16-bit address and steps each number within its range. SendTxn, CommandHandler,
 * ResponseHandler and ProtocolInfo are the types TcpControlClient drives: each protocol pairs a
 * command handler with a reply parser. Response carries the command it answers and its receipt
 * time, both stamped by SendCommand.
 */
using System;

namespace telneno.KineChain
{
	public class SeatNumber
	{
		private const UInt16 MIN_HUB_NUMBER = 0;
		private const UInt16 MAX_HUB_NUMBER = 31;

		private const UInt16 MIN_CHAIN_NUMBER = 0;
		private const UInt16 MAX_CHAIN_NUMBER = 15;

		private const UInt16 MIN_SEAT_NUMBER = 1;
		private const UInt16 MAX_SEAT_NUMBER = 62;

		private UInt16 m_nHub;
		private UInt16 m_nChain;
		private UInt16 m_nSeat;

		/// <summary>
		/// Hub goes in bits 11-15, chain in bits 6-10 and seat in bits 0-5; bits beyond each field
		/// are dropped. Example: hub 1, chain 2, seat 3 gives 0x0800 | 0x0080 | 0x03 = 0x0883.
		/// </summary>
		public static UInt16 GenerateAddress( UInt16 nHub, UInt16 nChain, UInt16 nSeat )
		{
			return (UInt16)(((nHub << 11) & 0xF800) |
							( (nChain << 6) & 0x7C0 ) |
							( nSeat & 0x3F ));
		}

		/// <summary>
		/// The setters store any value; only IsAddressValid checks the ranges.
		/// </summary>
		public UInt16 Hub
		{
			get
			{
				return m_nHub;
			}
			set
			{
				m_nHub = value;
			}
		}

		public UInt16 Chain
		{
			get
			{
				return m_nChain;
			}
			set
			{
				m_nChain = value;
			}
		}

		public UInt16 Seat
		{
			get
			{
				return m_nSeat;
			}
			set
			{
				m_nSeat = value;
			}
		}

		public SeatNumber()
		{
			m_nHub = 0;
			m_nChain = 0;
			m_nSeat = 1;
		}

		public SeatNumber( UInt16 nHub, UInt16 nChain, UInt16 nSeat )
		{
			m_nHub		= nHub;
			m_nChain	= nChain;
			m_nSeat		= nSeat;
		}

		public SeatNumber( UInt16 nSeatAddress )
		{
			SetSeatAddress( nSeatAddress );
		}

		public SeatNumber( SeatNumber oSeatNumber )
		{
			m_nHub			= oSeatNumber.m_nHub;
			m_nChain		= oSeatNumber.m_nChain;
			m_nSeat			= oSeatNumber.m_nSeat;
		}

		public void ResetHub()
		{
			m_nHub = MIN_HUB_NUMBER;
		}

		public Boolean IncrementHub()
		{
			return ( ChangeValue( ref m_nHub, true, MAX_HUB_NUMBER ) );
		}

		public Boolean DecrementHub()
		{
			return ( ChangeValue( ref m_nHub, false, MIN_HUB_NUMBER ) );
		}

		public void ResetChain()
		{
			m_nChain = MIN_CHAIN_NUMBER;
		}

		public Boolean IncrementChain()
		{
			return ( ChangeValue( ref m_nChain, true, MAX_CHAIN_NUMBER ) );
		}

		public Boolean DecrementChain()
		{
			return ( ChangeValue( ref m_nChain, false, MIN_CHAIN_NUMBER ) );
		}

		public void ResetSeat()
		{
			m_nSeat = MIN_SEAT_NUMBER;
		}

		public Boolean IncrementSeat()
		{
			return ( ChangeValue( ref m_nSeat, true, MAX_SEAT_NUMBER ) );
		}

		public Boolean DecrementSeat()
		{
			return ( ChangeValue( ref m_nSeat, false, MIN_SEAT_NUMBER ) );
		}

		public UInt16 GetSeatAddress()
		{
			// Same packing as GenerateAddress. A field larger than its mask loses its high bits:
			// hub 32 shifted left by 11 is 0x10000, which the mask clears to 0.
			return (UInt16)( GetHubChainAddress() | (m_nSeat & 0x3F) );
		}

		public void SetSeatAddress( UInt16 nSeatNumber )
		{
			// Inverse of the packing: 0x0883 yields hub 1, chain 2, seat 3. The 5-bit chain field
			// can come back as 16 to 31, and the seat as 0 or 63, which IsAddressValid rejects.
			m_nHub = (UInt16)( (nSeatNumber & 0xF800) >> 11 );
			m_nChain = (UInt16)( (nSeatNumber & 0x7C0) >> 6 );
			m_nSeat = (UInt16)( nSeatNumber & 0x3F );
		}

		public UInt16 GetHubChainAddress()
		{
			return ( (UInt16)( ((m_nHub << 11) & 0xF800) |
								(( m_nChain << 6) & 0x7C0) ) );
		}

		/// <summary>
		/// Seats 0 and 63 fit the 6-bit field yet fail here, as do chains above 15.
		/// </summary>
		public Boolean IsAddressValid()
		{
			return ( IsInRange( m_nHub, MIN_HUB_NUMBER, MAX_HUB_NUMBER ) &&
				 IsInRange( m_nChain, MIN_CHAIN_NUMBER, MAX_CHAIN_NUMBER ) &&
				 IsInRange( m_nSeat, MIN_SEAT_NUMBER, MAX_SEAT_NUMBER ) );
		}

		public override string ToString()
		{
			return ( string.Format( "{0}.{1}.{2}", m_nHub, m_nChain, m_nSeat ) );
		}

		/// <summary>
		/// Returns false and leaves the value alone when it already equals the limit, so
		/// IncrementSeat stops at 62 and DecrementHub stops at 0 without wrapping.
		/// </summary>
		private static Boolean ChangeValue( ref UInt16 nMemberValue, Boolean bIncrement, UInt16 nLimitValue )
		{
			if( nMemberValue == nLimitValue )
			{
				/* Passed in limit value reached */
				return ( false );
			}

			if( bIncrement )
			{
				nMemberValue++;
			}
			else
			{
				nMemberValue--;
			}

			return ( true );
		}

		private static Boolean IsInRange( UInt16 nValue, UInt16 nMinValue, UInt16 nMaxValue )
		{
			return ( nValue >= nMinValue && nValue <= nMaxValue );
		}
	}

	/// <summary>
	/// Thrown by SendCommand when a command that expects a reply gets none from WaitForResponse.
	/// </summary>
	public class NoResponseException : Exception
	{
		public NoResponseException()
			: base()
		{
		}

		public NoResponseException( string sMessage )
			: base( sMessage )
		{
		}

		public NoResponseException( System.Runtime.Serialization.SerializationInfo oInfo,
									System.Runtime.Serialization.StreamingContext oContext )
			: base( oInfo, oContext )
		{
		}

		public NoResponseException( string sMessage, Exception innerException )
			: base( sMessage, innerException )
		{
		}
	}

	/// <summary>
	/// Per-command transaction: SendCommand gets send approval, sends, optionally waits for the
	/// reply, and disposes the transaction through using on every exit path.
	/// </summary>
	abstract class SendTxn : IDisposable
	{
		public abstract void Dispose();

		internal abstract bool AcquireSendOk();

		internal abstract Response WaitForResponse();
	}

	public abstract class Response
	{
		private DateTime m_oTimeReceived;
		/// <summary>
		/// Set by SendCommand after the reply arrives; a reply passed to the unexpected-response
		/// event has it null.
		/// </summary>
		private Command m_oAssociatedCommand;

		public DateTime TimeReceived
		{
			get
			{
				return ( m_oTimeReceived );
			}
		}

		public Command AssociatedCommand
		{
			get
			{
				return ( m_oAssociatedCommand );
			}
		}

		internal void SetTimeReceived()
		{
			m_oTimeReceived = DateTime.Now;
		}

		internal void SetAssociatedCommand( Command oCommand )
		{
			m_oAssociatedCommand = oCommand;
		}
	}

	public abstract class CommandHandler
	{
		internal abstract bool IsCompatible( Command oCommand );

		internal abstract SendTxn AcquireSendTxn( Command oCommand );

		/// <summary>
		/// Called on the receive path with a reply that this protocol's ResponseHandler parsed.
		/// </summary>
		internal abstract void OnMessageReceived( Response oResponse );

		public delegate void FUnexpectedResponse( Response oResponse );
		public abstract void SetUnexpectedResponseEvent( FUnexpectedResponse fUnexpectedResponseEvent );
	}

	/// <summary>
	/// Pairs the command side and reply side of one protocol. Subclasses fill the two protected
	/// fields; RegisterProtocol reads CommandHandler at once, so it must be set before
	/// registration.
	/// </summary>
	public abstract class ProtocolInfo
	{
		protected CommandHandler m_oCommandHandler;
		protected ResponseHandler m_oResponseHandler;

		internal CommandHandler CommandHandler
		{
			get
			{
				return ( m_oCommandHandler );
			}
		}

		internal ResponseHandler ResponseHandler
		{
			get
			{
				return ( m_oResponseHandler );
			}
		}
	}

	public abstract class ResponseHandler
	{
		/// <summary>
		/// Returns null when the bytes are not this protocol's reply, which lets the receive path
		/// try the next registered protocol.
		/// </summary>
		internal abstract Response FromBytes( byte[] ayMsg );
	}

}
