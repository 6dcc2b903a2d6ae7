/*
 * Sets up the shared on-demand updater base class for this application and offers one quiet update
 * check. The constructor passes the release feed (the given one, or the built-in default when
 * null) and the installed version trimmed to three parts. It also passes the display name, a UI
 * factory carrying the icon, and an AlwaysOnUpdaterEnabler. It then names Setup.exe as the file to
 * run from a downloaded zip.
 */
using System;
using System.Drawing;
using System.Runtime.Versioning;
using telneno.MUpdater;
using telneno.MUpdater.OnDemand;

namespace telneno.SystemConfigApp
{
    /// <summary>
    /// Updater specialization specific for the System Configurator.
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal class OnLoadUpdater : OnDemandUpdater
    {
        /// <summary>
        /// Creates an updater object for the System Configurator.
        /// </summary>
        /// <param name="oIcon">Application icon.</param>
        /// <param name="sAppCast">Software release repository URL.</param>
        public OnLoadUpdater(Icon? oIcon, string? sAppCast) : base(sAppCast ?? UpdaterConstants.APPCAST_URL,
                                                                   ExtractVersion(UpdaterConstants.g_oVersion),
                                                                   "System Configurator",
                                                                   false,
                                                                   new OnDemandUIFactory(oIcon, UpdaterConstants.UI_APP_NAME),
                                                                   new AlwaysOnUpdaterEnabler())
        {
            ZipRelativeSetupPath = UpdaterConstants.ZIP_RELATIVE_SETUP_PATH; // Pull setup.exe from ZIP
        }

        /// <summary>
        /// Executes an application update check and downloads a new version if available.
        /// </summary>
        public void CheckForUpdate()
        {
            // Hands the check to the base class's CheckForUpdatesQuietly.
            CheckForUpdatesQuietly();
        }

        /// <summary>
        /// Extract the 3-digit version number from the Version for MUpdater.
        /// </summary>
        /// <param name="oVersion">Version to extract from.</param>
        /// <returns>String of the extracted version.</returns>
        private static string ExtractVersion(Version oVersion)
        {
            try
            {
                return  oVersion.ToString(3);
            }
            catch (ArgumentException)
            {
                return "0.0.0";
            }            
        }
    }
}
