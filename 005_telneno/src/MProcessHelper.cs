/*
 * Finds, starts, stops and kills processes by name, and adds or removes program entries in the
 * registry Run key used at logon. Every name lookup scans Process.GetProcesses and compares
 * ProcessName with the whole name, case-sensitively. Stopping posts a message to the process's main
 * window, or to a window found by a caption that is given when the process has none, and then
 * waits a bounded time. The startup helpers write under the current user's or the machine's Run
 * key, depending on a flag.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace telneno
{
    public static class MProcessHelper
    {
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool PostMessageA(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        private static extern IntPtr FindWindowByCaption(IntPtr ZeroOnly, string lpWindowName);

        /// <summary>
        /// IsResponding passes this flag so the call returns at once for a hung window instead of
        /// waiting out the whole timeout.
        /// </summary>
        private const uint SMTO_ABORTIFHUNG = 0x0002;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessageTimeout(
            HandleRef hWnd,
            uint nMsg,
            IntPtr wParam,
            IntPtr lParam,
            uint nFlags,
            uint nTimeout,
            out IntPtr pdwResult);

        /// <summary>
        /// Relative path of the Run key, opened under HKCU or HKLM by the startup helpers below.
        /// </summary>
        private const string WIN_REGISTRY_STARTUP_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// Returns true at the first process named sProcessName, for example "notepad"; bRes is
        /// only the false result when nothing matches.
        /// </summary>
        public static bool IsProcessRunning(string sProcessName)
        {
            var bRes = false;

            foreach (var p in Process.GetProcesses())
            {
                if (p.ProcessName == sProcessName)
                {
                    return true;
                }
            }

            return bRes;
        }

        /// <summary>
        /// A process with no main window is treated as responding. Otherwise a message with id 0
        /// and no payload is sent, waiting at most nTimeout milliseconds; a nonzero return means
        /// the window processed it in time.
        /// </summary>
        public static bool IsResponding(Process oProcess, uint nTimeout)
        {
            if (oProcess.MainWindowHandle == IntPtr.Zero)
                return true;

            IntPtr sendMsgResult;
            var sendMsgRet = SendMessageTimeout(
                new HandleRef(oProcess, oProcess.MainWindowHandle),
                0,
                IntPtr.Zero,
                IntPtr.Zero,
                SMTO_ABORTIFHUNG,
                nTimeout,
                out sendMsgResult);

            return sendMsgRet != IntPtr.Zero;
        }

        /// <summary>
        /// The working directory is the folder of the executing assembly rather than the caller's
        /// current directory; the result is whatever Process.Start returns.
        /// </summary>
        public static bool StartProcess(string sPath)
        {
            var process = new Process
            {
                StartInfo =
                {
                    FileName = sPath,
                    WorkingDirectory = GetAssemblyPath()
                }
            };
            return process.Start();
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool PostThreadMessage(uint threadId, uint msg, UIntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindowA(string lpClassName, string lpWindowName);

        /// <summary>
        /// Only the first matching process is handled. Message 0x12 is posted to it, then the
        /// method waits up to 5 seconds and returns true whether or not the process actually
        /// exited.
        /// </summary>
        public static bool StopProcess(string sProcessName, string sWindowName = "")
        {
            var nTimeOut = 5000;

            foreach (var process in Process.GetProcesses())
            {
                if (process.ProcessName == sProcessName)
                {
                    SendProcessMessage(process.MainWindowHandle, 0x12, sWindowName);
                    process.WaitForExit(nTimeOut);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An InvalidOperationException, raised when there is no running process to kill, counts as
        /// success; any other failure returns false.
        /// </summary>
        public static bool TryKillProcess(Process oProcess)
        {
            try
            {
                oProcess.Kill();
            }
            catch (InvalidOperationException)
            {
                return true;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// When the process has no main window handle, the window is looked up by its caption
        /// sWindowName instead, if one is given; nothing is posted when no window is found, since a
        /// null handle would post to the calling thread.
        /// </summary>
        public static void SendProcessMessage(IntPtr hWindowHandle, uint nMessage, string sWindowName)
        {
            IntPtr hWindow = hWindowHandle != IntPtr.Zero || string.IsNullOrEmpty(sWindowName) ? hWindowHandle : FindWindowByCaption(IntPtr.Zero, sWindowName);
            if (hWindow != IntPtr.Zero)
                PostMessageA(hWindow, nMessage, IntPtr.Zero, IntPtr.Zero);
        }

        private static string GetAssemblyPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Only the current user's Run key is checked; an entry under HKLM is not seen here.
        /// </summary>
        public static bool IsAppStartupAtBoot(string sAppName)
        {
            using (var rkApp = Registry.CurrentUser.OpenSubKey(WIN_REGISTRY_STARTUP_PATH, true))
            {
                var bRes = rkApp.GetValue(sAppName) != null;
                return bRes;
            }
        }

        /// <summary>
        /// Writes value name sProcessName with data sPath, replacing any existing entry of the same
        /// name; the HKLM key needs administrator rights to open for writing.
        /// </summary>
        public static void AddToStartup(string sProcessName, string sPath, bool bIsCurrentUser)
        {
            var oKey = bIsCurrentUser ? Registry.CurrentUser.OpenSubKey(WIN_REGISTRY_STARTUP_PATH, true) : Registry.LocalMachine.OpenSubKey(WIN_REGISTRY_STARTUP_PATH, true);

            oKey.SetValue(sProcessName, sPath);
        }

        public static void RemoveFromStartup(string sProcessName, bool bIsCurrentUser)
        {
            var oKey = bIsCurrentUser ? Registry.CurrentUser.OpenSubKey(WIN_REGISTRY_STARTUP_PATH, true) : Registry.LocalMachine.OpenSubKey(WIN_REGISTRY_STARTUP_PATH, true);
            // Passing false means a missing value is not an error, so removing an absent entry
            // does nothing.
            oKey.DeleteValue(sProcessName, false);
        }
    }
}
