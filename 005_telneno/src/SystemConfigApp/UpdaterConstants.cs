/*
 * Holds the shared names, registry location and release feed for the updater, plus the installed
 * version, which is read once. g_oVersion is built from the product version string reported for
 * INSTALLED_APP_NAME. As a static readonly field, it is evaluated when the class is first used,
 * and the Version constructor throws if that string cannot be parsed.
 */
using System;
using System.Runtime.Versioning;
using telneno.MUpdater;

namespace telneno.SystemConfigApp
{
    /// <summary>
    /// General constants for updater setup and configuration.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class UpdaterConstants
    {
        public const string APPCAST_URL = "https://update.telneno.example/updater/SystemConfigurator/SystemConfigurator.xml";
        public const string REGISTRY_APP_NAME = "System Configurator";
        public const string INSTALLED_APP_NAME = "TELNENO System Configurator";
        public const string UI_APP_NAME = "System Configurator";

        public const string ZIP_RELATIVE_SETUP_PATH = "Setup.exe";

        public const string BASE_REGPATH = @"SOFTWARE\TELNENO\System Configurator";
        public const string APPCAST_REGVALUE = "AppCast";

        /// <summary>
        /// OnLoadUpdater trims this value to three parts before passing it to the updater.
        /// </summary>
        public static readonly Version g_oVersion = new Version(MMsiUtils.GetMsiProductVersion(INSTALLED_APP_NAME, true));
    }
}
