/*
 * Runs a TCP client to a local monitoring service that exchanges XML messages, each ending with a
 * carriage return and line feed. Requests are built as single-element XML strings, and SendPacket
 * adds the terminator and writes them only while connected. Incoming bytes arrive in
 * OnReceiveData, which splits them on the terminator and keeps any incomplete tail in
 * m_aReceivedData between calls. Each complete frame goes to ProcessDataReceived, which parses it
 * and sends it to the notification or reply callback by its root element. Connection failures and
 * remote disconnects both end in the one failure callback, and the port comes from the service's
 * configuration file, with a default as fallback.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Versioning;
using System.Text;
using System.Xml;

//////////////////////////////////////////////////////////////////
// Client TCP for MonitorService
//////////////////////////////////////////////////////////////////
namespace telneno.SystemConfigApp
{
    [SupportedOSPlatform("windows")]
    /// <summary>
    /// MonitorServiceClient
    /// </summary>
    public class MonitorServiceClient : SocketTcpClient
    {
        //////////////////////////////////////////////////////////////////
        // Internals
        //////////////////////////////////////////////////////////////////

        private readonly FDataReceived m_fOnNotificationReception;

        /// <summary>
        /// The callbacks may be null; every call site checks before invoking.
        /// </summary>
        private readonly FDataReceived m_fOnReplyReception;

        private readonly FConnectionFailure m_fOnConnectionFailure;

        private const int DEFAULT_BUFFER_SIZE = 32768;

        private const string IP_ADDRESS = "127.0.0.1"; // localhost

        private const string SERVICE_NAME = "TelnenoMotionPlayerMonitor";

        private const int DEFAULT_PORT = 40001;

        private const string CONFIG_FILE = "MonitorService.exe.config";

        /// <summary>
        /// XPath to the appSettings entry whose key is Port; its value attribute holds the port
        /// number.
        /// </summary>
        private const string CONFIG_NODE = @"configuration/appSettings/add[@key='Port']";

        private const string CONFIG_VALUE_ATTRIBUTE = "value";

        /// <summary>
        /// Holds the partial frame carried between receive calls. It is null when nothing is
        /// pending and otherwise never empty, so reading its last byte is valid.
        /// </summary>
        private byte[]? m_aReceivedData;

        
        //////////////////////////////////////////////////////////////////
        // API
        //////////////////////////////////////////////////////////////////
        /// <summary>
        /// Construction of a Monitor Service client
        /// </summary>
        /// <param name="fOnNotificationReception">Callback for broadcast notifications</param>
        /// <param name="fOnReplyReception">Callback for internal commands response</param>
        /// <param name="fOnConnectionFailure">Callback for unexpected connection lost notifications</param>
        public MonitorServiceClient(FDataReceived fOnNotificationReception,
                                    FDataReceived fOnReplyReception,
                                    FConnectionFailure fOnConnectionFailure) : base(DEFAULT_BUFFER_SIZE)
        {
            m_fOnNotificationReception = fOnNotificationReception;
            m_fOnReplyReception = fOnReplyReception;
            m_fOnConnectionFailure = fOnConnectionFailure;

            DisconnectOnEmptyReception = true;
        }

        /// <summary>
        /// Connect the socket to the Monitor Service
        /// </summary>
        public void Connect()
        {
            // The port is looked up again on every Connect, so a changed configuration file takes
            // effect at the next connection.
            Connect(IPAddress.Parse(IP_ADDRESS), GetMonitorServicePort());
        }

        /// <summary>
        /// Request all available information on the current device
        /// </summary>
        /// <returns>True if the command was successfully written to the monitor service</returns>
        public bool SendGetProgrammingInfoRequest()
        {
            byte[] aFrame = Encoding.ASCII.GetBytes("<Request Cmd=\"GetProgrammingInfo\" />");
            // SendPacket returns 0 when not connected, so this gives false without touching the
            // socket.
            return (SendPacket(aFrame, aFrame.Length) > 0);
        }

        /// <summary>
        /// Request the description of an attached device
        /// </summary>
        /// <param name="sCommUnit">Communication device identifier</param>
        /// <returns>True if the command was successfully written to the monitor service</returns>
        public bool SendGetLayoutRequest(string sCommUnit)
        {
            // The identifier is inserted as the CommUnitId attribute value as given.
            byte[] aFrame = Encoding.ASCII.GetBytes(string.Format("<Request Cmd=\"GetLayout\" CommUnitId=\"{0}\" />", sCommUnit));
            return (SendPacket(aFrame, aFrame.Length) > 0);
        }

        /// <summary>
        /// Request the list of attached motion platforms
        /// </summary>
        /// <param name="sCommUnit">Communication device identifier</param>
        /// <returns>True if the command was successfully written to the monitor service</returns>
        public bool SendEnumerateRequest(string sCommUnit)
        {
            byte[] aFrame = Encoding.ASCII.GetBytes(string.Format("<Request Cmd=\"Enumerate\" CommUnitId=\"{0}\" />", sCommUnit));
            return (SendPacket(aFrame, aFrame.Length) > 0);
        }

        //////////////////////////////////////////////////////////////////
        // Internals
        //////////////////////////////////////////////////////////////////

        private int SendPacket(byte[] aSource, int nSize)
        {
            // Bloc da transferer: taille requete + terminateur
            int nBloc = nSize + 2;
            // Example: a 36-byte request becomes a 38-byte block, with bytes 36 and 37 holding the
            // terminator.
            byte[] aRequest = new byte[nBloc];

            // Copier la requete a transferer
            Buffer.BlockCopy(aSource, 0, aRequest, 0, nSize);

            // Ecrire les caracteres de fin de Frame
            aRequest[nBloc - 2] = 13;
            // Carriage return (13) then line feed (10) mark the end of every frame; OnReceiveData
            // splits on the same pair.
            aRequest[nBloc - 1] = 10;

            // Envoi vers le device
            int nSent = 0;
            if (Connected)
            {
                // The count from the base Send is returned to the caller.
                nSent = Send(aRequest, 0, nBloc);
            }
            return nSent;
        }

        /// <summary>
        /// Scans the chunk once, byte by byte. nCumulIndex marks where the current unfinished frame
        /// starts in this chunk, and every CR LF completes a frame made of the pending bytes plus
        /// this chunk's slice up to the LF. Whatever follows the last terminator is saved for the
        /// next call.
        /// </summary>
        protected override void OnReceiveData(byte[] aRecvData, int nRecvSize)
        {
            // Routing des messages ASCII en une seule passe
            int nCumulIndex = 0;
            int nIndex = 0;

            try
            {
                // If the previous chunk ended with CR, an LF at index 0 of this chunk still
                // completes that frame.
                bool bPossibleEndFound = (m_aReceivedData != null ? m_aReceivedData[m_aReceivedData.Length - 1] == 13 : false);
                while (nIndex < nRecvSize)
                {
                    // Hunt End of frame
                    if (aRecvData[nIndex] == 13)
                    {
                        // A CR only arms the check; the frame ends at the following LF.
                        bPossibleEndFound = true;
                    }
                    else if ((bPossibleEndFound) && (aRecvData[nIndex] == 10))
                    {
                        // Tache a faire avec le message complet
                        if (m_aReceivedData == null)
                        {
                            // Cas ou le message complet est contenu dans un seul paquet TCP
                            int nWholeFrameSize = nIndex - nCumulIndex + 1;
                            // Example: the chunk "AB\r\n" with nCumulIndex 0 and the LF at index 3
                            // gives a 4-byte frame, terminator included.
                            m_aReceivedData = new byte[nWholeFrameSize];
                            Buffer.BlockCopy(aRecvData, nCumulIndex, m_aReceivedData, 0, nWholeFrameSize);
                        }
                        else
                        {
                            // Cas ou le message complet a ete recu en plusieurs paquets TCP
                            int nWholeFrameSize = m_aReceivedData.Length + nIndex - nCumulIndex + 1;
                            // Example: pending "AB\r" (3 bytes) and a chunk starting with "\n"
                            // give 3+0-0+1=4 bytes.
                            byte[] aWholeFrame = new byte[nWholeFrameSize];
                            Buffer.BlockCopy(m_aReceivedData, 0, aWholeFrame, 0, m_aReceivedData.Length);
                            Buffer.BlockCopy(aRecvData, nCumulIndex, aWholeFrame, m_aReceivedData.Length, nIndex - nCumulIndex + 1);

                            // Trim memory for reception cumul. Keep this one as the last memory of packet (Back to if we supose next one is also fragmented, keep memory space & repart of adding 2 arrays)
                            m_aReceivedData = new byte[aWholeFrame.Length];
                            Buffer.BlockCopy(aWholeFrame, 0, m_aReceivedData, 0, aWholeFrame.Length);
                        }

                        // Pass message to higher layer
                        ProcessDataReceived(m_aReceivedData);

                        // Clear reception buffer
                        m_aReceivedData = null;

                        // Look for new frame header
                        bPossibleEndFound = false;
                        // The next frame starts right after the LF.
                        nCumulIndex = nIndex + 1;
                    }
                    else
                    {
                        // No valid terminator found, keep looking
                        bPossibleEndFound = false;
                    }
                    nIndex++;
                }

                // Cumul dans le buffer de reception des donnees ne rentrant pas dans un datagramme complet
                if (nCumulIndex < nIndex)
                {
                    // Saves the unterminated tail, appending it to any earlier pending bytes, so
                    // frames split over several chunks join up.
                    if (m_aReceivedData == null)
                    {
                        m_aReceivedData = new byte[nIndex - nCumulIndex];
                        Buffer.BlockCopy(aRecvData, nCumulIndex, m_aReceivedData, 0, nIndex - nCumulIndex);
                    }
                    else
                    {
                        byte[] aPreviousData = new byte[m_aReceivedData.Length + nIndex - nCumulIndex];
                        Buffer.BlockCopy(m_aReceivedData, 0, aPreviousData, 0, m_aReceivedData.Length);
                        Buffer.BlockCopy(aRecvData, nCumulIndex, aPreviousData, m_aReceivedData.Length, nIndex - nCumulIndex);

                        // Cut mem form buffer, keep only the last packet
                        m_aReceivedData = new byte[aPreviousData.Length];
                        Buffer.BlockCopy(aPreviousData, 0, m_aReceivedData, 0, aPreviousData.Length);
                    }
                }
            }
            catch (Exception)
            {
                // Next try will work!?
                m_aReceivedData = null;
            }
        }

        protected override void OnConnectionFailure(SocketError oError, string sError)
        {
            // Disconnect runs before the callback, so the handler sees the client already
            // disconnected.
            if (Connected)
            {
                Disconnect();
            }

            if (m_fOnConnectionFailure != null)
            {
                m_fOnConnectionFailure();
            }
        }

        protected override void OnRemoteDisconnection()
        {
            // A remote close reaches the same failure callback as a socket error.
            if (m_fOnConnectionFailure != null)
            {
                m_fOnConnectionFailure();
            }
        }

        private static int GetMonitorServicePort()
        {
            // The default 40001 stays when the service path is empty, the file is missing, the
            // node or value attribute is absent, or the value is not an integer.
            int nPort = DEFAULT_PORT;
            string sPath = WindowsService.GetServicePath(SERVICE_NAME, true);

            if (!string.IsNullOrEmpty(sPath))
            {
                sPath = Path.Combine(sPath, CONFIG_FILE);
                if (File.Exists(sPath))
                {
                    XmlDocument oDocument = new XmlDocument();
                    oDocument.Load(sPath);

                    XmlNode? oNode = oDocument.SelectSingleNode(CONFIG_NODE);
                    if ((oNode != null) && (oNode.Attributes != null))
                    {
                        XmlAttribute? oAttrib = oNode.Attributes[CONFIG_VALUE_ATTRIBUTE];
                        if (oAttrib != null)
                        {
                            if (int.TryParse(oAttrib.Value, out int nConfigPort))
                            {
                                nPort = nConfigPort;
                            }
                        }
                    }
                }
            }

            return nPort;
        }

        /// <summary>
        /// Returns false when the root is neither Notification nor Reply or parsing throws, and
        /// true otherwise, even when the matching callback is null.
        /// </summary>
        private bool ProcessDataReceived(byte[] aReceivedData)
        {
            try
            {   // Payload analysis
                XmlDocument oMessage = new XmlDocument();
                // In .NET 5, Encoding.Default is UTF-8, so frames sent as ASCII decode unchanged.
                oMessage.LoadXml(Encoding.Default.GetString(aReceivedData));
                XmlElement? oRootElement = oMessage.DocumentElement;

                // A document with no root element compares unequal to both names and returns
                // false.
                if ((oRootElement?.Name) == "Notification")
                {
                    if (m_fOnNotificationReception != null)
                    {
                        m_fOnNotificationReception(oMessage);
                    }
                }
                else if ((oRootElement?.Name) == "Reply")
                {
                    if (m_fOnReplyReception != null)
                    {
                        m_fOnReplyReception(oMessage);
                    }
                }
                else
                {
                    return false;
                }

                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }


        
        /// <summary>
        /// Defines a callback for unexpected connection with the Monitor Service failures
        /// </summary>
        public delegate void FConnectionFailure();
        /// <summary>
        /// Defines a callback for incoming commands notifications and replies from the Monitor Service 
        /// </summary>
        /// <param name="oMessage">Parsed XML message</param>
        public delegate void FDataReceived(XmlDocument oMessage);
    }
}
