/* Un utilitaire qui contient n'importe quel fonction fourre tout
 */

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace telneno
{
    /// <summary>
    /// Holds only static helpers and no shared state, so the methods can be called independently
    /// and in any order; the only internal links are the short SafeStartProcess overloads
    /// forwarding to the full one, and the full one calling WaitProcessCompletelyExited.
    /// </summary>
    public class MUtils
    {
        /// <summary>
        /// Used by FindAndGiveProcessFocus with the main window handle of each matching process.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);


        /// <summary>
        /// Passed as the action code to SystemParametersInfo by SetWallpaper(string, Style), with
        /// the image path as its string parameter.
        /// </summary>
        private const int SPI_SETDESKWALLPAPER = 20;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SystemParametersInfo(
            int uAction, int uParam, string lpvParam, int fuWinIni);

        /// <summary>
        /// OR-ed together in SetWallpaper so the new wallpaper is saved to the user profile and the
        /// change is broadcast to running windows.
        /// </summary>
        private const int SPIF_UPDATEINIFILE = 0x001;
        private const int SPIF_SENDWININICHANGE = 0x002;

        /// <summary>
        /// Chooses which WallpaperStyle and TileWallpaper pair SetWallpaper(string, Style) writes.
        /// </summary>
        public enum Style
        {
            Tiled,
            Centered,
            Stretched
        }

        /// <summary>
        /// Scans every process and matches the path of its main module by case-sensitive substring,
        /// so "notepad" matches any path containing it. Each match calls SetForegroundWindow, so
        /// with several matches the result is that of the last one; with none the result is false.
        /// A Win32Exception, which reading MainModule can raise for processes this account cannot
        /// inspect, skips that process silently; any other exception goes to MError.Process and the
        /// scan continues.
        /// </summary>
        public static bool FindAndGiveProcessFocus(string sProcessPath)
        {
            var bRes = false;

            foreach (var process in Process.GetProcesses())
            {
                try
                {
                    if (process.MainModule == null)
                        continue;

                    if (process.MainModule.FileName.Contains(sProcessPath))
                    {
                        bRes = SetForegroundWindow(process.MainWindowHandle);
                    }


                }
                catch (Win32Exception)
                {
                }
                catch (Exception e)
                {
                    MError.Process(e, $"{e.Message}");
                }
            }

            return bRes;
        }

        public static string GetLocalAppDataPath(string sRelPath)
        {
            return (Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + sRelPath).Replace("file:///", string.Empty);
        }

        /// <summary>
        /// On a 64-bit system this returns the 32-bit Program Files folder; on a 32-bit system it
        /// returns the only Program Files folder.
        /// </summary>
        public static string GetProgramFilesX86Path()
        {
            return Environment.GetFolderPath(Environment.Is64BitOperatingSystem
                ? Environment.SpecialFolder.ProgramFilesX86
                : Environment.SpecialFolder.ProgramFiles);
        }

        /// <summary>
        /// Never throws: every failure returns false, and a reason is appended to oException when
        /// one is given. Without bWait the result is simply that of Process.Start. With bWait the
        /// process gets nWaitMax milliseconds (two minutes by default). If it runs longer it is
        /// asked to close or is killed, and the call returns false. When it exits in time, exit
        /// code 0, or any code listed in aAcceptedErrorCode, gives true.
        /// </summary>
        public static bool SafeStartProcess(string sProcessPath, string sWorkingDir, string sArguments, EventHandler fExitHandler, bool bWait = false, int nWaitMax = 120 * 1000, bool bUserShellExec = true, bool bRunAs = false, string sUser = null, string sPass = null, DataReceivedEventHandler fStandardOutput = null, int[] aAcceptedErrorCode = null, StringBuilder oException = null)
        {
            try
            {
                var bRes = false;
                if (string.IsNullOrWhiteSpace(sProcessPath))
                {
                    oException?.Append("Process path is Empty");
                    return bRes;
                }

                var process = new Process();
                if (fExitHandler != null)
                    process.Exited += fExitHandler;

                // Redirecting output requires UseShellExecute to be false, so callers passing
                // fStandardOutput must also pass bUserShellExec false; otherwise Start throws and
                // the outer catch returns false.
                if (fStandardOutput != null)
                {
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.OutputDataReceived += fStandardOutput;
                }

                process.StartInfo.UseShellExecute = bUserShellExec;

                // With shell execution and no working directory given, the executable's own folder
                // is used (a web address has none); without shell execution, the working directory
                // is set only when one is given.
                if (bUserShellExec)
                {
                    if (string.IsNullOrWhiteSpace(sWorkingDir) && !sProcessPath.StartsWith("http"))
                    {
                        var fileInfo = new FileInfo(sProcessPath);
                        process.StartInfo.WorkingDirectory = fileInfo.Directory.FullName;
                    }
                    else
                        process.StartInfo.WorkingDirectory = sWorkingDir;
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(sWorkingDir))
                        process.StartInfo.WorkingDirectory = sWorkingDir;
                }

                // Without EnableRaisingEvents the Exited event never fires, so fExitHandler would
                // not be called.
                process.EnableRaisingEvents = true;
                process.StartInfo.FileName = sProcessPath;
                process.StartInfo.Arguments = sArguments;

                // Runs under a local account (domain "."), with the password copied into a
                // SecureString one character at a time. Starting under another user name requires
                // UseShellExecute to be false.
                if (bRunAs)
                {
                    process.StartInfo.Domain = ".";
                    process.StartInfo.UserName = sUser;
                    var secureString = new SecureString();
                    foreach (var value in sPass)
                        secureString.AppendChar(value);
                    process.StartInfo.Password = secureString;
                }

                // Targets starting with "http" (including https) are handed straight to Start with
                // no file check.
                if (sProcessPath.StartsWith("http"))
                {
                    bRes = process.Start();
                }
                else
                {
                    // Path.Combine returns sProcessPath unchanged when it is absolute; a relative
                    // one is resolved against the working directory, for example "C:\Tools" and
                    // "app.exe" give "C:\Tools\app.exe". With an empty working directory the check
                    // is made relative to the current directory.
                    var fullProcessPath = Path.Combine(process.StartInfo.WorkingDirectory, sProcessPath);
                    if (!File.Exists(fullProcessPath))
                    {
                        oException?.Append($"File {fullProcessPath} not found");
                        return false;
                    }

                    bRes = process.Start();
                }


                // BeginOutputReadLine must come after Start; from then on lines arrive
                // asynchronously on fStandardOutput.
                if (fStandardOutput != null)
                    process.BeginOutputReadLine();
                if (bWait)
                {
                    if (!process.WaitForExit(nWaitMax))
                    {
                        // A process that still responds is asked to close its main window and
                        // given 2 seconds; a process that does not respond is killed at once. Both
                        // paths end in false.
                        if (process.Responding)
                        {
                            //la fermeture se fait juste aprés et lance l'event Exit du process
                            if (!process.CloseMainWindow() || !process.WaitForExit(2000))
                            {
                                oException?.Append($"Process {Path.Combine(process.StartInfo.WorkingDirectory, sProcessPath)} not respond during closing");
                                process.Kill();
                                if (fStandardOutput != null)
                                    process.CancelOutputRead();

                                return false;
                            }
                        }
                        else
                        {
                            oException?.Append($"Process {Path.Combine(process.StartInfo.WorkingDirectory, sProcessPath)} not responding");
                            process.Kill();
                            if (fStandardOutput != null)
                                process.CancelOutputRead();
                            return false;
                        }
                    }
                    //NOTE: hack d'appel tardif du handler de la méthode ErrorDataHandler avec la capture de la sortie standard
                    else if (fStandardOutput != null)
                    {
                        // After the timed wait succeeds, the parameterless WaitForExit also waits
                        // for redirected output to reach its end, so fStandardOutput has received
                        // every line before the exit code is read.
                        process.WaitForExit();
                    }

                    // Reading ExitCode throws until the process has fully exited, so it is read
                    // only once HasExited is confirmed.
                    if (WaitProcessCompletelyExited(process))
                    {
                        // Example: with aAcceptedErrorCode { 1, 2 }, exit code 2 returns true,
                        // while exit code 5 leaves the result false.
                        bRes = process.ExitCode == 0;
                        if (!bRes && aAcceptedErrorCode != null)
                        {
                            foreach (var a in aAcceptedErrorCode)
                            {
                                if (process.ExitCode == a)
                                    return true;
                            }
                        }

                    }
                    else
                    {
                        oException?.Append($"Process {Path.Combine(process.StartInfo.WorkingDirectory, sProcessPath)} can't access to Exit Code: InvalidOperationException");
                    }
                }

                return bRes;
            }
            catch (Exception e)
            {
                // The full exception text, including the stack trace, goes into oException.
                oException?.Append($"Can't execute {sProcessPath} exeption: {e}");
                return false;
            }
        }

        /// <summary>
        /// Polls HasExited at most five times, 5 ms apart, so the wait is about 25 ms at most; a
        /// null process gives false.
        /// </summary>
        public static bool WaitProcessCompletelyExited(Process oProcess)
        {
            var count = 5;
            while (oProcess != null && !oProcess.HasExited && count > 0)
            {
                count--;
                Thread.Sleep(5);
            }
            return oProcess != null && oProcess.HasExited;
        }

        /// <summary>
        /// Short overloads use the full defaults: no exit handler, no wait, shell execution, no
        /// alternate user and no output capture; with only a path, the working directory becomes
        /// the executable's folder.
        /// </summary>
        public static bool SafeStartProcess(string sProcessPath, string sWorkingDir, string sArguments)
        {
            return SafeStartProcess(sProcessPath, sWorkingDir, sArguments, (EventHandler)null);
        }

        public static bool SafeStartProcess(string sProcessPath, string sWorkingDir)
        {
            return SafeStartProcess(sProcessPath, sWorkingDir, null, null);
        }



        public static bool SafeStartProcess(string sProcessPath)
        {
            return SafeStartProcess(sProcessPath, null, null, null);
        }

        public static string GetInfoVersion(string sAssemblyPath)
        {
            var res = "Unavailable";
            if (File.Exists(sAssemblyPath))
            {
                var fv = FileVersionInfo.GetVersionInfo(sAssemblyPath);

                if (fv.FileVersion == null)
                {
                    res = "1.0.0";
                }
                else
                {
                    res = $"{fv.FileMajorPart}.{fv.FileMinorPart}.{fv.FileBuildPart}";
                }
            }

            return res;
        }

        /// <summary>
        /// Despite its name this checks process names, not services: it returns true if any running
        /// process name contains sServiceName (case-sensitive), and it scans the full list even
        /// after a match.
        /// </summary>
        public static bool IsServiceRunning(string sServiceName)
        {
            var bRes = false;
            foreach (var process in Process.GetProcesses())
            {
                if (process.ProcessName.Contains(sServiceName))
                    bRes = true;
            }

            return bRes;
        }

        /// <summary>
        /// Takes the first IP-enabled adapter in WMI's enumeration order and removes the colons, so
        /// "00:1A:2B:3C:4D:5E" becomes "001A2B3C4D5E"; with no such adapter the result is an empty
        /// string.
        /// </summary>
        public static string GetMACAddress()
        {
            var res = string.Empty;
            using (var mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
            {
                foreach (var instance in mc.GetInstances())
                {
                    if ((bool)instance["IPEnabled"])
                    {
                        res = instance["MacAddress"].ToString();
                        res = res.Replace(":", string.Empty);
                        break;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Win32_ComputerSystem has a single instance; its UserName is read and trimmed, and an
        /// empty string is returned if no instance is listed or no user is logged on.
        /// </summary>
        public static string GetLocallyLoggedUser()
        {
            var res = string.Empty;
            using (var mc = new ManagementClass("Win32_ComputerSystem"))
            {
                foreach (var o in mc.GetInstances())
                {
                    var mo = (ManagementObject)o;
                    res = mo["UserName"]?.ToString() ?? string.Empty;
                    break;
                }
            }

            return res.Trim();
        }

        /// <summary>
        /// Searches only the local machine's own account store by SAM account name, so domain
        /// accounts are reported as absent.
        /// </summary>
        public static bool CheckUserExist(string sAccount)
        {
            bool bRes;
            using (var contextLocal = new System.DirectoryServices.AccountManagement.PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Machine))
            {
                bRes = System.DirectoryServices.AccountManagement.UserPrincipal.FindByIdentity(contextLocal,
                           System.DirectoryServices.AccountManagement.IdentityType.SamAccountName, sAccount) != null;
            }

            return bRes;
        }

        /// <summary>
        /// A missing file throws before anything is changed. The style values are stored as strings
        /// in the current user's desktop key first, so the SystemParametersInfo call that follows
        /// applies the image with the new style already in place.
        /// </summary>
        public static void SetWallpaper(string sPath, Style style)
        {
            if (File.Exists(sPath))
            {
                var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop", true);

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
                SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, sPath, SPIF_UPDATEINIFILE | SPIF_SENDWININICHANGE);
            }
            else
            {
                throw new Exception($"File not found: {sPath}");
            }
        }

        /// <summary>
        /// Writes files only; it touches neither the registry nor SystemParametersInfo. The user's
        /// Themes folder under C:\Users\sUser is created or emptied, an empty slideshow.ini is
        /// created, and the image is saved there as TranscodedWallpaper.jpg.
        /// </summary>
        public static void SetWallpaper(string sPath, Style style, string sUser)
        {
            if (File.Exists(sPath))
            {
                var wallpaperStylePath = $@"C:\Users\{sUser}\AppData\Roaming\Microsoft\Windows\Themes";
                if (!Directory.Exists(wallpaperStylePath))
                    Directory.CreateDirectory(wallpaperStylePath);
                else
                    FileUtils.SafeEmptyFolder(wallpaperStylePath);

                File.Create(Path.Combine(wallpaperStylePath, "slideshow.ini")).Dispose();


                // Bitmap decodes any format GDI+ reads, and Save always re-encodes it as JPEG;
                // disposing releases the lock on the source file.
                var bitmap = new Bitmap(sPath);
                bitmap.Save(Path.Combine(wallpaperStylePath, "TranscodedWallpaper.jpg"), ImageFormat.Jpeg);
                bitmap.Dispose();
            }
            else
            {
                throw new Exception($"File not found: {sPath}");
            }
        }

        /// <summary>
        /// Returns the Caption of the first operating-system instance, or an empty string if WMI
        /// lists none.
        /// </summary>
        public static string GetOsFriendlyName()
        {
            var res = string.Empty;
            const string sWmiQueryString = "SELECT Caption FROM Win32_OperatingSystem";

            var mos = new ManagementObjectSearcher(sWmiQueryString);
            foreach (var o in mos.Get())
            {
                var mo = (ManagementObject)o;
                res = mo["Caption"].ToString();
                break;
            }

            return res;
        }

        /// <summary>
        /// Checks whether the current process token is in the Administrators role; under UAC, an
        /// administrator running without elevation gets false.
        /// </summary>
        public static bool IsRunningAsAdmin()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static bool IsDatabaseLocal(string sConnectionString)
        {
            try
            {
                var connString = new System.Data.SqlClient.SqlConnectionStringBuilder(sConnectionString);

                var sHost = connString.DataSource.Trim();
                if (sHost.StartsWith("."))
                    return true;
                if (sHost.StartsWith("127.0.0.1"))
                    return true;
                if (sHost.StartsWith("localhost", StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Starts the shutdown tool with a forced restart and returns immediately without waiting.
        /// nWaitS is padded to two digits, so 5 gives "05" and 120 stays "120". Double quotes in
        /// the message become single quotes so the comment stays one argument.
        /// </summary>
        public static void Reboot(int nWaitS = 10, string sEventLogMessage = null)
        {
            var process = Process.Start("shutdown",
                $"-r -f -t {nWaitS.ToString("00")} {(string.IsNullOrWhiteSpace(sEventLogMessage) ? "" : $"/c \"{sEventLogMessage.Replace("\"", "'")}\"")}");
        }

        /// <summary>
        /// Builds a comparison key for paths: surrounding quotes are removed, Uri accepts either an
        /// absolute path or a file URI, and the result is made full, stripped of trailing
        /// separators and upper-cased. For example "c:\Temp\" becomes "C:\TEMP". A relative path
        /// makes the Uri constructor throw.
        /// </summary>
        public static string NormalizePath(string sPath)
        {
            return Path.GetFullPath(new Uri(sPath.Trim('"')).LocalPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                .ToUpperInvariant();
        }
    }
}
