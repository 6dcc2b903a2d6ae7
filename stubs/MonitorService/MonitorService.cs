/*
 * Stand-in for the TELNENO monitor service TelnenoMotionPlayerMonitor, which watches the motion
 * hardware: a device server that can't be had here. It listens on 127.0.0.1 at the Port of its
 * MonitorService.exe.config (else 40001) for XML requests framed by CR LF:
 *  - <Request Cmd="GetProgrammingInfo" /> is answered with <Reply Cmd="GetProgrammingInfo">
 *    holding the children of the units file's root element;
 *  - <Request Cmd="Enumerate" CommUnitId="X" /> is answered with the notification
 *    <Notification Cmd="CmdCompleted" Request="Enumerate"/>.
 * On UDP 61500 it answers "UDP-GET PROGRESS INFO KCH<hub>" with "KCH<hub>:<progress>" sent to
 * port 61400; the progress of a hub goes up by 25 at each request, up to 100.
 * Usage: mono MonitorService.exe [units file, default Units.xml beside the executable]
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace telneno.Stubs
{
    public class MonitorService
    {
        private const int DEFAULT_PORT = 40001;
        private const int PROGRESS_REQUEST_PORT = 61500;
        private const int PROGRESS_REPLY_PORT = 61400;
        private const int PROGRESS_STEP = 25;
        private const string PROGRESS_REQUEST = "UDP-GET PROGRESS INFO ";

        private readonly string m_sUnitsFile;
        private readonly TcpListener m_oListener;
        private readonly UdpClient m_oProgressClient;
        private readonly Dictionary<string, int> m_cProgress = new Dictionary<string, int>();
        private readonly List<TcpClient> m_cClients = new List<TcpClient>();

        public MonitorService(string sUnitsFile, int nPort)
        {
            m_sUnitsFile = sUnitsFile;
            m_oListener = new TcpListener(IPAddress.Loopback, nPort);
            m_oListener.Start();
            m_oProgressClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, PROGRESS_REQUEST_PORT));
            new Thread(AcceptClients) { IsBackground = true }.Start();
            new Thread(AnswerProgress) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            m_oListener.Stop();
            m_oProgressClient.Close();
            lock (m_cClients)
            {
                m_cClients.ForEach(oClient => oClient.Close());
            }
        }

        public static void Main(string[] aArgs)
        {
            string sUnitsFile = aArgs.Length > 0 ? aArgs[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Units.xml");
            int nPort;
            if (!int.TryParse(ConfigurationManager.AppSettings["Port"], out nPort))
            {
                nPort = DEFAULT_PORT;
            }
            new MonitorService(sUnitsFile, nPort);
            Console.WriteLine("Monitor stand-in on 127.0.0.1:{0}, units from {1}", nPort, sUnitsFile);
            Thread.Sleep(Timeout.Infinite);
        }

        private void AcceptClients()
        {
            try
            {
                while (true)
                {
                    TcpClient oClient = m_oListener.AcceptTcpClient();
                    lock (m_cClients)
                    {
                        m_cClients.Add(oClient);
                    }
                    new Thread(() => Serve(oClient)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // stopped
            }
        }

        private void Serve(TcpClient oClient)
        {
            using (oClient)
            using (NetworkStream oStream = oClient.GetStream())
            using (StreamReader oReader = new StreamReader(oStream, Encoding.ASCII))
            {
                try
                {
                    string sFrame;
                    // ReadLine splits on the CR LF that ends each frame
                    while ((sFrame = oReader.ReadLine()) != null)
                    {
                        string sAnswer = Answer(sFrame);
                        if (sAnswer != null)
                        {
                            byte[] aAnswer = Encoding.ASCII.GetBytes(sAnswer + "\r\n");
                            oStream.Write(aAnswer, 0, aAnswer.Length);
                        }
                    }
                }
                catch (Exception oException)
                {
                    Console.WriteLine("Client dropped: {0}", oException.Message);
                }
            }
        }

        private string Answer(string sFrame)
        {
            if (string.IsNullOrWhiteSpace(sFrame))
            {
                return null;
            }
            XmlDocument oRequest = new XmlDocument();
            oRequest.LoadXml(sFrame);
            switch (oRequest.DocumentElement.GetAttribute("Cmd"))
            {
                case "GetProgrammingInfo":
                    XmlDocument oUnits = new XmlDocument();
                    oUnits.Load(m_sUnitsFile);
                    return string.Format("<Reply Cmd=\"GetProgrammingInfo\">{0}</Reply>", oUnits.DocumentElement.InnerXml.Replace("\r", "").Replace("\n", ""));
                case "Enumerate":
                    return "<Notification Cmd=\"CmdCompleted\" Request=\"Enumerate\"/>";
            }
            return null;
        }

        private void AnswerProgress()
        {
            try
            {
                while (true)
                {
                    IPEndPoint oSender = new IPEndPoint(IPAddress.Any, 0);
                    string sRequest = Encoding.UTF8.GetString(m_oProgressClient.Receive(ref oSender));
                    if (sRequest.StartsWith(PROGRESS_REQUEST))
                    {
                        string sHub = sRequest.Substring(PROGRESS_REQUEST.Length);
                        int nProgress;
                        m_cProgress.TryGetValue(sHub, out nProgress);
                        m_cProgress[sHub] = nProgress = Math.Min(100, nProgress + PROGRESS_STEP);
                        byte[] aReply = Encoding.UTF8.GetBytes(string.Format("{0}:{1}", sHub, nProgress));
                        m_oProgressClient.Send(aReply, aReply.Length, new IPEndPoint(oSender.Address, PROGRESS_REPLY_PORT));
                    }
                }
            }
            catch (Exception)
            {
                // stopped
            }
        }
    }
}
