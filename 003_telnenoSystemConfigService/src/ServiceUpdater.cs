/*
 * Runs as a Windows service that, once started with arguments, performs one hardware update pass
 * and then stops itself. OnStart hands the arguments to a worker thread. _Process maps the first
 * argument to an entry in APPLICATION_INFO, locates the gateway and tool executables, pauses the
 * monitor service, launches the gateway and calls the entry's delegate to run the tool. Nested
 * finally blocks undo these steps in reverse order. The gateway is killed, the monitor is
 * restarted and Stop is called, whether or not the update ran or threw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;


namespace telneno.SystemConfigService
{
    /// <summary>
    /// The control manager cannot stop this service, so only its own worker thread ends it, by
    /// calling Stop.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class ServiceUpdater : ServiceBase
    {
        /*
         * 
         * 
         * CTRL
         * */
        private enum ApplicationType
        {
            /// <summary>
            /// Each member is reached from the lowercased first argument through APPLICATION_TYPE,
            /// so "/Firmware" also selects FirmwareUpdate, and it runs through the delegate stored
            /// for it in APPLICATION_INFO.
            /// </summary>
            Enumerate,
            FirmwareUpdate,
            ConfigurationUpdate
        };

        /*
         * String identifier and ApplicationType it represents
         * */
        private static readonly Dictionary<string, ApplicationType> APPLICATION_TYPE = new Dictionary<string, ApplicationType>
        {
            { "/enumerate", ApplicationType.Enumerate },
            { "/firmware", ApplicationType.FirmwareUpdate },
            { "/configuration", ApplicationType.ConfigurationUpdate }
        };

        /*
         * Information about how to run each application
         * */
        private static readonly Dictionary<ApplicationType, Tuple<int, string, System.Action<string[], string>>> APPLICATION_INFO = new Dictionary<ApplicationType, Tuple<int, string, System.Action<string[], string>>>
        {
            { ApplicationType.Enumerate, new Tuple<int, string, System.Action<string[], string>>(ARG_ENUMERATE_INPUT+1, "KC_Enumerate.exe", Enumerate) },
            { ApplicationType.FirmwareUpdate, new Tuple<int, string, System.Action<string[], string>>(ARG_ENUMERATE_INPUT+1, "KC_Programmer_Batch.exe", UpdateFirmware) },
            { ApplicationType.ConfigurationUpdate, new Tuple<int, string, System.Action<string[], string>>(ARG_ENUMERATE_INPUT+1, "KCH_ProgACM-H_AIF_Platform.exe", UpdateConfiguration) }
        };

        /*
         * Update application argument indices
         * ARG_CONFIG_INPUT is the index of the first file argument were file paths start to occur e.g.:
         *      /firmware <gateway configuration path> <input files>...
         *          ARG_CONFIG_INPUT = 2
         */
        private const int ARG_APPLICATION = 0;
        /// <summary>
        /// Index of the gateway's configuration file, which is passed to the gateway process as its
        /// /PFILE value.
        /// </summary>
        private const int ARG_GATEWAY_INPUT = 1;
        private const int ARG_CONFIG_INPUT = ARG_GATEWAY_INPUT + 1;
        /// <summary>
        /// Both input indices are 2, so the minimum count ARG_ENUMERATE_INPUT+1 in APPLICATION_INFO
        /// is 3 for every type. For example, "/configuration gw.cfg proj.acm" has length 3 and
        /// passes, while leaving out the project file gives 2 and the request is silently dropped.
        /// </summary>
        private const int ARG_ENUMERATE_INPUT = ARG_GATEWAY_INPUT + 1;

        /*
         * 
         * 
         * SERVICE
         * */
        private const string MONITOR_SERVICE_NAME = "TelnenoMotionPlayerMonitor";
        /// <summary>
        /// Passed to WindowsService.StopService when pausing the monitor; the later restart call
        /// uses its own literal 60000 instead.
        /// </summary>
        private const int SERVICE_STOP_TIMEOUT_MS = 30000;
        /// <summary>
        /// Milliseconds that _Process sleeps after launching the gateway and before running the
        /// tool, since no other readiness check is made.
        /// </summary>
        private const int GATEWAY_START_TIME = 3000; 
        /// <summary>
        /// This name and the tool names are resolved to full paths within the installation named by
        /// INSTALLATION_NAME; an empty result for either aborts the update.
        /// </summary>
        private const string GATEWAY_EXEC_NAME = "KCU_EthernetGateway.exe";
        private const string INSTALLATION_NAME = "TELNENO System Configurator Tools";
        /// <summary>
        /// Worker that runs _Process, so OnStart can return at once.
        /// </summary>
        private Thread m_oProcessThread;
        private IContainer components;


        public ServiceUpdater()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns immediately after starting the worker; the arguments are the service's start
        /// parameters.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            // Start thread to take care of processing
            m_oProcessThread = new Thread(() => _Process(args));
            m_oProcessThread.Start();
        }



        /* Main thread entry point
         * 
         * Stops the current service and starts the updater process with the specified arguments, asynchronously,
         * stop must be called manually by the thread during and after finishing.
         * 
         * Arguments:
         *      First argument (Index 0, see: ARG_APPLICATION):     Indicating which update to perform
         *                                                          1. "/enumerate" - Enumerating the system
         *                                                          2. "/firmware" - Firmware updating
         *                                                          3. "/configuration" - Configuration updating
         * 
         *      Second argument (Index 1, see: ARG_GATEWAY_INPUT):  Pre-start the Ethernet gateway configuration path
         *      Third argument onwards (Index \in [2, infinity], see: ARG_CONFIG_INPUT / ARG_ENUMERATE_INPUT):
         *                                                          Files that make up the upgrade
         *                                                              a. Enumerate: Enumeration configuration
         *                                                              b. Firmware update: Firmware and MGU configurations
         *                                                              c. Configuration: Project configuration (.ACM)
         *
         * */
        private void _Process(string[] aArguments)
        {
            // The outer finally guarantees Stop even when no argument is given, the first argument
            // is unknown, too few arguments are given, a path is missing or a step throws.
            try
            {
                // process
                if (aArguments.Length > 0)
                {
                    // get arguments
                    if (APPLICATION_TYPE.TryGetValue(aArguments[ARG_APPLICATION].ToLower(), out var oType))
                    {
                        // make sure they're valid
                        if (aArguments.Length >= APPLICATION_INFO[oType].Item1)
                        {
                            // Both lookups happen before the monitor is touched, so a missing
                            // executable leaves the monitor running.
                            string sGatewayPath = MMsiUtils.GetMsiInstallExe(INSTALLATION_NAME, GATEWAY_EXEC_NAME, false);
                            string sApplicationPath = MMsiUtils.GetMsiInstallExe(INSTALLATION_NAME, APPLICATION_INFO[oType].Item2, false);

                            // only continue with valid paths
                            if (!string.IsNullOrEmpty(sGatewayPath) && !string.IsNullOrEmpty(sApplicationPath))
                            {
                                // The monitor is paused only after both paths resolve, and from
                                // here on the finally below restarts it whatever happens.
                                WindowsService.StopService(MONITOR_SERVICE_NAME, SERVICE_STOP_TIMEOUT_MS, 1000, true);

                                try
                                {
                                    // pre-start gateway
                                    var oProcessGateway = Process.Start(new ProcessStartInfo { CreateNoWindow = true, UseShellExecute = false, Arguments = string.Format("/PFILE:\"{0}\"", aArguments[ARG_GATEWAY_INPUT]), ErrorDialog = false, FileName = sGatewayPath });
                                    // This inner try ensures the gateway is killed even when the
                                    // tool delegate throws.
                                    try
                                    {
                                        // If Process.Start returns null, the update is skipped,
                                        // but the monitor is still restarted. Otherwise the type's
                                        // delegate receives the full argument array and the
                                        // resolved tool path.
                                        if (oProcessGateway != null)
                                        {
                                            // give it time to start
                                            Thread.Sleep(GATEWAY_START_TIME);

                                            // update
                                            APPLICATION_INFO[oType].Item3(aArguments, sApplicationPath);
                                        }
                                    }
                                    finally
                                    {
                                        // stop gateway
                                        if (oProcessGateway != null)
                                        {
                                            // Every delegate waits for its tool to exit before
                                            // returning, so the gateway is only killed after the
                                            // tool work is over; a gateway that already ended
                                            // counts as killed.
                                            MProcessHelper.TryKillProcess(oProcessGateway);
                                            oProcessGateway.Dispose();
                                        }
                                    }
                                }
                                finally
                                {
                                    // Runs on every path once the monitor has been paused,
                                    // including when the gateway or the tool failed.
                                    WindowsService.StartService(MONITOR_SERVICE_NAME, 60000);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // stop
                Stop();
            }
        }

        /// <summary>
        /// Runs the enumeration tool once with the file at index 2 and blocks until it exits. Any
        /// later arguments are ignored, and a start failure propagates through _Process's finally
        /// blocks.
        /// </summary>
        private static void Enumerate(string[] aArguments, string sApplicationPath)
        {
            var oProcessUpdate = Process.Start(new ProcessStartInfo { CreateNoWindow = true, UseShellExecute = false, Arguments = string.Format("/PFILE:\"{0}\"", aArguments[ARG_ENUMERATE_INPUT]), ErrorDialog = false, FileName = sApplicationPath });
            if(oProcessUpdate != null)
            {
                // block until finished
                oProcessUpdate.WaitForExit();
                oProcessUpdate.Dispose();
            }
        }

        /// <summary>
        /// Runs the programmer once per file from index 2 to the end, in argument order, and each
        /// run finishes before the next starts. For example, "/firmware gw.cfg a.hex b.mgc"
        /// programs a.hex and then b.mgc.
        /// </summary>
        private static void UpdateFirmware(string[] aArguments, string sApplicationPath)
        {
            // hex and mgc files given as arguments[2..i], start applying hex then mgc mappings to boards.
            for (int iIndex = ARG_CONFIG_INPUT; iIndex < aArguments.Length; ++iIndex)
            {
                // Exceptions are swallowed per file, so a file that fails to start does not stop
                // the remaining ones.
                try
                {
                    // update firmware.
                    var oProcessUpdate = Process.Start(new ProcessStartInfo { CreateNoWindow = true, UseShellExecute = false, Arguments = string.Format("/PFILE:\"{0}\"", aArguments[iIndex]), ErrorDialog = false, FileName = sApplicationPath });
                    if (oProcessUpdate != null)
                    {
                        // block until finished
                        oProcessUpdate.WaitForExit();
                        oProcessUpdate.Dispose();
                    }
                }
                catch(System.Exception) { }
            }
        }

        /// <summary>
        /// Applies only the project file at index 2 and waits for the tool. As with Enumerate, a
        /// start failure propagates to the caller.
        /// </summary>
        private static void UpdateConfiguration(string[] aArguments, string sApplicationPath)
        {
            var oProcessUpdate = Process.Start(new ProcessStartInfo { CreateNoWindow = true, UseShellExecute = false, Arguments = string.Format("/PFILE:\"{0}\"", aArguments[ARG_CONFIG_INPUT]), ErrorDialog = false, FileName = sApplicationPath });
            if (oProcessUpdate != null)
            {
                // block until finished
                oProcessUpdate.WaitForExit();
                oProcessUpdate.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// With CanStop false, the control manager cannot send a stop request, which is why
        /// _Process ends the service itself.
        /// </summary>
        private void InitializeComponent()
        {
            this.CanStop = false;
            this.ServiceName = "TELNENO Configuration Manager";
        }
    }
}
