/*
 * Runs Python's http.server as a child process that serves a new temporary folder on a free
 * loopback port, and collects the paths it was asked for. The paths come from the server's access
 * log, which it writes to standard error. The constructor picks the folder and port, starts the
 * process, subscribes to its error stream, and then polls until a TCP connect succeeds. Requests
 * gives a snapshot of the paths seen so far, and Dispose kills the process and waits for it to
 * exit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace telneno.Tests
{
    /// <summary>
    /// The update server stand-in of the README: Python's http.server serving a folder on 127.0.0.1, with the paths it
    /// was asked for.
    /// </summary>
    internal sealed class FeedServer : IDisposable
    {
        private readonly Process m_oServer;
        private readonly List<string> m_cRequests = new List<string>();

        /// <summary>
        /// A GUID-named folder under the temp path, so each instance serves its own files. It is
        /// public so tests can drop files into it before requesting them.
        /// </summary>
        public readonly string m_sFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        public readonly int m_nPort = GetFreePort();

        public FeedServer()
        {
            Directory.CreateDirectory(m_sFolder);
            // RedirectStandardError needs UseShellExecute false, and the process's standard error
            // is where the request log lines are read.
            m_oServer = Process.Start(new ProcessStartInfo("python3", string.Format("-m http.server {0} --bind 127.0.0.1 --directory \"{1}\"", m_nPort, m_sFolder)) { UseShellExecute = false, RedirectStandardError = true });
            m_oServer.ErrorDataReceived += (oSender, oArgs) =>
            {
                // log lines read: 127.0.0.1 - - [date] "GET /path HTTP/1.1" 200 -
                string[] aParts = (oArgs.Data ?? "").Split('"');
                if (aParts.Length > 1)
                {
                    // The handler runs on a thread other than the test's, which reads the list
                    // through Requests, so both sides lock it.
                    lock (m_cRequests) { m_cRequests.Add(aParts[1].Split(' ')[1]); }
                }
            };
            // Starts the asynchronous reads that raise ErrorDataReceived, after the handler is
            // attached.
            m_oServer.BeginErrorReadLine();
            // Waits at most 100 tries of 100 ms, about ten seconds, for the server to accept
            // connections. If it never does, the constructor still returns without an error.
            for (int nTry = 0; nTry < 100 && !IsListening(); nTry++)
            {
                Thread.Sleep(100);
            }
        }

        public string Url(string sPath)
        {
            return string.Format("http://127.0.0.1:{0}/{1}", m_nPort, sPath);
        }

        public List<string> Requests
        {
            // The 200 ms pause gives the log lines of just-finished requests time to reach the
            // handler. A copy is returned so callers can enumerate it without holding the lock.
            get { Thread.Sleep(200); lock (m_cRequests) { return new List<string>(m_cRequests); } }
        }

        private bool IsListening()
        {
            try
            {
                using (TcpClient oClient = new TcpClient())
                {
                    // A successful connect means the server is listening, and the client is closed
                    // at once. Only a SocketException counts as not ready; other exceptions
                    // propagate.
                    oClient.Connect(IPAddress.Loopback, m_nPort);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose a free port, and the listener is stopped so the
        /// caller can bind that port itself.
        /// </summary>
        internal static int GetFreePort()
        {
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            int nPort = ((IPEndPoint)oListener.LocalEndpoint).Port;
            oListener.Stop();
            return nPort;
        }

        public void Dispose()
        {
            // WaitForExit after Kill makes sure the process is gone before Dispose returns.
            m_oServer.Kill();
            m_oServer.WaitForExit();
        }
    }
}
