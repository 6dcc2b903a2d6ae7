/*
 * Windows helpers in one static class: finding, focusing, launching and waiting on processes,
 * reading file and product version strings, WMI queries for the MAC address, the logged-on user
 * and the OS caption, local account lookup, wallpaper changes, an admin check, a reboot through
 * shutdown, path normalization, a Secure Boot check and a retry loop with exponential backoff.
 * SafeStartProcess is the core launcher. Its shorter overloads fill in defaults, and IsSecureBoot
 * uses it with standard output redirected to capture PowerShell's answer. The methods share no
 * mutable state, so each call stands alone.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.ComponentModel;
using System.IO;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Threading;
using System.Security;
using System.Drawing;
using System.Drawing.Imaging;

namespace telneno
{
    /// <summary>
    /// Utilitaires diverses
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class MUtils
    {
        /// <summary>
        /// Chooses which WallpaperStyle and TileWallpaper registry strings the two-argument
        /// SetWallpaper writes; the per-user overload takes no style.
        /// </summary>
        public enum Style { Tiled, Centered, Stretched }
        /// <summary>
        /// The uAction code that SystemParametersInfo uses to set the desktop wallpaper from the
        /// string passed as lpvParam.
        /// </summary>
        private const int SPI_SETDESKWALLPAPER = 20;
        /// <summary>
        /// Combined with SPIF_SENDWININICHANGE, this writes the setting to the user profile and
        /// broadcasts the change so running windows pick it up.
        /// </summary>
        private const int SPIF_UPDATEINIFILE = 0x1;
        private const int SPIF_SENDWININICHANGE = 0x2;

        #region Dll Import

        /// <summary>
        /// Returns false when Windows refuses to bring the window forward; that result becomes
        /// FindAndGiveProcessFocus's return value.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// CharSet.Auto marshals the wallpaper path as a Unicode string on current Windows.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SystemParametersInfo(int uAction, int uParam, string lpvParam, int fuWinIni);
        #endregion Dll Import

        /// <summary>
        /// Donne le focus à un process trouvé via son chemin
        /// </summary>
        /// <param name="sProcessPath"></param>
        /// <returns></returns>
        public static bool FindAndGiveProcessFocus(string sProcessPath)
        {
            // Reflects only the last matching process: if several match, the last
            // SetForegroundWindow result wins, and if none match it stays false.
            bool bRetour = false;

            foreach (Process oProcess in Process.GetProcesses())
            {
                // Reading MainModule of another process can throw Win32Exception, for example when
                // access is denied. Such processes are skipped silently, while any other exception
                // is reported through MError.Process and the loop goes on.
                try
                {
                    if (oProcess.MainModule == null)
                    {
                        continue;
                    }

                    // This is a case-sensitive substring test, so passing a folder path matches
                    // every executable under that folder.
                    if (oProcess.MainModule.FileName.Contains(sProcessPath))
                    {
                        bRetour = SetForegroundWindow(oProcess.MainWindowHandle);
                    }
                }
                catch (Win32Exception)
                {
                    // DO NOTHING
                }
                catch (Exception oException)
                {
                    MError.Process(oException, oException.Message);
                }
            }
            return bRetour;
        }

        /// <summary>
        /// Ajoute un chemin relatif au chemin %LocalAppData% de l'utilisateur courant
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetLocalAppDataPath(string sRelPath)
        {
            return (Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + sRelPath).Replace("file:///", string.Empty);
        }

        /// <summary>
        /// Récupère le chemin du répertoire Program Files (x86) en dependant si c'est un Systeme 64 bits ou pas
        /// </summary>
        public static string GetProgramFilesX86Path()
        {
            // On a 64-bit OS this returns the "Program Files (x86)" folder. On a 32-bit OS it
            // returns the single Program Files folder, where 32-bit programs live there.
            return Environment.GetFolderPath(Environment.Is64BitOperatingSystem ? Environment.SpecialFolder.ProgramFilesX86 : Environment.SpecialFolder.ProgramFiles);
        }

        /// <summary>
        /// Démarre un process de manière securiser (voir process.StartInfo.UseShellExecute)
        /// </summary>
        /// <param name="sProcessPath"></param>
        /// <param name="sArguments"></param>
        /// <param name="sWorkingDir"></param>
        /// <returns></returns>
        public static bool SafeStartProcess(string sProcessPath, string sWorkingDir, string sArguments,
                                                        EventHandler fExitHandler, bool bWait = false, int nWaitMax = 120000, bool bUserShellExec = true, bool bRunAs = false, string sUser = null, string sPass = null, DataReceivedEventHandler fStandardOutput = null, int[] aAcceptedErrorCode = null, StringBuilder oException = null, bool bIsSystemCmd = false)
        {
            // Stays false on every early exit. A successful Start sets it, and when bWait is true
            // the exit-code check below replaces it.
            bool bRetour = false;

            try
            {
                // An empty path returns false without throwing. oException is an optional buffer
                // that every failure branch appends its reason to.
                if (string.IsNullOrWhiteSpace(sProcessPath))
                {
                    if (oException != null)
                    {
                        oException.Append("Process path is Empty");
                    }

                    return bRetour;
                }
                Process oProc = new Process();

                if (fExitHandler != null)
                {
                    oProc.Exited += fExitHandler;
                }
                // Redirecting output requires UseShellExecute to be false, so callers must also
                // pass bUserShellExec false. Otherwise Start throws InvalidOperationException,
                // which the outer catch turns into false.
                if (fStandardOutput != null)
                {
                    oProc.StartInfo.CreateNoWindow = true;
                    oProc.StartInfo.RedirectStandardOutput = true;
                    oProc.OutputDataReceived += fStandardOutput;
                }


                oProc.StartInfo.UseShellExecute = bUserShellExec;
                // With shell execute and no working directory, the executable's own folder is
                // used. URLs are excluded from this because they have no folder to take.
                if (bUserShellExec)
                {
                    if (string.IsNullOrWhiteSpace(sWorkingDir) && !sProcessPath.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
                    {
                        FileInfo oFileInfo = new FileInfo(sProcessPath);
                        oProc.StartInfo.WorkingDirectory = oFileInfo.Directory.FullName;
                    }
                    else
                    {
                        oProc.StartInfo.WorkingDirectory = sWorkingDir;
                    }
                }
                else
                {
                    // Without shell execute, the working directory stays empty unless one is
                    // given.
                    if (!string.IsNullOrWhiteSpace(sWorkingDir))
                    {
                        oProc.StartInfo.WorkingDirectory = sWorkingDir;
                    }
                }

                oProc.EnableRaisingEvents = true;
                oProc.StartInfo.FileName = sProcessPath;
                oProc.StartInfo.Arguments = sArguments; //   Pour utiliser la ligne de commande

                // Runs the process under a local account, since "." means this machine. The
                // password is copied char by char into a SecureString. A null sPass throws at
                // Length and ends in the outer catch. Credentials also require bUserShellExec to
                // be false, or Start throws.
                if (bRunAs)
                {
                    oProc.StartInfo.Domain = ".";
                    oProc.StartInfo.UserName = sUser;

                    SecureString ssPwd = new SecureString();

                    string sPassword = sPass;
                    for (int i = 0; i < sPassword.Length; i++)
                    {
                        var c = sPassword[i];
                        ssPwd.AppendChar(c);
                    }

                    oProc.StartInfo.Password = ssPwd;
                }

                // System commands and URLs start without a file check. Any other path must exist
                // as a file: Path.Combine returns a rooted sProcessPath unchanged, while a
                // relative one is resolved against the working directory, or against the current
                // directory when that is empty.
                if (bIsSystemCmd || sProcessPath.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
                {
                    bRetour = oProc.Start();

                }
                else if (File.Exists(Path.Combine(oProc.StartInfo.WorkingDirectory, sProcessPath)))
                {
                    bRetour = oProc.Start();
                }
                else
                {
                    if (oException != null)
                    {
                        oException.Append(string.Format("File {0} not found", Path.Combine(oProc.StartInfo.WorkingDirectory, sProcessPath)));
                    }

                    return false;
                }

                // Asynchronous reading can only begin after Start. Each output line then reaches
                // fStandardOutput on a thread-pool thread.
                if (fStandardOutput != null)
                {
                    oProc.BeginOutputReadLine();
                }

                // When bWait is false, the result is just whether Start succeeded; the exit code
                // is ignored and any Exited handler fires later.
                if (bWait)
                {
                    // On timeout, a responding process is asked to close its main window and given
                    // 2 s to exit. If that fails, or the process is not responding, it is killed,
                    // output reading is cancelled and false is returned.
                    if (!oProc.WaitForExit(nWaitMax))
                    {
                        if (oProc.Responding)
                        {
                            if (oProc.CloseMainWindow() && oProc.WaitForExit(2000))
                            {
                                //DO NOTHING
                            }
                            else
                            {
                                if (oException != null)
                                {
                                    oException.Append(string.Format("Process {0} not respond during closing", Path.Combine(oProc.StartInfo.WorkingDirectory, sProcessPath)));
                                }
                                oProc.Kill();

                                if (fStandardOutput != null)
                                {
                                    oProc.CancelOutputRead();
                                }
                                return false;
                            }
                        }
                        else
                        {
                            if (oException != null)
                            {
                                oException.Append(string.Format("Process {0} not responding", Path.Combine(oProc.StartInfo.WorkingDirectory, sProcessPath)));
                            }
                            oProc.Kill();

                            if (fStandardOutput != null)
                            {
                                oProc.CancelOutputRead();
                            }
                            return false;
                        }
                    }
                    else
                    {
                        // WaitForExit with a timeout can return before the redirected output has
                        // been fully delivered. The parameterless call also waits for the output
                        // stream to end, so every line reaches the handler before the exit code is
                        // read.
                        if (fStandardOutput != null)
                        {
                            oProc.WaitForExit();
                        }
                    }

                    // Exit code 0 gives true. Any other code gives true only if it is listed in
                    // aAcceptedErrorCode: with {1, 2}, exit 2 returns true and exit 5 returns
                    // false.
                    if (WaitProcessCompletelyExited(oProc))
                    {
                        bRetour = oProc.ExitCode == 0;
                        if (!bRetour && aAcceptedErrorCode != null)
                        {
                            foreach (int nCode in aAcceptedErrorCode)
                            {
                                if (oProc.ExitCode == nCode)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (oException != null)
                        {
                            oException.Append(string.Format("Process {0} can't access to Exit Code: InvalidOperationException", Path.Combine(oProc.StartInfo.WorkingDirectory, sProcessPath)));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (oException != null)
                {
                    // Every exception, including bad credentials or a malformed path, ends here
                    // with false and its full text in oException.
                    oException.Append(string.Format("Can't execute {0} exeption: {1}", sProcessPath, ex));
                }
                bRetour = false;
            }

            return bRetour;
        }

        /// <summary>
        /// Polls HasExited up to 5 times, 5 ms apart, giving about 25 ms of grace before ExitCode
        /// is read, since reading it earlier throws. A null process returns false.
        /// </summary>
        public static bool WaitProcessCompletelyExited(Process oProcess)
        {
            int nPt = 5;

            while (oProcess != null && !oProcess.HasExited && nPt > 0)
            {
                nPt--;
                Thread.Sleep(5);
            }

            return (oProcess != null && oProcess.HasExited);
        }

        /// <summary>
        /// Defaults: no exit handler, no waiting, a 120 s limit that goes unused without waiting,
        /// and shell execute.
        /// </summary>
        public static bool SafeStartProcess(string sProcessPath, string sWorkingDir, string sArguments)
        {
            return SafeStartProcess(sProcessPath, sWorkingDir, sArguments, null, false, 120000, true);
        }

        public static bool SafeStartProcess(string sProcessPath, string sWorkingDir)
        {
            return SafeStartProcess(sProcessPath, sWorkingDir, null);
        }

        public static bool SafeStartProcess(string sProcessPath)
        {
            return SafeStartProcess(sProcessPath, null, null);
        }

        /// <summary>
        /// Retourne la version stockée dans le fichier informationVersion
        /// </summary>
        /// <param name="assemblyPath"></param>
        /// <returns></returns>
        public static string GetInfoVersion(string sAssemblyPath)
        {
            string sRetour = "Unavailable";

            if (File.Exists(sAssemblyPath))
            {
                FileVersionInfo oFileInfo = FileVersionInfo.GetVersionInfo(sAssemblyPath);
                if (oFileInfo.FileVersion == null)
                {
                    sRetour = "1.0.0";
                }
                else
                {
                    sRetour = string.Format("{0}.{1}.{2}", oFileInfo.FileMajorPart, oFileInfo.FileMinorPart, oFileInfo.FileBuildPart);
                }
            }

            return sRetour;
        }

        /// <summary>
        /// Ajoute un remplace les dernières valeurs qui peuvent valoir 0
        /// </summary>
        /// <param name="oFileInfo"></param>
        /// <returns></returns>
        public static string GetCorrectedFileInfoVersion(string sFilePath)
        {
            // Returns null for a missing file, unlike GetInfoVersion.
            if (File.Exists(sFilePath))
            {
                return GetCorrectedFileInfoVersion(FileVersionInfo.GetVersionInfo(sFilePath));
            }

            return null;
        }

        /// <summary>
        /// Ajoute un remplace les dernières valeurs qui peuvent valoir 0
        /// </summary>
        /// <param name="oFileInfo"></param>
        /// <returns></returns>
        public static string GetCorrectedFileInfoVersion(FileVersionInfo oFileInfo)
        {
            if (string.IsNullOrWhiteSpace(oFileInfo.FileVersion) || oFileInfo.FileVersion.Contains(","))
            {
                // Ugly Fix for the moment. FileVersion comes with 4 numbers separated with comma
                return string.Format("{0}.{1}.{2}.{3}", oFileInfo.FileMajorPart, oFileInfo.FileMinorPart, oFileInfo.FileBuildPart, oFileInfo.FilePrivatePart);
            }

            return oFileInfo.FileVersion;
        }

        /// <summary>
        /// Ajoute un remplace les dernières valeurs qui peuvent valoir 0
        /// </summary>
        /// <param name="oFileInfo"></param>
        /// <returns></returns>
        public static string GetCorrectedProductInfoVersion(string sFilePath)
        {
            if (File.Exists(sFilePath))
            {
                return GetCorrectedProductInfoVersion(FileVersionInfo.GetVersionInfo(sFilePath));
            }

            return null;
        }

        /// <summary>
        /// Ajoute un remplace les dernières valeurs qui peuvent valoir 0
        /// </summary>
        /// <param name="oFileInfo"></param>
        /// <returns></returns>
        public static string GetCorrectedProductInfoVersion(FileVersionInfo oFileInfo)
        {
            // Same rule as the file version, applied to the product fields: an empty or
            // comma-separated ProductVersion is rebuilt from ProductMajorPart through
            // ProductPrivatePart.
            if (string.IsNullOrWhiteSpace(oFileInfo.ProductVersion) || oFileInfo.ProductVersion.Contains(","))
            {
                // Ugly Fix for the moment. FileVersion comes with 4 numbers separated with comma
                return string.Format("{0}.{1}.{2}.{3}", oFileInfo.ProductMajorPart, oFileInfo.ProductMinorPart, oFileInfo.ProductBuildPart, oFileInfo.ProductPrivatePart);
            }

            return oFileInfo.ProductVersion;
        }

        /// <summary>
        /// Vérifie si un service est demarré
        /// </summary>
        /// <param name="sServiceName"></param>
        /// <returns></returns>
        public static bool IsServiceRunning(string sServiceName)
        {
            // Compares process names, not service status, exactly and case-sensitively, without
            // ".exe". It scans every process rather than stopping at the first match.
            bool bRetour = false;

            foreach (Process oProcess in Process.GetProcesses())
            {
                if (oProcess.ProcessName == sServiceName)
                {
                    bRetour = true;
                }
            }

            return bRetour;
        }

        /// <summary>
        /// Récupération de l'adresse MAC
        /// </summary>
        /// <returns></returns>
        public static string GetMACAddress()
        {
            string sRetour = string.Empty;

            // Takes the first IP-enabled adapter in WMI's enumeration order and strips its colons,
            // leaving 12 hex digits. It returns an empty string when no adapter is IP-enabled.
            using (ManagementClass oManagementClass = new ManagementClass("Win32_NetworkAdapterConfiguration"))
            {
                foreach (ManagementObject oManagementObject in oManagementClass.GetInstances())
                {
                    if ((bool)oManagementObject["IPEnabled"] == true)
                    {
                        sRetour = oManagementObject["MacAddress"].ToString();
                        sRetour = sRetour.Replace(":", string.Empty);
                        break;
                    }
                }
            }

            return sRetour;
        }

        /// <summary>
        /// Retourne le nom de l'utilisateur connecté
        /// </summary>
        /// <returns></returns>
        public static string GetLocallyLoggedUser()
        {
            // WMI leaves UserName null when nobody is logged on interactively, which yields an
            // empty string. Only the first Win32_ComputerSystem instance is read.
            string sRetour = string.Empty;

            using (ManagementClass oManagementClass = new ManagementClass("Win32_ComputerSystem"))
            {
                foreach (ManagementObject oManagementObject in oManagementClass.GetInstances())
                {
                    sRetour = oManagementObject["UserName"]?.ToString() ?? string.Empty;
                    break;
                }
            }

            return sRetour.Trim();
        }

        /// <summary>
        /// Vérifie si un utilisateur existe
        /// </summary>
        /// <param name="sAccount"></param>
        /// <returns></returns>
        public static bool CheckUserExist(string sAccount)
        {
            // The machine context searches only local SAM accounts on this computer, not domain
            // accounts.
            using (PrincipalContext pc = new PrincipalContext(ContextType.Machine))
            {
                return UserPrincipal.FindByIdentity(pc, IdentityType.SamAccountName, sAccount) != null;
            }
        }

        /// <summary>
        /// Permet de changer le fond d'écran
        /// </summary>
        /// <param name="path"></param>
        /// <param name="style"></param>
        public static void SetWallpaper(string sPath, Style style)
        {
            // A missing file throws a plain Exception in both overloads instead of returning a
            // status.
            if (File.Exists(sPath))
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop", true);

                // The values are written as strings: Stretched writes 2 and 0, Centered writes 1
                // and 0, and Tiled writes 1 and 1 for WallpaperStyle and TileWallpaper.
                if (style == Style.Stretched)
                {
                    key.SetValue(@"WallpaperStyle", 2.ToString());
                    key.SetValue(@"TileWallpaper", 0.ToString());
                }

                if (style == Style.Centered)
                {
                    key.SetValue(@"WallpaperStyle", 1.ToString());
                    key.SetValue(@"TileWallpaper", 0.ToString());
                }

                if (style == Style.Tiled)
                {
                    key.SetValue(@"WallpaperStyle", 1.ToString());
                    key.SetValue(@"TileWallpaper", 1.ToString());
                }

                // The style values must be written before this call, because it applies the
                // wallpaper immediately and, with both flags, persists it and broadcasts the
                // change.
                SystemParametersInfo(SPI_SETDESKWALLPAPER,
                    0,
                    sPath,
                    SPIF_UPDATEINIFILE | SPIF_SENDWININICHANGE);
            }
            else
            {
                throw new Exception(string.Format("File not found: {0}", sPath));
            }

        }

        /// <summary>
        /// Permet de changer le fond d'écran d'un autre utilistateur (un peu ugly)
        /// </summary>
        /// <param name="path"></param>
        /// <param name="style"></param>
        /// <param name="sUser"></param>
        public static void SetWallpaper(string sPath, Style style, string sUser)
        {
            if (File.Exists(sPath))
            {
                // All user theme store in %appdata%/Roaming/Microsoft/Windows/Themes (no matter the wallpaper style)
                string sThemesDir = string.Format(@"C:\Users\{0}\AppData\Roaming\Microsoft\Windows\Themes", sUser);
                // An existing themes folder is emptied through FileUtils.SafeEmptyFolder before
                // the new files are written; a missing one is created.
                if (!Directory.Exists(sThemesDir))
                {
                    Directory.CreateDirectory(sThemesDir);
                }
                else
                {
                    FileUtils.SafeEmptyFolder(sThemesDir);
                }

                // Creates an empty slideshow.ini. Dispose closes the file handle at once so the
                // file is not left locked.
                File.Create(Path.Combine(sThemesDir, "slideshow.ini")).Dispose();

                // The image is loaded in any format GDI+ can decode and re-encoded as JPEG under
                // the fixed name TranscodedWallpaper.jpg.
                Bitmap oBmp = new Bitmap(sPath);

                oBmp.Save(Path.Combine(sThemesDir, "TranscodedWallpaper.jpg"), ImageFormat.Jpeg);
                oBmp.Dispose();
            }
            else
            {
                throw new Exception(string.Format("File not found: {0}", sPath));
            }
        }

        /// <summary>
        /// Retourne le nom d'OS
        /// </summary>
        /// <returns></returns>
        public static string GetOsFriendlyName()
        {
            string sRetour = string.Empty;

            // Reads only the first Caption returned; it returns an empty string if the query
            // yields nothing.
            ManagementObjectSearcher oMos = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");

            foreach (ManagementObject oManObj in oMos.Get().Cast<ManagementObject>())
            {
                sRetour = oManObj["Caption"].ToString();
                break;
            }

            return sRetour;
        }

        /// <summary>
        /// Retourne un indique que la session courante est lancée en admin
        /// </summary>
        /// <returns></returns>
        public static bool IsRunningAsAdmin()
        {
            // Checks the current token, so under UAC an administrator running without elevation
            // gets false.
            return new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent()).IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }

        public static bool IsDatabaseLocal(string sConnectionString)
        {
            try
            {
                // A malformed connection string throws and returns false. Otherwise only prefixes
                // are tested: ".\SQLEXPRESS" and "localhost,1433" give true, while "(local)" or a
                // machine name give false.
                string sDataSource = new System.Data.SqlClient.SqlConnectionStringBuilder(sConnectionString).DataSource.Trim();

                if (sDataSource.StartsWith("."))
                {
                    return true;
                }

                if (sDataSource.StartsWith("127.0.0.1"))
                {
                    return true;
                }

                if (sDataSource.StartsWith("localhost", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Lance un reboot
        /// </summary>
        /// <param name="nWaitS"></param>
        public static void Reboot(int nWaitS = 10, string sEventLogMessage = null)
        {
            // Source : https://technet.microsoft.com/en-us/library/cc771525.aspx
            // -f forces close running applications
            // -t XX where XX = the force time in seconds

            Process.Start("shutdown", string.Format("-r -f -t {0} {1}", nWaitS.ToString("00"), string.IsNullOrWhiteSpace(sEventLogMessage) ? "" : string.Format("/c \"{0}\"", sEventLogMessage.Replace("\"", "'"))));
        }

        /// <summary>
        /// Strips surrounding quotes, converts a local path or file URI through Uri, expands it to
        /// a full path, trims trailing separators and uppercases it, so "\"c:\Temp\Dir\\\"" becomes
        /// "C:\TEMP\DIR". A relative path makes Uri throw UriFormatException.
        /// </summary>
        public static string NormalizePath(string sPath)
        {
            return Path.GetFullPath(new Uri(sPath.Trim('\"')).LocalPath)
                       .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                       .ToUpperInvariant();
        }

        /// <summary>
        /// Kindly provided by https://learn.microsoft.com/en-us/windows-hardware/manufacture/desktop/boot-and-uefi?view=windows-11
        /// </summary>
        /// <returns></returns>
        public static bool? IsSecureBoot()
        {
            try
            {
                StringBuilder oValue = new StringBuilder();
                DataReceivedEventHandler oCatchResult = (sender, e) =>
                {
                    oValue.AppendLine(e.Data);
                };

                // Runs PowerShell's Confirm-SecureBootUEFI without shell execute, capturing its
                // standard output and waiting up to 120 s. A failed start or a non-zero exit code
                // returns null.
                if (!SafeStartProcess(Environment.ExpandEnvironmentVariables(@"%SystemRoot%\system32\WindowsPowerShell\v1.0\powershell.exe"), "", "Confirm-SecureBootUEFI", null, true, 120000, false, false, null, null, oCatchResult))
                {
                    return null;
                }

                // The captured text, such as "True" followed by line breaks, is parsed by
                // bool.Parse, which ignores surrounding whitespace. Any non-boolean output throws
                // and returns null.
                return bool.Parse(oValue.ToString());
            }
            catch (Exception)
            {
                // DO NOTHING
            }

            return null;
        }

        /// <summary>
        /// Retry an action in an harsh way...
        /// </summary>
        /// <param name="oAction"></param>
        /// <param name="nMaxRetries"></param>
        /// <param name="nInitialDelayMs"></param>
        public static void RetryPolicy(Action oAction, StringBuilder oErrorSb, int nMaxRetries = 5, int nInitialDelayMs = 1000)
        {
            // After failed attempt n the loop sleeps nInitialDelayMs times 2^(n-1). With the
            // defaults that is 1000, 2000, 4000 and 8000 ms, and the fifth failure throws,
            // wrapping the last exception. A success breaks out at once, and with nMaxRetries of 0
            // or less the action never runs.
            int nRetryCount = 0;
            while (nRetryCount < nMaxRetries)
            {
                try
                {
                    oAction();
                    break;
                }
                catch (Exception ex)
                {
                    nRetryCount++;
                    if (nRetryCount >= nMaxRetries)
                    {
                        throw new Exception(string.Format("Action failed after {0} attempts", nMaxRetries), ex);
                    }

                    Thread.Sleep(nInitialDelayMs * (int)Math.Pow(2, nRetryCount - 1));
                }
            }
        }
    }
}
