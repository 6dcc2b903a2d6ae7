/*
 * Stops and starts the IIS web service by running the net command and then checking the service
 * process. It also reports the installed IIS version from the major and minor values under the
 * InetStp registry key. Start and stop return false on timeout or on any exception instead of
 * throwing.
 */
using System;
using System.Diagnostics;
using System.Runtime.Versioning;
using System.Threading;
using Microsoft.Win32;

namespace telneno
{
    [SupportedOSPlatform("windows")]
    public class IisUtils
    {
        private const string IIS_SERVICE_NAME = "W3SVC";

        public static bool CloseIis(int nTimeoutMs = 10000, int nWaitMs = 1000)
        {
            try
            {
                // Waits up to the timeout for net to exit, then the process check waits again, so
                // a stop can take about two timeouts in all.
                Process oStop = Process.Start("net", "stop " + IIS_SERVICE_NAME);
                oStop.WaitForExit(nTimeoutMs);
                if (!WindowsService.CheckProcessStopped(nTimeoutMs, nWaitMs, IIS_SERVICE_NAME)) { return false; }
                return true;
            }
            catch (Exception)
            {
                //ignored
            }

            return false;
        }

        public static bool StartIis(int nTimeout = 10000, int nWaitMs = 1000)
        {
            try
            {
                // The deadline is set before net starts, so waiting for net and polling share one
                // budget. With 10000 ms, if net takes 4000 ms, polling has about 6000 ms left and
                // checks every nWaitMs; the last sleep can overrun by up to nWaitMs.
                DateTime nTimeLimit = DateTime.Now.AddMilliseconds(nTimeout);
                Process oStart = Process.Start("net", "start " + IIS_SERVICE_NAME);
                oStart.WaitForExit(nTimeout);
                // A process id of 0 is treated as the service not running yet.
                while (WindowsService.GetProcessId(IIS_SERVICE_NAME) == 0)
                {
                    if (DateTime.Now > nTimeLimit) { return false; }
                    Thread.Sleep(nWaitMs);
                }
                return true;
            }
            catch (Exception)
            {
                //ignored
            }

            return false;
        }

        public static bool IsIisVersion70()
        {
            // Each check needs an exact major and minor match, and a missing key gives false; for
            // example, major 10 with minor 0 satisfies only IsIisVersion100.
            RegistryKey oVersionKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp");
            return oVersionKey != null && ((Int32)oVersionKey.GetValue("MajorVersion") == 7 && (Int32)oVersionKey.GetValue("MinorVersion") == 0);
        }

        public static bool IsIisVersion75()
        {
            RegistryKey oVersionKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp");
            return oVersionKey != null && ((Int32)oVersionKey.GetValue("MajorVersion") == 7 && (Int32)oVersionKey.GetValue("MinorVersion") == 5);
        }

        public static bool IsIisVersion8()
        {
            RegistryKey oVersionKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp");
            return oVersionKey != null && ((Int32)oVersionKey.GetValue("MajorVersion") == 8 && (Int32)oVersionKey.GetValue("MinorVersion") == 0);
        }

        public static bool IsIisVersion85()
        {
            RegistryKey oVersionKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp");
            return oVersionKey != null && ((Int32)oVersionKey.GetValue("MajorVersion") == 8 && (Int32)oVersionKey.GetValue("MinorVersion") == 5);
        }

        public static bool IsIisVersion100()
        {
            RegistryKey oVersionKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp");
            return oVersionKey != null && ((Int32)oVersionKey.GetValue("MajorVersion") == 10 && (Int32)oVersionKey.GetValue("MinorVersion") == 0);
        }
    }
}
