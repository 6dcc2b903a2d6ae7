/*
 * Checks a release feed (an appcast: RSS items whose enclosure carries the release's version and
 * the URL of its zip) for a version newer than the installed one. When there is one, the zip is
 * downloaded into a temporary folder, extracted, and the file at ZipRelativeSetupPath inside it is
 * started.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;

namespace telneno.MUpdater.OnDemand
{
    public class OnDemandUpdater
    {
        private const string SPARKLE_NAMESPACE = "http://www.andymatuschak.org/xml-namespaces/sparkle";

        private readonly string m_sAppCast;
        private readonly Version m_oInstalledVersion;
        private readonly string m_sAppName;
        private readonly bool m_bForceUpdate;
        private readonly AlwaysOnUpdaterEnabler m_oEnabler;

        /// <summary>
        /// Path of the setup to start, relative to the root of the downloaded zip.
        /// </summary>
        public string ZipRelativeSetupPath { get; set; }

        /// <param name="sAppCast">URL of the release feed.</param>
        /// <param name="sVersion">Installed version, three parts.</param>
        /// <param name="bForceUpdate">Also installs the feed's version when it equals the installed one.</param>
        public OnDemandUpdater(string sAppCast, string sVersion, string sAppName, bool bForceUpdate, OnDemandUIFactory oUIFactory, AlwaysOnUpdaterEnabler oEnabler)
        {
            m_sAppCast = sAppCast;
            m_oInstalledVersion = new Version(sVersion);
            m_sAppName = sAppName;
            m_bForceUpdate = bForceUpdate;
            m_oEnabler = oEnabler;
        }

        /// <summary>
        /// Installs the feed's newest version when it is newer; shows nothing, and does nothing when there is nothing newer or
        /// the feed or the zip can't be had.
        /// </summary>
        public void CheckForUpdatesQuietly()
        {
            if (!m_oEnabler.IsEnabled)
            {
                return;
            }

            try
            {
                using (WebClient oClient = new WebClient())
                {
                    XmlDocument oFeed = new XmlDocument();
                    oFeed.LoadXml(oClient.DownloadString(m_sAppCast));
                    XmlNamespaceManager oNamespaces = new XmlNamespaceManager(oFeed.NameTable);
                    oNamespaces.AddNamespace("sparkle", SPARKLE_NAMESPACE);

                    XmlElement? oNewest = oFeed.SelectNodes("rss/channel/item/enclosure[@sparkle:version and @url]", oNamespaces)
                        .Cast<XmlElement>()
                        .OrderByDescending(oEnclosure => new Version(oEnclosure.GetAttribute("version", SPARKLE_NAMESPACE)))
                        .FirstOrDefault();
                    if (oNewest == null)
                    {
                        return;
                    }

                    Version oFeedVersion = new Version(oNewest.GetAttribute("version", SPARKLE_NAMESPACE));
                    if (oFeedVersion > m_oInstalledVersion || (m_bForceUpdate && oFeedVersion == m_oInstalledVersion))
                    {
                        string sFolder = Path.Combine(Path.GetTempPath(), string.Format("{0} {1}", m_sAppName, oFeedVersion));
                        FileUtils.SafeDeleteDirectory(sFolder);
                        using (Stream oZip = new MemoryStream(oClient.DownloadData(new Uri(new Uri(m_sAppCast), oNewest.GetAttribute("url")))))
                        {
                            FileUtils.Extract(sFolder, oZip);
                        }
                        MUtils.SafeStartProcess(Path.Combine(sFolder, ZipRelativeSetupPath));
                    }
                }
            }
            catch (Exception oException)
            {
                MError.Process(oException, "{0}: update check against {1} failed", m_sAppName, m_sAppCast);
            }
        }
    }
}
