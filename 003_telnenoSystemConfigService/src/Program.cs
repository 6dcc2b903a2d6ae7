/*
 * Serves as the program's entry point. When run interactively, it installs or uninstalls the
 * service; when launched by the control manager, it hands control to the service runtime with a
 * ServiceUpdater.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Security.AccessControl;

namespace telneno.SystemConfigService
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    static class Program
    {        
        const string SERVICE_NAME = "TelnenoSystemConfigurator";
        const string DISPLAY_NAME = "TELNENO System Configurator";
        const string DESCRIPTION = "Updates the TELNENO hardware firmwares and configurations.";
        /// <summary>
        /// The service is registered for manual start and is not started at install time.
        /// </summary>
        const WindowsServiceInstaller.StartType START_TYPE = WindowsServiceInstaller.StartType.Manual;
        const string USER = null;
        static readonly List<string> SERVICES_DEPEND_ON = null;
        const bool START_SERVICE = false;

        /// The main entry point for the application.
        static void Main(string[] args)
        {
            if (System.Environment.UserInteractive)
            {
                // Arguments are joined with no separator, so only a joined value of exactly
                // "-install" or "-uninstall" matches. For example, "-in" and "stall" also join to
                // "-install", and anything else does nothing.
                string sParameter = string.Concat(args);
                switch (sParameter)
                {
                    case "-install":
                        {
                            // If the first install fails, any existing registration is removed and
                            // the install is retried once; the retry's result is not checked.
                            if (!WindowsServiceInstaller.Install(SERVICE_NAME, DISPLAY_NAME, DESCRIPTION, START_TYPE, USER, SERVICES_DEPEND_ON, START_SERVICE, null))
                            {
                                WindowsServiceInstaller.Uninstall(SERVICE_NAME);
                                WindowsServiceInstaller.Install(SERVICE_NAME, DISPLAY_NAME, DESCRIPTION, START_TYPE, USER, SERVICES_DEPEND_ON, START_SERVICE, null);
                            }
                        }
                        break;
                    case "-uninstall":
                        {
                            WindowsServiceInstaller.Uninstall(SERVICE_NAME);
                        }
                        break;
                }
            }
            else
            {
                // A non-interactive launch means the control manager started the process, so the
                // service runtime takes over here.
                ServiceBase.Run(new ServiceBase[] { new ServiceUpdater() });
            }
        }
    }
}
