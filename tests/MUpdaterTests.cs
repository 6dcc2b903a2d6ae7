/*
 * Tests that the on-demand updater runs a download and setup only when the served feed lists a
 * version newer than the one it is given. The test compiles a small Setup.exe that writes a marker
 * file and zips it under the name that the feed's 1.3.0 enclosure points to. It then checks the
 * same feed three times through FeedServer, which records the request paths. The versions 1.3.0
 * and 1.4.0 only fetch the feed, while 1.2.9 also fetches the zip and runs the setup. A last
 * check, made after the server is disposed, must return without throwing.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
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
        /// <summary>
        /// The 1.3.0 enclosure's percent-encoded space matches the zip file "System
        /// Configurator.zip" that the test builds; old.zip is never written.
        /// </summary>
        private const string FEED = "<rss version=\"2.0\" xmlns:sparkle=\"http://www.andymatuschak.org/xml-namespaces/sparkle\"><channel>" +
            "<item><title>1.2.0</title><enclosure url=\"old.zip\" sparkle:version=\"1.2.0\" /></item>" +
            "<item><title>1.3.0</title><enclosure url=\"System%20Configurator.zip\" sparkle:version=\"1.3.0\" /></item>" +
            "</channel></rss>";

        [Fact]
        public void CheckForUpdatesQuietly_StartsTheSetupOfANewerVersionOnly()
        {
            // Declared outside the using block so that the last check can reuse the feed's URL
            // once the server has stopped.
            string sFeed;
            string sMarker;
            using (FeedServer oServer = new FeedServer())
            {
                sMarker = Path.Combine(oServer.m_sFolder, "setup-started");
                Directory.CreateDirectory(Path.Combine(oServer.m_sFolder, "zip"));
                // a setup that leaves a mark when it runs
                CompilerResults oResults = new CSharpCodeProvider().CompileAssemblyFromSource(
                    new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(oServer.m_sFolder, "zip", "Setup.exe") },
                    "class Setup { static void Main() { System.IO.File.WriteAllText(@\"" + sMarker + "\", \"\"); } }");
                // An empty error list means a missing marker later points at the updater and not
                // at the setup build.
                Assert.Empty(oResults.Errors);
                FileUtils.CompressFolder(Path.Combine(oServer.m_sFolder, "System Configurator.zip"), Path.Combine(oServer.m_sFolder, "zip"));
                File.WriteAllText(Path.Combine(oServer.m_sFolder, "feed.xml"), FEED);
                sFeed = oServer.Url("feed.xml");

                CreateUpdater(sFeed, "1.3.0").CheckForUpdatesQuietly();
                CreateUpdater(sFeed, "1.4.0").CheckForUpdatesQuietly();
                // Neither 1.3.0 (equal) nor 1.4.0 (newer) is behind 1.3.0, so only two feed
                // requests are recorded.
                Assert.Equal(new[] { "/feed.xml", "/feed.xml" }, oServer.Requests);

                CreateUpdater(sFeed, "1.2.9").CheckForUpdatesQuietly();
                // Index 3 comes after the three feed requests at 0 to 2, one from each check.
                Assert.Equal("/System%20Configurator.zip", oServer.Requests[3]);
                // The setup runs as its own process, so the marker is polled for up to 100 × 100
                // ms, about 10 s.
                for (int nTry = 0; nTry < 100 && !File.Exists(sMarker); nTry++)
                {
                    Thread.Sleep(100);
                }
                Assert.True(File.Exists(sMarker));
            }

            // nothing listens there any more: nothing happens
            CreateUpdater(sFeed, "1.0.0").CheckForUpdatesQuietly();
        }

        private static OnDemandUpdater CreateUpdater(string sFeed, string sVersion)
        {
            // ZipRelativeSetupPath names Setup.exe at the zip's root, where CompressFolder puts
            // the compiled file.
            return new OnDemandUpdater(sFeed, sVersion, "Updater Test", false, new OnDemandUIFactory(null, "Updater Test"), new AlwaysOnUpdaterEnabler()) { ZipRelativeSetupPath = "Setup.exe" };
        }
    }
}
