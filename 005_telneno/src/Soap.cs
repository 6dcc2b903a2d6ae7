/*
 * Posts a SOAP request string to a URL as UTF-8 and returns the response text with HTML entities
 * decoded. When that text parses as XML, only the inner XML of the first element four levels below
 * the root is returned.
 */
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Text;
using System.Xml;

namespace telneno
{
  //----------------------------------------------------------------------
  // Soap Access Helper Class
  //----------------------------------------------------------------------
  public class Soap 
  {
    //--------------------------------------------------------------------
    public static string SendRequest( string sUrl, string sSoapRequest )
    {
      // initialize query
      HttpWebRequest oQuery = HttpWebRequest.Create( sUrl ) as HttpWebRequest;
      oQuery.ContentType = "application/soap+xml";
      oQuery.Method = "POST";

      // send request
      using( StreamWriter sw = new StreamWriter( oQuery.GetRequestStream(), System.Text.Encoding.UTF8 ) )
      {
        sw.Write( sSoapRequest );
        sw.Close();
      }

      // get response
      string sResponse;
      // GetResponse throws for HTTP error statuses, and that escapes this method, since only the
      // XML step is wrapped in the try.
      using( HttpWebResponse oResponse = oQuery.GetResponse() as HttpWebResponse )
      {
        using( StreamReader sr = new StreamReader( oResponse.GetResponseStream(), System.Text.Encoding.UTF8 ) )
        {
          sResponse = sr.ReadToEnd();
          sr.Close();
        }
        oResponse.Close();
      }

      // decode html entities
      sResponse = WebUtility.HtmlDecode( sResponse );

      // deserialize
      try 
      {
        // select 4th child path from root:
        XmlDocument oXmlDocument = new XmlDocument();
        // With no resolver, LoadXml does not fetch external DTDs or entities named in the
        // response.
        oXmlDocument.XmlResolver = null;
        oXmlDocument.LoadXml( sResponse.Replace( "<?xml version=\"1.0\"?>", "" ) );
        // Each SelectSingleNode("*") takes the first element child. A missing level throws and is
        // swallowed below.
        sResponse = oXmlDocument.SelectSingleNode( "*" ).SelectSingleNode( "*" ).SelectSingleNode( "*" ).SelectSingleNode( "*" ).InnerXml;
      } 
      catch( Exception ) 
      {        
      };

      // If parsing or the path fails, the decoded response text comes back unchanged.
      return sResponse;
    }
  }
}
