/*
 * Controls Windows services by name. The stop and start methods go through ServiceController with
 * bounded waits, and GetServicePath reads a service's executable path from its registry ImagePath.
 * WaitForServiceStateAsync gives an awaitable poll for a target state. The stop and start methods
 * report failures through MError.Process and return false instead of throwing.
 */
using System;
using System.IO;
using System.Runtime.Versioning;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace telneno
{
    [SupportedOSPlatform("windows")]
    public static class WindowsService
    {
        private const string SERVICES_KEY = @"SYSTEM\CurrentControlSet\Services\";
        private const string IMAGE_PATH_VALUE = "ImagePath";
        private const int STATE_POLL_MS = 250;

        /// <summary>
        /// Stops the service; with bWaitForStop, polls its state every nWaitMs until it is stopped or nTimeoutMs has passed.
        /// </summary>
        public static bool StopService(string sName, int nTimeoutMs, int nWaitMs, bool bWaitForStop)
        {
            try
            {
                using (ServiceController oService = new ServiceController(sName))
                {
                    // Stop is requested only when the service is not already stopped or stopping,
                    // so calling this on a stopped service still succeeds.
                    if (oService.Status != ServiceControllerStatus.Stopped && oService.Status != ServiceControllerStatus.StopPending)
                    {
                        oService.Stop();
                    }
                    // The deadline counts from after the stop request; with nTimeoutMs 5000 and
                    // nWaitMs 250, the loop polls about twenty times before giving up.
                    DateTime oTimeLimit = DateTime.Now.AddMilliseconds(nTimeoutMs);
                    while (bWaitForStop && oService.Status != ServiceControllerStatus.Stopped && DateTime.Now < oTimeLimit)
                    {
                        Thread.Sleep(nWaitMs);
                        // Status is a cached snapshot; without Refresh the loop would never see
                        // the state change.
                        oService.Refresh();
                    }
                    // Without bWaitForStop, the result is true as soon as the request has gone
                    // out.
                    return !bWaitForStop || oService.Status == ServiceControllerStatus.Stopped;
                }
            }
            catch (Exception oException)
            {
                MError.Process(oException, "Failed to stop service {0}", sName);
                return false;
            }
        }

        public static bool StartService(string sName, int nTimeoutMs)
        {
            try
            {
                using (ServiceController oService = new ServiceController(sName))
                {
                    if (oService.Status != ServiceControllerStatus.Running && oService.Status != ServiceControllerStatus.StartPending)
                    {
                        oService.Start();
                    }
                    // WaitForStatus throws when the timeout passes, and the catch below turns that
                    // into false.
                    oService.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(nTimeoutMs));
                    return true;
                }
            }
            catch (Exception oException)
            {
                MError.Process(oException, "Failed to start service {0}", sName);
                return false;
            }
        }

        /// <summary>
        /// The executable of the service from its ImagePath (quotes and arguments left out), or its folder with bDirectoryOnly;
        /// null when the service is not registered.
        /// </summary>
        public static string GetServicePath(string sName, bool bDirectoryOnly)
        {
            string sImagePath = MRegistry.GetLocalMachineRegistryValue(SERVICES_KEY + sName, IMAGE_PATH_VALUE) as string;
            if (string.IsNullOrWhiteSpace(sImagePath))
            {
                return null;
            }
            sImagePath = Environment.ExpandEnvironmentVariables(sImagePath.Trim());
            // A quoted image path keeps only the text between the first pair of quotes, so
            // "C:\App\svc.exe" -run gives C:\App\svc.exe.
            if (sImagePath.StartsWith("\""))
            {
                sImagePath = sImagePath.Substring(1, sImagePath.IndexOf('"', 1) - 1);
            }
            else if (sImagePath.IndexOf(".exe", StringComparison.OrdinalIgnoreCase) > 0)
            {
                // An unquoted path is cut just after the first .exe, so C:\App\svc.exe -run also
                // gives C:\App\svc.exe; any other form is returned whole.
                sImagePath = sImagePath.Substring(0, sImagePath.IndexOf(".exe", StringComparison.OrdinalIgnoreCase) + 4);
            }
            return bDirectoryOnly ? Path.GetDirectoryName(sImagePath) : sImagePath;
        }

        /// <summary>
        /// Completes when the service reaches eStatus; ends cancelled when oCancelToken is.
        /// </summary>
        public static async Task WaitForServiceStateAsync(this ServiceController oService, ServiceControllerStatus eStatus, CancellationToken oCancelToken)
        {
            // Refreshes before the first check so that a stale snapshot does not end the wait
            // early; only the token limits the wait, and cancellation surfaces as a
            // TaskCanceledException from Task.Delay.
            oService.Refresh();
            while (oService.Status != eStatus)
            {
                await Task.Delay(STATE_POLL_MS, oCancelToken);
                oService.Refresh();
            }
        }
    }
}
