using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace telneno
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public static class MProcessHelper
    {

        #region Dll Import

        const uint SMTO_ABORTIFHUNG = 0x0002;
        private const string WIN_REGISTRY_STARTUP_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        [DllImport("user32.dll", EntryPoint = "PostMessageA", SetLastError = true)]
        private static extern bool PostMessageA(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        static extern IntPtr FindWindowByCaption(IntPtr ZeroOnly, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "SendMessageTimeout", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessageTimeout(HandleRef hWnd, UInt32 nMsg, IntPtr wParam, IntPtr lParam, uint nFlags, uint nTimeout, out IntPtr pdwResult);

        [DllImport("user32.dll", EntryPoint = "PostThreadMessage", SetLastError = true)]
        static extern bool PostThreadMessage(uint threadId, uint msg, UIntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "FindWindowA", SetLastError = true)]
        static extern IntPtr FindWindowA(string lpClassName, string lpWindowName);
        #endregion Dll Import

        /// <summary>
        /// Vérifie si un processus est démarré
        /// </summary>
        /// <param name="sProcessName"></param>
        /// <returns></returns>
        public static bool IsProcessRunning(string sProcessName)
        {
            foreach (Process oProcess in Process.GetProcesses())
            {
                if (oProcess.ProcessName == sProcessName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Permet de démarrer un processus sans attendre
        /// </summary>
        /// <param name="sPath"></param>
        /// <returns></returns>
        public static bool StartProcess(string sPath)
        {
            Process oProcess = new Process();
            oProcess.StartInfo.FileName = sPath;
            oProcess.StartInfo.WorkingDirectory = GetAssemblyPath();

            return oProcess.Start();
        }

        /// <summary>
        /// Arrête un processus tranquillement... Pour les autres, il feront comme ils peuvent...
        /// </summary>
        /// <param name="sPath"></param>
        public static bool StopProcess(string sProcessName, string sWindowName = "")
        {
            int nExitTimeMs = 5000;

            foreach (Process oProcess in Process.GetProcesses())
            {
                if (oProcess.ProcessName == sProcessName)
                {
                    // Cette petite méthode doit permettre de fermer une application tranquillement.
                    SendProcessMessage(oProcess.MainWindowHandle, 0x12, sWindowName);

                    oProcess.WaitForExit(nExitTimeMs);

                    return true;
                }
            }
            return false;
        }

        public static bool TryKillProcess(Process oProcess)
        {
            try
            {
                oProcess.Kill();
            }
            catch (System.InvalidOperationException) // The process has already exited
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
        /// Permet de passer un message à un processus en utilisant son message handle
        /// Ou alors en le trouvant par le nom de l'application
        /// </summary>
        /// <param name="hWindowHandle"></param>
        /// <param name="nMessage"></param>
        /// <param name="sWindowName"></param>
        public static void SendProcessMessage(IntPtr hWindowHandle, UInt32 nMessage, string sWindowName)
        {
            if (null != hWindowHandle && hWindowHandle != IntPtr.Zero)
            {
                PostMessageA(hWindowHandle, nMessage, IntPtr.Zero, IntPtr.Zero);
            }
            else if (!string.IsNullOrEmpty(sWindowName))
            {
                // A window that is not found gives a null handle, which would post to the calling thread
                IntPtr hFoundWindow = FindWindowByCaption(IntPtr.Zero, sWindowName);
                if (hFoundWindow != IntPtr.Zero)
                {
                    PostMessageA(hFoundWindow, nMessage, IntPtr.Zero, IntPtr.Zero);
                }
            }
        }

        private static string GetAssemblyPath()
        {
            return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Vérifie si l'application courante est lancée au démarrage de l'application
        /// </summary>
        /// <param name="sAppName"></param>
        /// <returns></returns>
        public static bool IsAppStartupAtBoot(string sAppName)
        {
            using (var oRegKey = Registry.CurrentUser.OpenSubKey(WIN_REGISTRY_STARTUP_PATH, true))
            {
                if (oRegKey.GetValue(sAppName) == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Permet d'ajouter l'application courante au démarrage de l'application
        /// </summary>
        /// <param name="sProcessName"></param>
        /// <param name="sPath"></param>
        public static void AddToStartup(string sProcessName, string sPath, bool bIsCurrentUser)
        {
            var oRegKey = bIsCurrentUser ? Registry.CurrentUser.OpenSubKey(WIN_REGISTRY_STARTUP_PATH, true) : Registry.LocalMachine.OpenSubKey(WIN_REGISTRY_STARTUP_PATH, true);

            oRegKey.SetValue(sProcessName, sPath);
        }

        /// <summary>
        /// Permet de supprimer l'application courante au démarrage de l'application
        /// </summary>
        /// <param name="sProcessName"></param>
        public static void RemoveFromStartup(string sProcessName, bool bIsCurrentUser)
        {
            var oRegKey = bIsCurrentUser ? Registry.CurrentUser.OpenSubKey(WIN_REGISTRY_STARTUP_PATH, true) : Registry.LocalMachine.OpenSubKey(WIN_REGISTRY_STARTUP_PATH, true);

            oRegKey.DeleteValue(sProcessName, false);
        }
    }
}
