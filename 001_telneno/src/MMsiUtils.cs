using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;

namespace telneno
{
    [SupportedOSPlatform("windows")]
    public class MMsiUtils
    {
        private const string PROPERTY_INSTALLED_PRODUCT_NAME = "InstalledProductName";
        private const string PROPERTY_INSTALLED_PRODUCT_VERSIONSTRING = "VersionString";
        private const int GUID_LEN = 39;

        public enum INSTALLSTATE
        {
            INSTALLSTATE_NOTUSED = -7,
            INSTALLSTATE_BADCONFIG = -6,
            INSTALLSTATE_INCOMPLETE = -5,
            INSTALLSTATE_SOURCEABSENT = -4,      // Requires full
            INSTALLSTATE_MOREDATA = -3,
            INSTALLSTATE_INVALIDARG = -2,        // An invalid parameter was passed to the function.
            INSTALLSTATE_UNKNOWN = -1,           // Product is not configured
            INSTALLSTATE_BROKEN = 0,
            INSTALLSTATE_ADVERTISED = 1,         // Feature is advertised.
            INSTALLSTATE_REMOVED = 1,            // Feature is being removed.
            INSTALLSTATE_ABSENT = 2,             // Uninstalled (or action state is absent but feature does not
                                                 // remain) or Uninstall on demand (assign).
            INSTALLSTATE_LOCAL = 3,              // Installed on local drive/run local.
            INSTALLSTATE_SOURCE = 4,             // Run from source, CD or Net.documents/RunFromSource
            INSTALLSTATE_DEFAULT = 5             // Use default, local or source/install on demand.
        }

        private enum MSI_ERROR
        {
            ERROR_SUCCESS = 0,
            ERROR_MORE_DATA = 234,
            ERROR_NO_MORE_ITEMS = 259,
            ERROR_INVALID_PARAMETER = 87,
            ERROR_BAD_CONFIGURATION = 1610,
            /*                                1610 (0x0000064A) MSI returns this error code when the configuration of an advertised feature of the application is invalid.
                               Possible Cause: That the registry entries have been changed or removed, or the installation database has been changed or modified. */
        }

        [DllImport("msi.dll", EntryPoint = "MsiEnumProducts", SetLastError = true)]
        private static extern int MsiEnumProducts(
            int iProductIndex,
            StringBuilder lpProductBuf);

        [DllImport("msi.dll", EntryPoint = "MsiEnumComponents", SetLastError = true)]
        private static extern int MsiEnumComponents(
            int iComponentIndex,
            StringBuilder lpComponentBuf);

        [DllImport("msi.dll", EntryPoint = "MsiGetProductInfo", CharSet = CharSet.Unicode)]
        private static extern int MsiGetProductInfo(
            string product,
            string property,
            [Out] StringBuilder valueBuf,
            ref uint len);

        [DllImport("msi.dll", EntryPoint = "MsiGetProductCode", CharSet = CharSet.Unicode)]
        private static extern int MsiGetProductCode(
            string component,
            [Out] StringBuilder lpProductBuf);

        [DllImport("msi.dll", EntryPoint = "MsiGetComponentPath", CharSet = CharSet.Unicode)]
        private static extern int MsiGetComponentPath(
            string szProduct,
            string szComponent,
            [Out] StringBuilder lpPathBuf,
            ref uint pcchBuf);

        //*******************************************************
        /// <summary>
        /// Retrieving the construction path from Windows Installer
        /// the application window Installer using the Windows Installer function MSIGetComponentPath.
        /// We need 'component Guid' and 'Product Guid'.
        /// To fetch all  components Guid owned by all application 'MsiEnumCompnents' function.
        /// To fetch specific application product's Guid we need to iterate through all registered applications
        /// by 'MsiEnumProducts' function.
        /// using this product Guid and 'MsiGetProductInfo' function we'll get its name.
        /// Now using specific product's Guid we can find all components of this application.
        /// To know whether a particular component is part of this application to use 'MsiGetProductCode' function.
        /// If it is part of the application, we check if it is the component we are looking for.
        /// If it is the one we need then call 'MsiGetComponentPath' function to gets the number of characters in the MSI component.
        /// </summary>
        /// <param name="sToolProductName">Display name of specific product</param>
        /// <param name="sToolExecName">File name of MSI component to search</param>
        public static string GetMsiInstallExe(string sToolProductName, string sToolExecName, bool bExactName = false)
        {
            var sToolPath = GetMsiInstallPath(sToolProductName, sToolExecName, bExactName);
            return !string.IsNullOrWhiteSpace(sToolPath) && Directory.Exists(sToolPath) ? Path.Combine(sToolPath, sToolExecName) : "";
        }

        //*******************************************************
        /// <summary>
        /// Retrieving the construction path from Windows Installer
        /// the application window Installer using the Windows Installer function MSIGetComponentPath.
        /// We need 'component Guid' and 'Product Guid'.
        /// To fetch all  components Guid owned by all application 'MsiEnumCompnents' function.
        /// To fetch specific application product's Guid we need to iterate through all registered applications
        /// by 'MsiEnumProducts' function.
        /// using this product Guid and 'MsiGetProductInfo' function we'll get its name.
        /// Now using specific product's Guid we can find all components of this application.
        /// To know whether a particular component is part of this application to use 'MsiGetProductCode' function.
        /// If it is part of the application, we check if it is the component we are looking for.
        /// If it is the one we need then call 'MsiGetComponentPath' function to gets the number of characters in the MSI component. 
        /// </summary>
        /// <param name="sProductName">Display name of specific product</param>
        /// <param name="sExecName">File name of MSI component to search</param>
        public static string GetMsiInstallPath(string sProductName, string sExecName, bool bExactName = false)
        {
            uint iLen = 512;
            int iComponent = 0;
            StringBuilder oComponentName = new StringBuilder(GUID_LEN);
            StringBuilder oProductGuid = new StringBuilder(GUID_LEN);
            StringBuilder oPath = new StringBuilder((int)iLen);

            string sComponentPath = string.Empty;

            string sGuid = GetProductCode(sProductName, bExactName); //using product name we find ProductGuid
            if (!string.IsNullOrEmpty(sGuid))
            {
                // check ProductGuid is our target actually
                iComponent = 0;
                while (MsiEnumComponents(iComponent, oComponentName) == 0)
                {
                    iLen = 512;
                    if (MsiGetProductCode(oComponentName.ToString(), oProductGuid) == 0 &&
                        oProductGuid.ToString().Contains(sGuid) &&
                        MsiGetComponentPath(oProductGuid.ToString(), oComponentName.ToString(), oPath, ref iLen) == (int)INSTALLSTATE.INSTALLSTATE_LOCAL)
                    {
                        sComponentPath = Path.GetDirectoryName(oPath.ToString());
                        if (sComponentPath != null && File.Exists(Path.Combine(sComponentPath, sExecName)))
                        {
                            break;
                        }
                        else
                        {
                            sComponentPath = string.Empty;
                        }
                    }
                    iComponent++;
                }
            }
            if (string.IsNullOrWhiteSpace(sComponentPath))
            {
                return FindInstallPathByDisplayName(sProductName, sExecName, bExactName);
            }
            return sComponentPath;
        }

        public static string GetMsiProductVersion(string sProductName, bool bExactName = false)
        {
            string sGuid = GetProductCode(sProductName, bExactName);
            string sVersion = string.Empty;
            if (!string.IsNullOrEmpty(sGuid))
            {
                uint iLen = 512;
                StringBuilder oVersionValue = new StringBuilder((int)iLen);
                if (MsiGetProductInfo(sGuid, PROPERTY_INSTALLED_PRODUCT_VERSIONSTRING, oVersionValue, ref iLen) == (int)MSI_ERROR.ERROR_SUCCESS)
                {
                    return oVersionValue.ToString();
                }
            }

            if (string.IsNullOrWhiteSpace(sVersion))
            {
                foreach (RegistryKey oSubKey in GetRegKeyByDisplayName(sProductName, bExactName))
                {
                    try
                    {
                        object oRegValue = oSubKey.GetValue("DisplayVersion");
                        if (oRegValue != null)
                        {
                            sVersion = oRegValue.ToString();
                            break;
                        }
                    }
                    catch { }
                }
            }
            return sVersion;
        }

        public static string GetMsiUninstallString(string sProductName, bool bExactName = false)
        {
            string sString = null;
            foreach (RegistryKey oSubKey in GetRegKeyByDisplayName(sProductName, bExactName))
            {
                try
                {
                    object oRegValue = oSubKey.GetValue("UninstallString");
                    if (oRegValue != null)
                    {
                        sString = oRegValue.ToString();
                        break;
                    }
                }
                catch { }
            }
            return sString;
        }

        private static string GetProductCode(string sProductName, bool bExactName)
        {
            uint iLen = 512;
            int iProduct = 0;
            StringBuilder oProductGuid = new StringBuilder(GUID_LEN);
            bool bFound = false;
            while (MsiEnumProducts(iProduct, oProductGuid) == 0)
            {
                iLen = 512;
                StringBuilder oProductName = new StringBuilder((int)iLen);
                if (MsiGetProductInfo(oProductGuid.ToString(), PROPERTY_INSTALLED_PRODUCT_NAME, oProductName, ref iLen) == (int)MSI_ERROR.ERROR_SUCCESS)
                {
                    if ((!bExactName && oProductName.ToString().Contains(sProductName)) || (bExactName && oProductName.ToString() == sProductName))
                    {
                        bFound = true;
                        break;
                    }
                }
                iProduct++;
            }
            if (bFound)
            {
                return oProductGuid.ToString();
            }
            return string.Empty;
        }

        private static string FindInstallPathByDisplayName(string sToolProductName, string sToolExecName, bool bExactName)
        {
            foreach (RegistryKey oSubKey in GetRegKeyByDisplayName(sToolProductName, bExactName))
            {
                try
                {
                    object oRegValue = oSubKey.GetValue("InstallLocation");
                    if (oRegValue != null)
                    {
                        string sInstallLocation = oRegValue.ToString();
                        if (Directory.Exists(sInstallLocation) && Directory.EnumerateFiles(sInstallLocation, sToolExecName).GetEnumerator().MoveNext())
                        {
                            return sInstallLocation;
                        }
                    }
                    else
                    {
                        oRegValue = oSubKey.GetValue("UninstallString");
                        if (oRegValue != null)
                        {
                            string sUninstallString = oRegValue.ToString().Replace("\"", "");
                            if (File.Exists(sUninstallString))
                            {
                                var sInstallLocation = new FileInfo(sUninstallString).Directory.FullName;
                                if (Directory.Exists(sInstallLocation))
                                {
                                    if (Directory.EnumerateFiles(sInstallLocation, sToolExecName).GetEnumerator().MoveNext())
                                    {
                                        return sInstallLocation;
                                    }
                                    foreach (var subFolder in Directory.GetDirectories(sInstallLocation))
                                    {
                                        if (Directory.EnumerateFiles(subFolder, sToolExecName).GetEnumerator().MoveNext())
                                        {
                                            return subFolder;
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

        private static IEnumerable<RegistryKey> GetRegKeyByDisplayName(string sProductName, bool bExactName)
        {
            var parentKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
            string[] nameList = parentKey.GetSubKeyNames();
            for (int nIndex = 0; nIndex < nameList.Length; nIndex++)
            {
                RegistryKey oSubKey = parentKey.OpenSubKey(nameList[nIndex]);
                if (IsTargetedRegKey(oSubKey, sProductName, bExactName))
                {
                    yield return oSubKey;
                }
            }

            if (Environment.Is64BitOperatingSystem)
            {
                parentKey = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall");
                nameList = parentKey.GetSubKeyNames();
                for (int nIndex = 0; nIndex < nameList.Length; nIndex++)
                {
                    RegistryKey oSubKey = parentKey.OpenSubKey(nameList[nIndex]);
                    if (IsTargetedRegKey(oSubKey, sProductName, bExactName))
                    {
                        yield return oSubKey;
                    }
                }
            }
        }

        public static string GetVersionByRegistry(ref string sProductName, bool bExactName = false)
        {
            var oBaseKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
            string[] asNameList = oBaseKey.GetSubKeyNames();
            for (int i = 0; i < asNameList.Length; i++)
            {
                RegistryKey oSubKey = oBaseKey.OpenSubKey(asNameList[i]);
                if (IsTargetedRegKey(oSubKey, sProductName, bExactName))
                {
                    sProductName = GetRegistryValue(oSubKey, "DisplayName");
                    return GetRegistryValue(oSubKey, "DisplayVersion");
                }
            }
            //search wow6432
            if (Environment.Is64BitOperatingSystem)
            {
                oBaseKey = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall");
                asNameList = oBaseKey.GetSubKeyNames();
                for (int i = 0; i < asNameList.Length; i++)
                {
                    RegistryKey oSubKey = oBaseKey.OpenSubKey(asNameList[i]);
                    if (IsTargetedRegKey(oSubKey, sProductName, bExactName))
                    {
                        sProductName = GetRegistryValue(oSubKey, "DisplayName");
                        return GetRegistryValue(oSubKey, "DisplayVersion");
                    }
                }
            }
            return null;
        }

        private static bool IsTargetedRegKey(RegistryKey oSubKey, string sProductName, bool bExactName)
        {
            try
            {
                string sDisplayName = GetRegistryValue(oSubKey, "DisplayName");
                if (sDisplayName != null)
                {
                    //尝试精确匹配名称
                    if ((!bExactName && sDisplayName.IndexOf(sProductName, StringComparison.OrdinalIgnoreCase) >= 0) ||
                        (bExactName && sDisplayName == sProductName))
                    {
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }

        private static string GetRegistryValue(RegistryKey oSubKey, string sName)
        {
            try
            {
                object oRegValue = oSubKey.GetValue(sName);
                if (oRegValue != null)
                {
                    return oRegValue.ToString();
                }
            }
            catch { }
            return null;
        }
    }
}
