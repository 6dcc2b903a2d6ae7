using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.CSharp;
using telneno.MUpdater;
using telneno.MUpdater.OnDemand;
using Xunit;

namespace telneno.Tests
{
    /// <summary>
    /// Job A2's update check: an appcast and its zip served on loopback.
    /// </summary>
    public class MUpdaterTests
    {
        private const string FEED = "<rss version=\"2.0\" xmlns:sparkle=\"http://www.andymatuschak.org/xml-namespaces/sparkle\"><channel>" +
            "<item><title>1.2.0</title><enclosure url=\"old.zip\" sparkle:version=\"1.2.0\" /></item>" +
            "<item><title>1.3.0</title><enclosure url=\"System%20Configurator.zip\" sparkle:version=\"1.3.0\" /></item>" +
            "</channel></rss>";

        [Fact]
        public void CheckForUpdatesQuietly_StartsTheSetupOfANewerVersionOnly()
        {
            string sFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string sMarker = Path.Combine(sFolder, "setup-started");
            Directory.CreateDirectory(Path.Combine(sFolder, "zip"));
            // a setup that leaves a mark when it runs
            CompilerResults oResults = new CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(sFolder, "zip", "Setup.exe") },
                "class Setup { static void Main() { System.IO.File.WriteAllText(@\"" + sMarker + "\", \"\"); } }");
            Assert.Empty(oResults.Errors);
            string sZip = Path.Combine(sFolder, "update.zip");
            FileUtils.CompressFolder(sZip, Path.Combine(sFolder, "zip"));

            int nPort = GetFreePort();
            List<string> cRequests = new List<string>();
            using (HttpListener oListener = new HttpListener())
            {
                oListener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", nPort));
                oListener.Start();
                new Thread(() =>
                {
                    while (oListener.IsListening)
                    {
                        try
                        {
                            HttpListenerContext oContext = oListener.GetContext();
                            lock (cRequests) { cRequests.Add(oContext.Request.Url.AbsolutePath); }
                            byte[] aBody = oContext.Request.Url.AbsolutePath.EndsWith(".zip") ? File.ReadAllBytes(sZip) : Encoding.UTF8.GetBytes(FEED);
                            oContext.Response.OutputStream.Write(aBody, 0, aBody.Length);
                            oContext.Response.Close();
                        }
                        catch (Exception) { }
                    }
                }) { IsBackground = true }.Start();
                string sFeed = string.Format("http://127.0.0.1:{0}/feed.xml", nPort);

                CreateUpdater(sFeed, "1.3.0").CheckForUpdatesQuietly();
                CreateUpdater(sFeed, "1.4.0").CheckForUpdatesQuietly();
                Assert.Equal(new[] { "/feed.xml", "/feed.xml" }, cRequests);

                CreateUpdater(sFeed, "1.2.9").CheckForUpdatesQuietly();
                Assert.Equal("/System%20Configurator.zip", cRequests[3]);
                for (int nTry = 0; nTry < 100 && !File.Exists(sMarker); nTry++)
                {
                    Thread.Sleep(100);
                }
                Assert.True(File.Exists(sMarker));
            }

            // nothing listens there any more: nothing happens
            CreateUpdater(string.Format("http://127.0.0.1:{0}/feed.xml", nPort), "1.0.0").CheckForUpdatesQuietly();
        }

        private static OnDemandUpdater CreateUpdater(string sFeed, string sVersion)
        {
            return new OnDemandUpdater(sFeed, sVersion, "Updater Test", false, new OnDemandUIFactory(null, "Updater Test"), new AlwaysOnUpdaterEnabler()) { ZipRelativeSetupPath = "Setup.exe" };
        }

        internal static int GetFreePort()
        {
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            int nPort = ((IPEndPoint)oListener.LocalEndpoint).Port;
            oListener.Stop();
            return nPort;
        }
    }
}
