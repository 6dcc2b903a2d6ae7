/*
 * Posts a SOAP 1.2 request to a URL over HTTP. It returns the response body, HTML-decoded and
 * reduced to the inner XML of the first element four levels deep when it parses as XML.
 */
using System;
using System.Text;
using System.Net;
using System.Xml;
using System.IO;

namespace telneno
{
    public class Soap
    {
        public static string SendRequest(string sUrl, string sSoapRequest)
        {
            string sResult;

            // Envoyer le Request
            HttpWebRequest oHttpWebRequest = WebRequest.Create(sUrl) as HttpWebRequest;
            oHttpWebRequest.ContentType = @"application/soap+xml";
            oHttpWebRequest.Method = "POST";
            // The body is written as UTF-8 before GetResponse sends it. An HTTP error status makes
            // GetResponse throw WebException, which reaches the caller.
            using (StreamWriter oStreamWriter = new StreamWriter(oHttpWebRequest.GetRequestStream(), Encoding.UTF8))
            {
                oStreamWriter.Write(sSoapRequest);
                oStreamWriter.Close();
            }

            // Recevoir la réponse.
            using (HttpWebResponse oWebResponse = oHttpWebRequest.GetResponse() as HttpWebResponse)
            {
                using (StreamReader oStreamReader = new StreamReader(oWebResponse.GetResponseStream(), Encoding.UTF8))
                {
                    sResult = oStreamReader.ReadToEnd();
                    oStreamReader.Close();
                }
                oWebResponse.Close();
            }

            // Decoder les HTML.
            sResult = WebUtility.HtmlDecode(sResult);

            // Voici un exemple de ce que l'on peu avoir. (les guillements sont codés &quot;)
            // <?xml version="1.0"?> <soapenv:Envelope xmlns:soapenv="http://www.w3.org/2003/05/soap-envelope"><soapenv:Body><getServerInfoResponse soapenv:encodingStyle="http://www.w3.org/2003/05/soap-encoding"><result xsi:type="S-ENC:Struct"><batteryCharging xsi:type="xsd:string">false</batteryCharging><batteryLevel xsi:type="xsd:string">0.11643236</batteryLevel><connected xsi:type="xsd:string">true</connected><repeaterKeypadHidden xsi:type="xsd:string">Android version does not yet support keypad visibility setting.</repeaterKeypadHidden><roomNumber xsi:type="xsd:string">2</roomNumber><sharingContent xsi:type="xsd:string">false</sharingContent><statusId xsi:type="xsd:string">OK</statusId><sipRegistrationState xsi:type="xsd:string">Unregistered</sipRegistrationState><volume xsi:type="xsd:string">0</volume></result></getServerInfoResponse></soapenv:Body></soapenv:Envelope>
            try
            {
                XmlDocument oXmldoc = new XmlDocument();
                oXmldoc.XmlResolver = null;
                // The XML declaration is removed as text before LoadXml. XmlResolver is null, so
                // no external resources are resolved.
                oXmldoc.LoadXml(sResult.Replace("<?xml version=\"1.0\"?>", ""));
                // Follows the first child element four times: Envelope, Body, the response
                // element, then its first child. With the sample above, this returns the inner XML
                // of result, that is its batteryCharging through volume elements.
                sResult = oXmldoc.SelectSingleNode("*").SelectSingleNode("*").SelectSingleNode("*").SelectSingleNode("*").InnerXml;
            }
            catch (Exception)
            {
            }
             
            // If parsing or navigation fails, for example when a missing level gives null, the
            // HTML-decoded text is returned unchanged.
            return sResult;
        }
    }
}
