/*
 * Parses one transport payload into a KcResponse: a '#' marker, big-endian seat and command words,
 * the payload, then a big-endian 16-bit checksum. A message under 7 bytes, without the marker, or
 * with a bad sum yields null.
 */
using System;
using System.IO;
using System.Net;

namespace telneno.KineChain
{
	class KcResponseHandler : ResponseHandler
	{
		internal override Response FromBytes( byte[] ayMsg )
		{
			if( ayMsg.Length < 7 )
			{
				return ( null );
			}

			BinaryReader oReader = new BinaryReader( new MemoryStream( ayMsg ) );

			if( oReader.ReadChar() != '#' )
			{
				return ( null );
			}

			UInt16 nSeat = (UInt16)IPAddress.NetworkToHostOrder( oReader.ReadInt16() );
			EChainCommand eChainCommand = (EChainCommand)(UInt16)IPAddress.NetworkToHostOrder(oReader.ReadInt16());

            byte[] aData = oReader.ReadBytes(ayMsg.Length - 7);

			UInt16 nChecksum = (UInt16)IPAddress.NetworkToHostOrder(oReader.ReadInt16());
			// Subtracting every byte except the checksum leaves zero only when the checksum equals
			// their sum modulo 65536.
			for( int nByteIndex = 0; nByteIndex < ayMsg.Length - 2; nByteIndex++ )
			{
				nChecksum = (UInt16)( nChecksum - ayMsg[nByteIndex] );
			}

			if( nChecksum != 0 )
			{
				return ( null );
			}

			return ( new KcResponse( nSeat, eChainCommand, aData ) );
		}
	}
}
