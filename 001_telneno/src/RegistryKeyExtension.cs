/*
 * Opens a registry subkey for writing, creating it and any missing intermediate keys first.
 */
using System;
using Microsoft.Win32;

namespace telneno
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public static class RegistryKeyExtension
    {
        /// <summary>
        /// Opens parentString\subString writable, or creates it through CreateSubKey below, which
        /// also creates missing parents.
        /// </summary>
        public static RegistryKey GetOrCreateSubKey(this RegistryKey registryKey, string parentString, string subString)
        {
            var key = registryKey.OpenSubKey(parentString + "\\" + subString, true);
            if (key == null)
            {
                key = registryKey.CreateSubKey(parentString, subString);
            }

            return key;
        }

        public static RegistryKey CreateSubKey(this RegistryKey registryKey, string parentString, string subString)
        {
            var key = registryKey.OpenSubKey(parentString, true);
            if (key == null)
            {
                // Recurses one level up: for a missing "A\B" it calls CreateSubKey with "A" and
                // "B" and uses the created B as the parent. The first segment of parentString must
                // already exist, because a missing top-level name has no backslash and throws.
                int idx = parentString.LastIndexOf("\\");
                if (idx > 0)
                {
                    key = registryKey.CreateSubKey(parentString.Substring(0, idx), parentString.Substring(idx + 1));
                } 
                else 
                {
                    throw new Exception("BUG : parent key " + parentString + " is not exist.");
                }
                
            }
            
            return key.CreateSubKey(subString);
        }
    }
}
