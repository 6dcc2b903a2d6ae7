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

        private static Manager.FCommUnitUpdate ConsoleCommUnitUpdate = new((Dictionary<string, CommUnitInfo> cCommUnits) =>
        {
        });

        private static Manager.FNotification ConsoleNotification = new((string sNotification, uint nIndentation) =>
        {
        });

        public static int ExecuteFirmwareUpdateFromCommandLine()
        {
            int nReturn = UPDATE_OK;
            int nFailedDevices = 0;
            Manager oManager = new(ConsoleCommUnitUpdate, ConsoleNotification!);
            oManager.ConnectToService();
            if (!oManager.Initialize()) { return UPDATE_TOTAL_FAILURE; }

            // Build list of kinechain devices to update
            Dictionary<string, CommUnitInfo> cCommUnits = oManager.GetCommUnits();
            if (cCommUnits.Count == 0) { return UPDATE_TOTAL_FAILURE; }

            // Launch update
            foreach (var oCommUnit in cCommUnits)
            {
                CommUnitInfo oCommUnitInfo = oCommUnit.Value;
                string sSelectedCommUnit = oCommUnitInfo.m_sName;
                if (!Task.Run(() => oManager.ExecuteFirmwareUpdate(sSelectedCommUnit, false, false, CancellationToken.None)).Result)
                {
                    ++nFailedDevices;
                }
            }
            if (nFailedDevices == cCommUnits.Count) { nReturn = UPDATE_TOTAL_FAILURE; }
            else if (nFailedDevices > 0) { nReturn = UPDATE_PARTIAL_FAILURE; }
            oManager.DisconnectFromService();
            return nReturn;
        }
    }
}
