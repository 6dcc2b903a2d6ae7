/*
 * Builds sc.exe command lines to create, describe, start, stop and delete a service, and runs each
 * as a hidden child process. A run counts as a success only when sc.exe exits with code zero
 * within the timeout. Install chains its calls so that each one runs only if the previous one
 * succeeded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Versioning;

namespace telneno
{
    /// <summary>
    /// Registers and removes a service with the Windows service control manager through sc.exe.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class WindowsServiceInstaller
    {
        public enum StartType
        {
            Boot,
            System,
            Automatic,
            Manual,
            Disabled
        }

        /// <summary>
        /// Indexed by (int)StartType, so its order must follow the enum's; for example, Manual maps
        /// to demand and Automatic maps to auto.
        /// </summary>
        private static readonly string[] START_TYPE_ARGUMENT = { "boot", "system", "auto", "demand", "disabled" };
        private const int SC_TIMEOUT_MS = 60000;

        /// <summary>
        /// Installs the calling executable as the service sName; sUser null runs it as LocalSystem.
        /// </summary>
        public static bool Install(string sName, string sDisplayName, string sDescription, StartType eStartType, string sUser, List<string> cDependsOn, bool bStart, string sPassword)
        {
            // sc.exe needs a space after each key=, and the binPath value is wrapped in escaped
            // quotes so that an executable path containing spaces stays a single argument.
            string sArguments = string.Format("create \"{0}\" binPath= \"\\\"{1}\\\"\" DisplayName= \"{2}\" start= {3}", sName, Assembly.GetEntryAssembly().Location, sDisplayName, START_TYPE_ARGUMENT[(int)eStartType]);
            if (cDependsOn != null && cDependsOn.Count > 0)
            {
                // Dependencies are joined with slashes, so A and B become depend= "A/B".
                sArguments += string.Format(" depend= \"{0}\"", string.Join("/", cDependsOn));
            }
            if (!string.IsNullOrEmpty(sUser))
            {
                sArguments += string.Format(" obj= \"{0}\" password= \"{1}\"", sUser, sPassword ?? "");
            }
            return RunSc(sArguments)
                && RunSc(string.Format("description \"{0}\" \"{1}\"", sName, sDescription))
                && (!bStart || RunSc(string.Format("start \"{0}\"", sName)));
        }

        public static bool Uninstall(string sName)
        {
            // The stop result is ignored, so a service that is not running is still deleted.
            RunSc(string.Format("stop \"{0}\"", sName));
            return RunSc(string.Format("delete \"{0}\"", sName));
        }

        private static bool RunSc(string sArguments)
        {
            try
            {
                using (Process oProcess = Process.Start(new ProcessStartInfo("sc.exe", sArguments) { CreateNoWindow = true, UseShellExecute = false }))
                {
                    // ExitCode is read only after WaitForExit has confirmed the exit within 60
                    // seconds; an sc.exe that hangs yields false.
                    return oProcess.WaitForExit(SC_TIMEOUT_MS) && oProcess.ExitCode == 0;
                }
            }
            catch (Exception oException)
            {
                MError.Process(oException, "sc.exe {0} failed", sArguments);
                return false;
            }
        }
    }
}
