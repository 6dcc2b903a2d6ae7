/*
 * Keeps a small key/value dictionary in the user data of the forms-authentication ticket,
 * serialized with DictSerialization and carried in the encrypted auth cookie. Writers read the
 * current cookie from the request, merge or replace the stored data, and add a freshly encrypted
 * cookie to the response. Get decrypts the request cookie and looks a key up.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.Security;
using System.Web;

namespace telneno {
	public static class FormsAuthenticationStorage {

		/// <summary>
		/// Keeps the current ticket's user name and merges with the stored data; without an auth
		/// cookie in the request it does nothing.
		/// </summary>
		public static void Add( Page oPage, Dictionary<string, object> oDataDict ) {
			var oAuthCookie = oPage.Request.Cookies.Get( FormsAuthentication.FormsCookieName );
			if ( oAuthCookie != null ) {
				var oTicketCookie = FormsAuthentication.Decrypt( oAuthCookie.Value );
				AddAndSwitchUser( oPage, oTicketCookie.Name, oDataDict, true );
			}
		}

		/// <summary>
		/// Issues a ticket for sUsername. With bKeepPreviousData, stored keys missing from
		/// oDataDict are copied into it, so new values win on duplicate keys and the caller's
		/// dictionary is changed. The ticket is version 2, not persistent, and expires after the
		/// configured forms timeout from now.
		/// </summary>
		public static void AddAndSwitchUser( Page oPage, string sUsername, Dictionary<string, object> oDataDict, bool bKeepPreviousData ) {
			var oAuthCookie = oPage.Request.Cookies.Get( FormsAuthentication.FormsCookieName );
			string sUserData = String.Empty;
			if ( oAuthCookie != null ) {
				var oTicketCookie = FormsAuthentication.Decrypt( oAuthCookie.Value );
				if ( bKeepPreviousData ) {
					Dictionary<string, object> oCurrentDataDict = GetCurrentData( oTicketCookie );
					if ( oCurrentDataDict != null ) {
						foreach ( var oCurrentPair in oCurrentDataDict ) {
							if ( !oDataDict.ContainsKey( oCurrentPair.Key ) ) {
								oDataDict[oCurrentPair.Key] = oCurrentPair.Value;
							}
						}
					}
				}
			}
			sUserData = DictSerialization.Serialize( oDataDict, false );
			const int nVersion = 2;
			FormsAuthenticationTicket oTicketToUse = new FormsAuthenticationTicket( nVersion, sUsername, DateTime.Now, DateTime.Now.Add( FormsAuthentication.Timeout ), false, sUserData );
			string sEncryptedTicket = FormsAuthentication.Encrypt( oTicketToUse );
			// the cookie as forms authentication configures it (path, domain, SSL), out of scripts' reach, with the new ticket
			HttpCookie oNewAuthCookie = FormsAuthentication.GetAuthCookie( sUsername, false );
			oNewAuthCookie.Value = sEncryptedTicket;
			oNewAuthCookie.HttpOnly = true;
			oPage.Response.Cookies.Add( oNewAuthCookie );
		}

		public static void Add( Page oPage, string sKey, object oValue ) {
			Dictionary<string, object> oDict = new Dictionary<string, object> { { sKey, oValue } };
			Add( oPage, oDict );
		}

		public static void AddAndSwitchUser( Page oPage, string sUsername, string sKey, object oValue, bool bKeepPreviousData ) {
			Dictionary<string, object> oDict = new Dictionary<string, object> { { sKey, oValue } };
			AddAndSwitchUser( oPage, sUsername, oDict, bKeepPreviousData );
		}

		/// <summary>
		/// Returns null when there is no cookie, no stored data, or no such key.
		/// </summary>
		public static object Get( Page oPage, string sKey ) {
			var oAuthCookie = oPage.Request.Cookies.Get( FormsAuthentication.FormsCookieName );
			if ( oAuthCookie != null ) {
				var oTicketCookie = FormsAuthentication.Decrypt( oAuthCookie.Value );
				var oCurrentDataDict =  GetCurrentData( oTicketCookie );
				object oRet;
				if ( oCurrentDataDict != null && oCurrentDataDict.TryGetValue( sKey, out oRet ) ) {
					return oRet;
				}
			}
			return null;
		}

		private static Dictionary<string, object> GetCurrentData( FormsAuthenticationTicket oTicketCookie ) {
			if ( !string.IsNullOrEmpty( oTicketCookie.UserData ) ) {
				return ( Dictionary<string, object> )DictSerialization.Deserialize( oTicketCookie.UserData, false );
			}
			return null;
		}

	}

}
