/*
 * Reads, tests and writes registry values, retrying under the LocalMachine Wow6432Node path when a
 * lookup comes up empty. It also gathers the installer footprint of a named product. The footprint
 * search shares a growing name list that starts with the product name. Each searched key whose
 * ProductName or DisplayName contains a listed name adds its key name, that name without braces
 * and, where present, its package code, so later searches can also match on codes found earlier.
 * Matching key paths or names go to a second list, and the order of the searches decides what
 * later passes can find.
 */
using System;
using Microsoft.Win32;
using telneno;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Security.Principal;

namespace telneno
{
    public static class MRegistry
    {
        /// <summary>
        /// Used as a case-insensitive regex pattern; every occurrence in a key path is replaced
        /// with WOW6432NODEKEY for the 32-bit view retry.
        /// </summary>
        private const string SOFTWAREKEY = "Software";
        private const string WOW6432NODEKEY = "SOFTWARE\\Wow6432Node";
        private const string ROOT_INSTALLER_FOLDERS = "";
        private const string USERDATA_INSTALLER = "Software\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData";
        private const string FOLDERS_INSTALLER = "Software\\Microsoft\\Windows\\CurrentVersion\\Installer\\Folders";
        private const string CLASSES_INSTALLER_PRODUCTS = "Software\\Classes\\Installer\\Products";
        private const string CLASSES_INSTALLER_FEATURE = "Software\\Classes\\Installer\\Feature";
        private const string UNINSTALL = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        private const string WOW6432UNINSTALL = "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

        /// <summary>
        /// Each wrapper only picks the hive; the lookup and its Wow6432Node retry happen in
        /// GetRegistryValue.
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
        /// Reads the value under oBaseKey first. If the key is missing or lacks the value, the path
        /// is rewritten, for example from Software\Vendor\App to SOFTWARE\Wow6432Node\Vendor\App,
        /// and read again under LocalMachine, even when oBaseKey was another hive.
        /// </summary>
        public static object GetRegistryValue(RegistryKey oBaseKey, string sRegKey, string sValue)
        {
            object objValue = null;
            using (RegistryKey key = oBaseKey.OpenSubKey(sRegKey))
            {
                if (key != null)
                {
                    objValue = key.GetValue(sValue);
                }
            }

            if (objValue == null)
            {
                // A path that does not contain "Software" is left unchanged, so the retry reads
                // the same path under LocalMachine.
                sRegKey = Regex.Replace(sRegKey, SOFTWAREKEY, WOW6432NODEKEY, RegexOptions.IgnoreCase);

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(sRegKey))
                {
                    if (key != null)
                    {
                        objValue = key.GetValue(sValue);
                    }
                }
            }
            return objValue;
        }

        /// <summary>
        /// Retries under Wow6432Node only when the key itself cannot be opened, not when it exists
        /// without the value. With bCheckValue false, opening the key is enough to return true.
        /// </summary>
        public static bool IsRegKeyExist(RegistryKey oBaseKey, string sRegKey, string sRegValue, bool bCheckValue)
        {
            oBaseKey = oBaseKey.OpenSubKey(sRegKey);

            if (oBaseKey == null)
            {
                sRegKey = Regex.Replace(sRegKey, SOFTWAREKEY, WOW6432NODEKEY, RegexOptions.IgnoreCase);

                oBaseKey = Registry.LocalMachine.OpenSubKey(sRegKey);
            }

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
        /// CreateSubKey opens the key for writing and creates any missing levels, and SetValue
        /// picks the registry type from the object's type. Exceptions from either call, such as
        /// denied access, are not caught here and reach the caller.
        /// </summary>
        public static bool SetRegistryValue(RegistryKey oBaseKey, string sRegKey, string sRegValue, object oValue)
        {
            bool bRes = false;
            using (RegistryKey key = oBaseKey.CreateSubKey(sRegKey))
            {
                if (key != null)
                {
                    key.SetValue(sRegValue, oValue);
                    bRes = true;
                }
            }
            return bRes;
        }

        /// <summary>
        /// Seeds the name list with the lowercased sName and runs every search in a fixed order,
        /// each able to extend the list for the next, then returns the gathered names and codes,
        /// all lowercase. A null or blank sName leaves the list empty, so nothing matches and an
        /// empty array comes back.
        /// </summary>
        public static string[] GetRegistrySoftwareNameAndGuid(string sName)
        {
            List<string> cNames = new List<string>();
            List<string> cResult = new List<string>();

            TryAdd(sName, ref cNames);

            // The product searches run before the Folders and root searches, so the codes they add
            // are already in the list when SearchKey compares key and value names.
            SearchClassesRoot(ref cNames, ref cResult);
            SearchClasses(CLASSES_INSTALLER_PRODUCTS, ref cNames, ref cResult);
            SearchSubKeyWithType(USERDATA_INSTALLER, ref cNames, ref cResult);
            SearchSubKey(CLASSES_INSTALLER_FEATURE, ref cNames, ref cResult);
            SearchKey(FOLDERS_INSTALLER, ref cNames, ref cResult);
            SearchKey(ROOT_INSTALLER_FOLDERS, ref cNames, ref cResult);
            SearchSubKey(UNINSTALL, ref cNames, ref cResult);
            SearchSubKey(WOW6432UNINSTALL, ref cNames, ref cResult);

            return cNames.ToArray();
        }

        /// <summary>
        /// Runs the installer searches on the caller's list, which grows in place; cResult collects
        /// the matched registry key paths and names.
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

        /// <summary>
        /// Searches only the two Uninstall views, matched by DisplayName, and uses and extends the
        /// same lists as GetInstalledSoftware.
        /// </summary>
        public static void GetUninstalledSoftware(List<string> cNames, ref List<string> cResult)
        {
            SearchSubKey(UNINSTALL, ref cNames, ref cResult);
            SearchSubKey(WOW6432UNINSTALL, ref cNames, ref cResult);
        }

        /// <summary>
        /// Lowercases before the duplicate check, so entries that differ only in case are stored
        /// once; null or blank values are dropped.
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

        /// <summary>
        /// Scans the top-level ClassesRoot keys whose ProductName contains any listed name. For
        /// each match it records the key name, its unbraced form, its PackageCode and a braced code
        /// taken from ProductIcon.
        /// </summary>
        private static void SearchClassesRoot(ref List<string> cNames, ref List<string> cRegistry)
        {
            string[] subKeys = Registry.ClassesRoot.GetSubKeyNames();

            foreach (string sSubKey in subKeys)
            {
                using (RegistryKey oSubKey = Registry.ClassesRoot.OpenSubKey(sSubKey))
                {
                    // A missing ProductName becomes an empty string, and the key is then skipped.
                    string sValue = (string)oSubKey.GetValue("ProductName") ?? "";

                    if (!string.IsNullOrWhiteSpace(sValue))
                    {
                        // Loops over a snapshot because TryAdd appends to cNames inside the loop,
                        // and changing a List during foreach throws. A key matching several names
                        // is added once per name, but TryAdd keeps only one copy.
                        foreach (string sName in cNames.ToArray())
                        {
                            if (sValue.LastIndexOf(sName, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                TryAdd(sSubKey, ref cNames);
                                // Stores both forms, such as {ABC} and ABC, so later substring
                                // matches find the code with or without braces.
                                TryAdd(sSubKey.Replace("{", "").Replace("}", ""), ref cNames);

                                string sTemp = (string)oSubKey.GetValue("PackageCode") ?? "";
                                TryAdd(sTemp, ref cNames);

                                sTemp = (string)oSubKey.GetValue("ProductIcon") ?? "";

                                // Takes the text from the first { to the first }, used only when
                                // that } comes after the {. For example,
                                // C:\Windows\Installer\{ABC}\icon.exe gives {ABC}, and an icon
                                // path without a braced part adds nothing.
                                int indexL = sTemp.IndexOf("{");
                                int indexR = sTemp.IndexOf("}");
                                
                                if (indexL >= 0 && indexR > indexL)
                                {
                                    TryAdd(sTemp.Substring(indexL, indexR - indexL + 1), ref cNames);
                                }

                                // Name is the full path including the hive, such as
                                // HKEY_CLASSES_ROOT\{ABC}.
                                TryAdd(oSubKey.Name, ref cRegistry);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same matching as SearchClassesRoot on the subkeys of an HKLM location, without
        /// the ProductIcon code.
        /// </summary>
        private static void SearchClasses(string sLocation, ref List<string> cNames, ref List<string> cRegistry)
        {
            using (RegistryKey oBaseKey = Registry.LocalMachine.OpenSubKey(sLocation))
            {
                if (oBaseKey != null)
                {
                    string[] subKeys = oBaseKey.GetSubKeyNames();
                    foreach (string sSubKey in subKeys)
                    {
                        using (RegistryKey oSubKey = oBaseKey.OpenSubKey(sSubKey))
                        {
                            string sValue = (string)oSubKey.GetValue("ProductName") ?? "";

                            if (!string.IsNullOrWhiteSpace(sValue))
                            {
                                foreach (string sName in cNames.ToArray())
                                {
                                    if (sValue.LastIndexOf(sName, StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        TryAdd(sSubKey, ref cNames);
                                        TryAdd(sSubKey.Replace("{", "").Replace("}", ""), ref cNames);

                                        string sTemp = (string)oSubKey.GetValue("PackageCode") ?? "";
                                        TryAdd(sTemp, ref cNames);

                                        TryAdd(oSubKey.Name, ref cRegistry);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches each subkey's DisplayName and records its key name, its unbraced form and its
        /// full path; a missing location is skipped.
        /// </summary>
        private static void SearchSubKey(string sLocation, ref List<string> cNames, ref List<string> cRegistry)
        {
            using (RegistryKey oBaseKey = Registry.LocalMachine.OpenSubKey(sLocation))
            {
                if (oBaseKey != null)
                {
                    string[] subKeys = oBaseKey.GetSubKeyNames();
                    foreach (string sSubKey in subKeys)
                    {
                        using (RegistryKey oSubKey = oBaseKey.OpenSubKey(sSubKey))
                        {
                            string sValue = (string)oSubKey.GetValue("DisplayName") ?? "";

                            if (!string.IsNullOrWhiteSpace(sValue))
                            {
                                foreach (string sName in cNames.ToArray())
                                {
                                    if (sValue.LastIndexOf(sName, StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        TryAdd(sSubKey, ref cNames);
                                        TryAdd(sSubKey.Replace("{", "").Replace("}", ""), ref cNames);

                                        // Records the full key path, such as
                                        // HKEY_LOCAL_MACHINE\Software\...\Uninstall\{ABC}.
                                        TryAdd(oSubKey.Name, ref cRegistry);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Examines only keys exactly three levels below the location and reads DisplayName at that
        /// depth; keys above or below that level are not matched.
        /// </summary>
        private static void SearchSubKeyWithType(string sLocation, ref List<string> cNames, ref List<string> cRegistry)
        {
            using (RegistryKey oBaseKey = Registry.LocalMachine.OpenSubKey(sLocation))
            {
                if (oBaseKey != null)
                {
                    string[] subKeys = oBaseKey.GetSubKeyNames();
                    foreach (string sSubKey in subKeys)
                    {
                        using (RegistryKey oSubKey = oBaseKey.OpenSubKey(sSubKey))
                        {
                            if (oSubKey != null)
                            {
                                string[] subKeys2 = oSubKey.GetSubKeyNames();
                                foreach (string sSubKey2 in subKeys2)
                                {
                                    using (RegistryKey oSubKey2 = oSubKey.OpenSubKey(sSubKey2))
                                    {
                                        if (oSubKey2 != null)
                                        {
                                            string[] subKeys3 = oSubKey2.GetSubKeyNames();
                                            foreach (string sSubKey3 in subKeys3)
                                            {
                                                using (RegistryKey oSubKey3 = oSubKey2.OpenSubKey(sSubKey3))
                                                {
                                                    if (oSubKey3 != null)
                                                    {
                                                        string sValue = (string)oSubKey3.GetValue("DisplayName") ?? "";

                                                        if (!string.IsNullOrWhiteSpace(sValue))
                                                        {
                                                            foreach (string sName in cNames.ToArray())
                                                            {
                                                                if (sValue.LastIndexOf(sName, StringComparison.OrdinalIgnoreCase) >= 0)
                                                                {
                                                                    TryAdd(sSubKey3, ref cNames);
                                                                    TryAdd(sSubKey3.Replace("{", "").Replace("}", ""), ref cNames);

                                                                    TryAdd(oSubKey3.Name, ref cRegistry);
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
        /// Compares the names themselves, not their data, and records a matching name as it stands
        /// rather than a full key path; cNames is not extended here.
        /// </summary>
        private static void SearchKey(string sLocation, ref List<string> cNames, ref List<string> cRegistry)
        {
            using (RegistryKey oBaseKey = Registry.LocalMachine.OpenSubKey(sLocation))
            {
                if (oBaseKey != null)
                {
                    // the subkeys, and the entries that a key such as Installer\Folders holds as values
                    string[] subKeys = oBaseKey.GetSubKeyNames().Concat(oBaseKey.GetValueNames()).ToArray();
                    foreach (string sSubKey in subKeys)
                    {
                        if (!string.IsNullOrWhiteSpace(sSubKey))
                        {
                            foreach (string sName in cNames.ToArray())
                            {
                                // A listed name matches as a substring, so a Folders entry whose
                                // path contains the product name is recorded.
                                if (sSubKey.LastIndexOf(sName, StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    TryAdd(sSubKey, ref cRegistry);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Translates an account name to its SID in string form, such as S-1-5-21-...; Translate
        /// throws IdentityNotMappedException when the account cannot be resolved.
        /// </summary>
        public static string GetUserSId(string sAccount)
        {
            NTAccount oAccount = new NTAccount(sAccount);
            SecurityIdentifier oSid = (SecurityIdentifier)oAccount.Translate(typeof(System.Security.Principal.SecurityIdentifier));

            return oSid.ToString();
        }
    }
}
