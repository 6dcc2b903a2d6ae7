/*
 * Runs a firmware update for every communication unit without a UI, prints manager notifications
 * to the console and returns an exit-style code. It connects to the service and initializes the
 * manager, then waits up to 10 seconds for the first comm-unit callback. It then updates each unit
 * one after another, disconnects, and returns 0, 1 or 2 depending on how many units failed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace telneno.SystemConfigApp
{
    public static class CommandLineExecution
    {
        public const int UPDATE_OK = 0;
        public const int UPDATE_PARTIAL_FAILURE = 1;
        public const int UPDATE_TOTAL_FAILURE = 2;

        private const int COMM_UNITS_TIMEOUT_MS = 10000;
        /// <summary>
        /// Signalled by the comm-unit callback below; the wait after Initialize blocks on it.
        /// </summary>
        private static readonly ManualResetEvent g_oCommUnitsReceived = new(false);

        private static Manager.FCommUnitUpdate g_fConsoleCommUnitUpdate = new((Dictionary<string, CommUnitInfo> cCommUnits) =>
        {
            g_oCommUnitsReceived.Set();
        });

        private static Manager.FNotification g_fConsoleNotification = new((string sNotification, uint nIndentation) =>
        {
            // Indents three spaces per level. For example, level 2 gives six leading spaces.
            Console.WriteLine("{0}{1}", new string(' ', 3 * (int)nIndentation), sNotification);
        });

        public static int ExecuteFirmwareUpdateFromCommandLine()
        {
            int nReturn = UPDATE_OK;
            int nFailedDevices = 0;
            Manager oManager = new(g_fConsoleCommUnitUpdate, g_fConsoleNotification);
            oManager.ConnectToService();
            // If Initialize fails, the method disconnects before returning total failure.
            if (!oManager.Initialize()) { oManager.DisconnectFromService(); return UPDATE_TOTAL_FAILURE; }
            // The units come with the monitor's first reply
            g_oCommUnitsReceived.WaitOne(COMM_UNITS_TIMEOUT_MS);

            // Build list of kinechain devices to update
            Dictionary<string, CommUnitInfo> cCommUnits = oManager.GetCommUnits();
            // The WaitOne result is ignored, so after a timeout the method carries on with
            // whatever GetCommUnits returns. An empty set counts as total failure.
            if (cCommUnits.Count == 0) { oManager.DisconnectFromService(); return UPDATE_TOTAL_FAILURE; }

            // Launch update
            foreach (var oCommUnit in cCommUnits)
            {
                CommUnitInfo oCommUnitInfo = oCommUnit.Value;
                string sSelectedCommUnit = oCommUnitInfo.m_sName;
                // Blocking on Result means units are updated one at a time, in dictionary order.
                if (!Task.Run(() => oManager.ExecuteFirmwareUpdate(sSelectedCommUnit, false, false, CancellationToken.None)).Result)
                {
                    ++nFailedDevices;
                }
            }
            // Example with 3 units: 3 failures give 2, 1 failure gives 1, and none gives 0.
            if (nFailedDevices == cCommUnits.Count) { nReturn = UPDATE_TOTAL_FAILURE; }
            else if (nFailedDevices > 0) { nReturn = UPDATE_PARTIAL_FAILURE; }
            oManager.DisconnectFromService();
            return nReturn;
        }
    }
}
