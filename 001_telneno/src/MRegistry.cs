/*
 * Reads, tests and writes registry values, and collects identifiers and key paths of an installed
 * product by scanning the Windows Installer and Uninstall areas of the registry. The value lookups
 * open the key under the given hive first and, if the key or value is missing, retry under HKLM
 * with "Software" rewritten to the Wow6432Node path. The product search starts from a list of
 * lowercased names. Each Search method scans one registry area and, on a match, appends the
 * matching subkey's name, its brace-less copy and sometimes a package code to that same list, and
 * the key's full path to a second list. Later searches match against the grown list, so the call
 * order decides what each area can be matched by.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Text.RegularExpressions;

namespace telneno
{
    [SupportedOSPlatform("windows")]
    public static class MRegistry
    {
        /// <summary>
        /// The pattern is a regex matched without case, so every occurrence of "software" in a key
        /// path is replaced, e.g. Software\Vendor\App becomes SOFTWARE\Wow6432Node\Vendor\App.
        /// </summary>
        private const string SOFTWAREKEY = "Software";
        private const string WOW6432NODEKEY = @"SOFTWARE\Wow6432Node";
        private const string ROOT_INSTALLER_FOLDERS = @"";
        private const string USERDATA_INSTALLER = @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData";
        private const string FOLDERS_INSTALLER = @"Software\Microsoft\Windows\CurrentVersion\Installer\Folders";
        private const string CLASSES_INSTALLER_PRODUCTS = @"Software\Classes\Installer\Products";
        private const string CLASSES_INSTALLER_FEATURE = @"Software\Classes\Installer\Feature";
        private const string UNINSTALL = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string WOW6432UNINSTALL = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Returns null when the value is absent both here and in the HKLM Wow6432Node fallback;
        /// that fallback is under LocalMachine even for this CurrentUser lookup.
        /// </summary>
        public static object GetCurrentUserRegistryValue(string sRegKey, string sRegValue)
        {
            return GetRegistryValue(Registry.CurrentUser, sRegKey, sRegValue);
        }

        public static object GetLocalMachineRegistryValue(string sRegKey, string sRegValue)
        {
            return GetRegistryValue(Registry.LocalMachine, sRegKey, sRegValue);
        }

        public static object GetClassesRootRegistryValue(string sRegKey, string sRegValue)
        {
            return GetRegistryValue(Registry.ClassesRoot, sRegKey, sRegValue);
        }

        public static bool IsLocalMachineKeyExist(string sRegKey, string sRegValue, bool bCheckValue)
        {
            return IsRegKeyExist(Registry.LocalMachine, sRegKey, sRegValue, bCheckValue);
        }

        public static bool IsCurrentUserKeyExist(string sRegKey, string sRegValue, bool bCheckValue)
        {
            return IsRegKeyExist(Registry.CurrentUser, sRegKey, sRegValue, bCheckValue);
        }

        /// <summary>
        /// Opens the key read-only and disposes it after reading; a missing key and a missing value
        /// both leave oValue null and trigger the retry below.
        /// </summary>
        public static object GetRegistryValue(RegistryKey oBaseKey, string sRegKey, string sValue)
        {
            object oValue = null;
            using (RegistryKey oKey = oBaseKey.OpenSubKey(sRegKey))
            {
                if (oKey != null)
                {
                    oValue = oKey.GetValue(sValue);
                }
            }
            // The retry always opens under Registry.LocalMachine, whatever oBaseKey was, using the
            // rewritten Wow6432Node path.
            if (oValue == null)
            {
                sRegKey = Regex.Replace(sRegKey, SOFTWAREKEY, WOW6432NODEKEY, RegexOptions.IgnoreCase);
                using (RegistryKey oKey = Registry.LocalMachine.OpenSubKey(sRegKey))
                {
                    if (oKey != null)
                    {
                        oValue = oKey.GetValue(sValue);
                    }
                }
            }
            return oValue;
        }

        /// <summary>
        /// True if the key exists under the given hive or the HKLM Wow6432Node path and, when
        /// bCheckValue is set, also holds sRegValue; the fallback is tried only when the key itself
        /// is missing, not when only the value is.
        /// </summary>
        public static bool IsRegKeyExist(RegistryKey oBaseKey, string sRegKey, string sRegValue, bool bCheckValue)
        {
            oBaseKey = oBaseKey.OpenSubKey(sRegKey);
            if (oBaseKey == null)
            {
                sRegKey = Regex.Replace(sRegKey, SOFTWAREKEY, WOW6432NODEKEY, RegexOptions.IgnoreCase);
                oBaseKey = Registry.LocalMachine.OpenSubKey(sRegKey);
            }
            // Disposes the opened subkey rather than the caller's hive, because the parameter was
            // reassigned above; using accepts a null key.
            using (oBaseKey)
            {
                if (oBaseKey != null)
                {
                    if (bCheckValue)
                    {
                        if (oBaseKey.GetValue(sRegValue) != null)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool SetLocalMachineRegistryValue(string sRegKey, string sRegValue, object oValue)
        {
            return SetRegistryValue(Registry.LocalMachine, sRegKey, sRegValue, oValue);
        }

        public static bool SetCurrentUserRegistryValue(string sRegKey, string sRegValue, object oValue)
        {
            return SetRegistryValue(Registry.CurrentUser, sRegKey, sRegValue, oValue);
        }

        /// <summary>
        /// CreateSubKey opens the key for writing or creates it with any missing parents;
        /// exceptions from it or from SetValue, such as denied access, are not caught, so false
        /// comes back only when CreateSubKey gives null.
        /// </summary>
        public static bool SetRegistryValue(RegistryKey oBaseKey, string sRegKey, string sRegValue, object oValue)
        {
            bool bRet = false;
            using (RegistryKey oKey = oBaseKey.CreateSubKey(sRegKey))
            {
                if (oKey != null)
                {
                    oKey.SetValue(sRegValue, oValue);
                    bRet = true;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Returns the grown name list, not the key paths: element 0 is the lowercased sName,
        /// followed by the identifiers of every matched product. A null or blank sName seeds
        /// nothing, so no search can match and the array is empty.
        /// </summary>
        public static string[] GetRegistrySoftwareNameAndGuid(string sName)
        {
            var oResult = new List<string>(); var oAllRegistry = new List<string>();
            //加入要查找的名称
            TryAdd(sName, ref oResult);
            //查找某个软件是否在注册表内
            SearchClassesRoot(ref oResult, ref oAllRegistry);
            // Identifiers found in HKCR and Installer\Products are added before the UserData and
            // Uninstall scans run, so those later scans also test their names against them.
            SearchClasses(CLASSES_INSTALLER_PRODUCTS, ref oResult, ref oAllRegistry);
            SearchSubKeyWithType(USERDATA_INSTALLER, ref oResult, ref oAllRegistry);
            SearchSubKey(CLASSES_INSTALLER_FEATURE, ref oResult, ref oAllRegistry);
            SearchKey(FOLDERS_INSTALLER, ref oResult, ref oAllRegistry);
            SearchKey(ROOT_INSTALLER_FOLDERS, ref oResult, ref oAllRegistry);
            SearchSubKey(UNINSTALL, ref oResult, ref oAllRegistry);
            SearchSubKey(WOW6432UNINSTALL, ref oResult, ref oAllRegistry);
            return oResult.ToArray();
        }

        /// <summary>
        /// Grows the caller's cNames in place with found identifiers and fills cResult with full
        /// key paths, both lowercased; the Uninstall keys are left to GetUninstalledSoftware.
        /// </summary>
        public static void GetInstalledSoftware(List<string> cNames, ref List<string> cResult)
        {
            SearchClassesRoot(ref cNames, ref cResult);
            SearchClasses(CLASSES_INSTALLER_PRODUCTS, ref cNames, ref cResult);
            SearchSubKeyWithType(USERDATA_INSTALLER, ref cNames, ref cResult);
            SearchSubKey(CLASSES_INSTALLER_FEATURE, ref cNames, ref cResult);
            SearchKey(FOLDERS_INSTALLER, ref cNames, ref cResult);
            SearchKey(ROOT_INSTALLER_FOLDERS, ref cNames, ref cResult);
        }

        public static void GetUninstalledSoftware(List<string> cNames, ref List<string> cResult)
        {
            SearchSubKey(UNINSTALL, ref cNames, ref cResult);
            SearchSubKey(WOW6432UNINSTALL, ref cNames, ref cResult);
        }

        /// <summary>
        /// Lowercases with the invariant culture and drops blanks and duplicates, so "{AB-12}" and
        /// "{ab-12}" are kept once as "{ab-12}"; Contains makes each add linear in the list size.
        /// </summary>
        private static void TryAdd(string sValue, ref List<string> cCol)
        {
            if (!string.IsNullOrWhiteSpace(sValue))
            {
                sValue = sValue.ToLowerInvariant();
                if (!cCol.Contains(sValue))
                {
                    cCol.Add(sValue);
                }
            }
        }

        private static void SearchClassesRoot(ref List<string> cNames, ref List<string> cRegistry)
        {
            // Walks every top-level HKCR subkey; keys with no ProductName value are skipped.
            foreach (string rootSubKeyName in Registry.ClassesRoot.GetSubKeyNames())
            {
                using (RegistryKey rootSubKey = Registry.ClassesRoot.OpenSubKey(rootSubKeyName))
                {
                    string sProductName = (string)rootSubKey.GetValue("ProductName") ?? "";
                    if (!string.IsNullOrWhiteSpace(sProductName))
                    {
                        // Iterates a copy because TryAdd below appends to cNames, and changing a
                        // List inside its own foreach throws InvalidOperationException; names
                        // added here are matched only from the next key on.
                        foreach (var sName in cNames.ToArray())
                        {
                            // Case-insensitive substring test: any occurrence of sName in the
                            // product name gives an index of 0 or more.
                            if (sProductName.LastIndexOf(sName, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                TryAdd(rootSubKeyName, ref cNames);
                                // Both braced and bare forms are stored so later substring tests
                                // can find either spelling.
                                TryAdd(rootSubKeyName.Replace("{", "").Replace("}", ""), ref cNames);
                                TryAdd((string)rootSubKey.GetValue("PackageCode") ?? "", ref cNames);
                                string sProductIcon = (string)rootSubKey.GetValue("ProductIcon") ?? "";
                                // Takes the first "{...}" span of the icon path, braces included,
                                // e.g. ...\{AB-12}\icon.ico yields "{AB-12}", stored lowercased;
                                // nothing is added unless a closing brace follows the opening one.
                                int iLeftBrace = sProductIcon.IndexOf("{");
                                int iRightBrace = sProductIcon.IndexOf("}");
                                if (iLeftBrace >= 0 && iRightBrace > iLeftBrace)
                                {
                                    TryAdd(sProductIcon.Substring(iLeftBrace, iRightBrace - iLeftBrace + 1), ref cNames);
                                }
                                // RegistryKey.Name is the full path starting with
                                // HKEY_CLASSES_ROOT, so cRegistry holds absolute key paths.
                                TryAdd(rootSubKey.Name, ref cRegistry);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like SearchClassesRoot on one HKLM location, matching ProductName one level down,
        /// but has no icon step.
        /// </summary>
        private static void SearchClasses(string sLocation, ref List<string> cNames, ref List<string> cRegistry)
        {
            using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(sLocation))
            {
                if (subKey != null)
                {
                    //二级子目录
                    foreach (var sSubKeyName2 in subKey.GetSubKeyNames())
                    {
                        using (RegistryKey subKey1 = subKey.OpenSubKey(sSubKeyName2))
                        {
                            string sProductName = (string)subKey1.GetValue("ProductName") ?? "";
                            if (!string.IsNullOrWhiteSpace(sProductName))
                            {
                                foreach (var sName in cNames.ToArray())
                                {
                                    if (sProductName.LastIndexOf(sName, StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        TryAdd(sSubKeyName2, ref cNames);
                                        TryAdd(sSubKeyName2.Replace("{", "").Replace("}", ""), ref cNames);
                                        TryAdd((string)subKey1.GetValue("PackageCode") ?? "", ref cNames);
                                        TryAdd(subKey1.Name, ref cRegistry);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches DisplayName one level below the location and records the subkey name in both
        /// forms plus the key path, with no package code.
        /// </summary>
        private static void SearchSubKey(string sLocation, ref List<string> cNames, ref List<string> cRegistry)
        {
            using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(sLocation))
            {
                if (subKey != null)
                {
                    //二级子目录
                    foreach (var sSubKeyName2 in subKey.GetSubKeyNames())
                    {
                        using (RegistryKey subKey1 = subKey.OpenSubKey(sSubKeyName2))
                        {
                            string sProductName = (string)subKey1.GetValue("DisplayName") ?? "";
                            if (!string.IsNullOrWhiteSpace(sProductName))
                            {
                                foreach (var sName in cNames.ToArray())
                                {
                                    if (sProductName.LastIndexOf(sName, StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        TryAdd(sSubKeyName2, ref cNames);
                                        TryAdd(sSubKeyName2.Replace("{", "").Replace("}", ""), ref cNames);
                                        TryAdd(subKey1.Name, ref cRegistry);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Descends three levels below the location and reads DisplayName only at the deepest
        /// level; a null from any OpenSubKey skips that branch instead of stopping the scan.
        /// </summary>
        private static void SearchSubKeyWithType(string sLocation, ref List<string> cNames, ref List<string> cRegistry)
        {
            using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(sLocation))
            {
                if (subKey != null)
                {
                    //二级子目录
                    foreach (var sSubKeyName2 in subKey.GetSubKeyNames())
                    {
                        using (RegistryKey subKey1 = subKey.OpenSubKey(sSubKeyName2))
                        {
                            if (subKey1 != null)
                            {
                                //三级子目录
                                foreach (var sSubKeyName3 in subKey1.GetSubKeyNames())
                                {
                                    using (RegistryKey subKey2 = subKey1.OpenSubKey(sSubKeyName3))
                                    {
                                        if (subKey2 != null)
                                        {
                                            //四级子目录,必须必须的key,UserData注册表内都含有这个数据
                                            foreach (var sSubKeyName4 in subKey2.GetSubKeyNames())
                                            {
                                                using (RegistryKey subKey3 = subKey2.OpenSubKey(sSubKeyName4))
                                                {
                                                    if (subKey3 != null)
                                                    {
                                                        string sProductName = (string)subKey3.GetValue("DisplayName") ?? "";
                                                        if (!string.IsNullOrWhiteSpace(sProductName))
                                                        {
                                                            foreach (var sName in cNames.ToArray())
                                                            {
                                                                if (sProductName.LastIndexOf(sName, StringComparison.OrdinalIgnoreCase) >= 0)
                                                                {
                                                                    TryAdd(sSubKeyName4, ref cNames);
                                                                    TryAdd(sSubKeyName4.Replace("{", "").Replace("}", ""), ref cNames);
                                                                    TryAdd(subKey3.Name, ref cRegistry);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tests the names of the direct subkeys and values themselves, not their data, and records
        /// matches only in cRegistry; cNames is never extended here.
        /// </summary>
        private static void SearchKey(string sLocation, ref List<string> cNames, ref List<string> cRegistry)
        {
            using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(sLocation))
            {
                if (subKey != null)
                {
                    //一级子目录, and the entries that a key such as Installer\Folders holds as values
                    foreach (var sSubKeyName in subKey.GetSubKeyNames().Concat(subKey.GetValueNames()))
                    {
                        if (!string.IsNullOrWhiteSpace(sSubKeyName))
                        {
                            foreach (var sName in cNames.ToArray())
                            {
                                // A name that matches several entries of cNames is still stored
                                // once, because TryAdd drops duplicates.
                                if (sSubKeyName.LastIndexOf(sName, StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    TryAdd(sSubKeyName, ref cRegistry);
                                }
                            }
                        }
                    }
                }
            }
        }

        public static string GetUserSId(string sAccount)
        {
            var account = new NTAccount(sAccount);
            var securityIdentifier = (SecurityIdentifier)account.Translate(typeof(SecurityIdentifier));
            return securityIdentifier.ToString();
        }

    }
}
