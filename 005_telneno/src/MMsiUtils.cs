/*
 * Finds an installed product's folder, version and uninstall command from its product name.
 * Installer (MSI) data is tried first. GetProductCode picks the first product whose installed name
 * contains the given text, and the component scan then looks for a locally installed component of
 * that product whose folder holds the wanted executable. If that gives nothing, the Uninstall
 * registry entries whose DisplayName contains the name supply InstallLocation, UninstallString or
 * DisplayVersion, searching the native view and then Wow6432Node on 64-bit systems. Name matching
 * is case-sensitive on the MSI side and case-insensitive on the registry side.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace telneno
{
    public class MMsiUtils
    {
        public enum INSTALLSTATE
        {
            INSTALLSTATE_NOTUSED = -7,  // component disabled
            INSTALLSTATE_BADCONFIG = -6,  // configuration data corrupt
            INSTALLSTATE_INCOMPLETE = -5,  // installation suspended or in progress
            INSTALLSTATE_SOURCEABSENT = -4,  // run from source, source is unavailable
            INSTALLSTATE_MOREDATA = -3,  // return buffer overflow
            INSTALLSTATE_INVALIDARG = -2,  // invalid function argument
            INSTALLSTATE_UNKNOWN = -1,  // unrecognized product or feature
            INSTALLSTATE_BROKEN = 0,  // broken
            INSTALLSTATE_ADVERTISED = 1,  // advertised feature
            INSTALLSTATE_REMOVED = 1,  // component being removed (action state, not settable)
            INSTALLSTATE_ABSENT = 2,  // uninstalled (or action state absent but clients remain)
            INSTALLSTATE_LOCAL = 3,  // installed on local drive
            INSTALLSTATE_SOURCE = 4,  // run from source, CD or net
            INSTALLSTATE_DEFAULT = 5  // use default, local or source
        }

        private enum MSI_ERROR
        {
            ERROR_SUCCESS = 0,
            ERROR_MORE_DATA = 234,
            ERROR_NO_MORE_ITEMS = 259,
            ERROR_INVALID_PARAMETER = 87,
            ERROR_BAD_CONFIGURATION = 1610
        };

        [DllImport(@"msi.dll", SetLastError = true)]
        static extern int MsiEnumProducts(int iProductIndex, StringBuilder lpProductBuf);

        [DllImport(@"msi.dll", SetLastError = true)]
        static extern int MsiEnumComponents(int iComponentIndex, StringBuilder lpComponentBuf);

        [DllImport(@"msi.dll", CharSet = CharSet.Unicode)]
        static extern int MsiGetProductInfo(string product, string property, [Out] StringBuilder valueBuf, ref uint len);

        [DllImport(@"msi.dll", CharSet = CharSet.Unicode)]
        static extern int MsiGetProductCode(string component, [Out] StringBuilder lpProductBuf);

        [DllImport(@"msi.dll", CharSet = CharSet.Unicode)]
        static extern int MsiGetComponentPath(string szProduct, string szComponent, [Out] StringBuilder lpPathBuf, ref uint pcchBuf);

        private const string PROPERTY_INSTALLED_PRODUCT_NAME = "InstalledProductName";
        private const string PROPERTY_INSTALLED_PRODUCT_VERSIONSTRING = "VersionString";

        /// <summary>
        /// A product or component code written as a braced GUID string is 38 characters long, and
        /// the extra one leaves room for the terminating null.
        /// </summary>
        private const int GUID_LEN = 39;

        /// <summary>
        /// Returns the folder from GetMsiInstallPath joined with sToolExecName, or an empty string
        /// when no existing folder was found; this method does not check the file again.
        /// </summary>
        public static string GetMsiInstallExe(string sToolProductName, string sToolExecName)
        {
            string sAssistInstallPath = GetMsiInstallPath(sToolProductName, sToolExecName);

            if (!string.IsNullOrWhiteSpace(sAssistInstallPath) && Directory.Exists(sAssistInstallPath))
            {
                return Path.Combine(sAssistInstallPath, sToolExecName);
            }

            return "";
        }

        public static string GetMsiInstallPath(string sProductName, string sExecName)
        {
            uint iLength = 512;
            int i = 0;

            StringBuilder lComponentValue = new StringBuilder(GUID_LEN);
            StringBuilder lProductValue = new StringBuilder(GUID_LEN);
            StringBuilder oBuf = new StringBuilder((int)iLength);
            string sValue = string.Empty;

            //首先根据产品名获取产品代码
            string sProductCode = GetProductCode(sProductName);
            if (!string.IsNullOrEmpty(sProductCode))
            {
                // MsiEnumComponents takes a running index starting at 0 and returns nonzero once
                // it passes the last component, which ends the scan. An empty product code skips
                // the scan entirely and goes straight to the registry fallback.
                while (MsiEnumComponents(i, lComponentValue) == 0)
                {
                    // This is reset for each component because the previous call shrank it to that
                    // path's length, and a smaller value would understate the buffer for a longer
                    // path.
                    iLength = 512;

                    if (MsiGetProductCode(lComponentValue.ToString(), lProductValue) == 0)
                    {
                        // This substring test against the code found by name lets only components
                        // owned by that product go on to the path lookup.
                        if (lProductValue.ToString().Contains(sProductCode))
                        {
                            // Only INSTALLSTATE_LOCAL (3) counts; components that run from source
                            // (4), are absent (2) or are in any other state are passed over.
                            if (MsiGetComponentPath(lProductValue.ToString(), lComponentValue.ToString(), oBuf, ref iLength) == (int)INSTALLSTATE.INSTALLSTATE_LOCAL)
                            {
                                // The returned path is the component's key file, so its directory
                                // is the candidate folder: C:\Apps\Tool\tool.dll gives
                                // C:\Apps\Tool. GetDirectoryName returns null for a root path.
                                sValue = Path.GetDirectoryName(oBuf.ToString());
                                if (sValue != null && File.Exists(Path.Combine(sValue, sExecName)))
                                {
                                    break;
                                }
                                // Cleared so that a folder without the executable is not returned
                                // when the enumeration later runs out, which would also skip the
                                // registry fallback.
                                sValue = string.Empty;
                            }
                        }
                    }
                    i++;
                }
            }

            if (string.IsNullOrWhiteSpace(sValue))
            {
                return FindInstallPathByDisplayName(sProductName, sExecName);
            }

            return sValue;
        }

        /// <summary>
        /// Prefers the MSI VersionString of the first product whose name contains sProductName,
        /// then falls back to the first Uninstall entry that has a DisplayVersion; returns an empty
        /// string when neither gives one.
        /// </summary>
        public static string GetMsiProductVersion(string sProductName)
        {
            string sProductCode = GetProductCode(sProductName);
            string sVersion = string.Empty;

            if (!string.IsNullOrEmpty(sProductCode))
            {
                uint iLength = 512;
                StringBuilder oBuf = new StringBuilder((int)iLength);

                if (MsiGetProductInfo(sProductCode, PROPERTY_INSTALLED_PRODUCT_VERSIONSTRING, oBuf, ref iLength) == 0)
                {
                    return oBuf.ToString();
                }
            }

            // This runs only after the MSI lookup failed, because success returns above. A key
            // whose value cannot be read is skipped by the empty catch.
            if (string.IsNullOrWhiteSpace(sVersion))
            {
                //再通过注册表遍历去获取
                foreach (RegistryKey key in GetRegKeyByDisplayName(sProductName))
                {
                    try
                    {
                        object oValue = key.GetValue("DisplayVersion");
                        if (oValue != null)
                        {
                            sVersion = oValue.ToString();
                            break;
                        }
                    }
                    catch { }
                }
            }
            return sVersion;
        }

        /// <summary>
        /// Returns null rather than an empty string when no matching Uninstall entry has an
        /// UninstallString.
        /// </summary>
        public static string GetMsiUninstallString(string sProductName)
        {
            string sValue = null;

            foreach (RegistryKey key in GetRegKeyByDisplayName(sProductName))
            {
                try
                {
                    object oValue = key.GetValue("UninstallString");
                    if (oValue != null)
                    {
                        sValue = oValue.ToString();
                        break;
                    }
                }
                catch { }
            }

            return sValue;
        }

        /// <summary>
        /// Enumerates installed products by index and returns the code of the first whose
        /// InstalledProductName contains sProductName. An empty search text matches the first
        /// product with a readable name.
        /// </summary>
        private static string GetProductCode(string sProductName)
        {
            uint iLength = 512;
            int i = 0;

            StringBuilder stringBuilderProductValue = new StringBuilder(GUID_LEN);
            bool bFlag = false;
            while (MsiEnumProducts(i, stringBuilderProductValue) == 0)
            {
                // MsiGetProductInfo writes the name length back into iLength, so iLength is
                // restored to the buffer size before each call.
                iLength = 512;
                StringBuilder oProductName = new StringBuilder((int)iLength);
                if (MsiGetProductInfo(stringBuilderProductValue.ToString(), PROPERTY_INSTALLED_PRODUCT_NAME, oProductName, ref iLength) == 0)
                {
                    if (oProductName.ToString().Contains(sProductName))
                    {
                        bFlag = true;
                        break;
                    }
                }
                i++;
            }
            if (bFlag)
            {
                // The loop broke before the next MsiEnumProducts call, so the buffer still holds
                // the matched product's code.
                return stringBuilderProductValue.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Walks the matching Uninstall entries in order and returns the first folder shown to hold
        /// a file matching sToolExecName, or an empty string.
        /// </summary>
        private static string FindInstallPathByDisplayName(string sToolProductName, string sToolExecName)
        {
            foreach (RegistryKey oRegKey in GetRegKeyByDisplayName(sToolProductName))
            {
                try
                {
                    //先尝试获取InstallLocation
                    object oValue = oRegKey.GetValue("InstallLocation");

                    // When InstallLocation exists but lacks the tool, this key's UninstallString
                    // is not tried and the loop moves on to the next key.
                    if (oValue != null)
                    {
                        string sInstallPath = oValue.ToString();

                        // MoveNext on the lazy enumeration checks for a single match without
                        // listing the whole folder. sToolExecName is used as a search pattern, so
                        // any wildcards in it also match.
                        if (Directory.Exists(sInstallPath) && Directory.EnumerateFiles(sInstallPath, sToolExecName).GetEnumerator().MoveNext())
                        {
                            return sInstallPath;
                        }
                    }
                    else
                    {
                        //如果无InstallLocation，尝试根据卸载路径去获取
                        oValue = oRegKey.GetValue("UninstallString");

                        if (oValue != null)
                        {
                            //需要去除卸载路径的所有双引号
                            string sUninsatallFile = oValue.ToString().Replace("\"", "");

                            // An UninstallString that carries arguments, such as an msiexec
                            // command line, is not an existing file and so yields nothing.
                            if (File.Exists(sUninsatallFile))
                            {
                                // The uninstaller's own folder is checked first, then each of its
                                // immediate subfolders; deeper levels are not searched.
                                string sUninsatallPath = new FileInfo(sUninsatallFile).Directory.FullName;
                                if (Directory.Exists(sUninsatallPath))
                                {
                                    //如果当前目录存在，在当前目录寻找工具
                                    if (Directory.EnumerateFiles(sUninsatallPath, sToolExecName).GetEnumerator().MoveNext())
                                    {
                                        return sUninsatallPath;
                                    }
                                    else
                                    {
                                        //如果当前目录没有工具，就在子目录去寻找工具
                                        foreach (string sSDir in Directory.GetDirectories(sUninsatallPath))
                                        {
                                            if (Directory.EnumerateFiles(sSDir, sToolExecName).GetEnumerator().MoveNext())
                                            {
                                                return sSDir;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch { }
            }
            return string.Empty;
        }

        /// <summary>
        /// Lazily yields Uninstall subkeys whose DisplayName contains the name, first from the
        /// native view and then, on a 64-bit OS, from Wow6432Node. A caller that stops early leaves
        /// the remaining keys unopened.
        /// </summary>
        private static IEnumerable<RegistryKey> GetRegKeyByDisplayName(string sProductName)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall");
            var arrSubKeys = key.GetSubKeyNames();

            for (int i = 0; i < arrSubKeys.Length; i++)
            {
                RegistryKey oSubKey = key.OpenSubKey(arrSubKeys[i]);
                if (IsTargetedRegKey(oSubKey, sProductName))
                {
                    yield return oSubKey;
                }
            }

            if (Environment.Is64BitOperatingSystem)
            {
                key = Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall");
                arrSubKeys = key.GetSubKeyNames();

                for (int i = 0; i < arrSubKeys.Length; i++)
                {
                    RegistryKey oSubKey = key.OpenSubKey(arrSubKeys[i]);
                    if (IsTargetedRegKey(oSubKey, sProductName))
                    {
                        yield return oSubKey;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the DisplayVersion of the first matching Uninstall entry and replaces
        /// sProductName with that entry's full DisplayName, so "tool" becomes "My Tool 2.1". With
        /// no match it returns null and leaves sProductName as passed.
        /// </summary>
        public static string GetVersionByRegistry(ref string sProductName)
        {
            RegistryKey localMachine = Registry.LocalMachine;

            RegistryKey key = localMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
            var arrSubKeys = key.GetSubKeyNames();

            for (int i = 0; i < arrSubKeys.Length; i++)
            {
                RegistryKey oSubKey = key.OpenSubKey(arrSubKeys[i]);

                if (IsTargetedRegKey(oSubKey, sProductName))
                {
                    sProductName = GetRegistryValue(oSubKey, "DisplayName");
                    return GetRegistryValue(oSubKey, "DisplayVersion");
                }
            }

            if (Environment.Is64BitOperatingSystem)
            {
                key = localMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall");
                arrSubKeys = key.GetSubKeyNames();

                for (int i = 0; i < arrSubKeys.Length; i++)
                {
                    RegistryKey oSubKey = key.OpenSubKey(arrSubKeys[i]);

                    if (IsTargetedRegKey(oSubKey, sProductName))
                    {
                        sProductName = GetRegistryValue(oSubKey, "DisplayName");
                        return GetRegistryValue(oSubKey, "DisplayVersion");
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Case-insensitive substring match on DisplayName; a null subkey or a missing DisplayName
        /// gives false.
        /// </summary>
        private static bool IsTargetedRegKey(RegistryKey oSubKey, string sProductName)
        {
            try
            {
                string sValue = GetRegistryValue(oSubKey, "DisplayName");

                if (sValue != null && sValue.IndexOf(sProductName, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Returns the value's ToString form, or null when the value is absent or reading it
        /// throws.
        /// </summary>
        private static string GetRegistryValue(RegistryKey oSubKey, string sName)
        {
            try
            {
                object oValue = oSubKey.GetValue(sName);
                if (oValue != null)
                {
                    return oValue.ToString();
                }
            }
            catch { }
            return null;
        }
    }
}
