/*
 * Extension methods that open a registry subkey for writing or create it when it is missing,
 * creating absent parent keys along the way.
 */
using System;
using Microsoft.Win32;

namespace telneno
{
    public static class RegistryKeyExtension
    {
        /// <summary>
        /// Cherche une sous-clef; si elle n'existe pas, elle est créée.
        /// </summary>
        public static RegistryKey GetOrCreateSubKey(this RegistryKey registryKey, string parentString, string subString)
        {
            RegistryKey subKey = registryKey.OpenSubKey(parentString + "\\" + subString, true);
            if (subKey == null)
            {
                subKey = CreateSubKey(registryKey, parentString, subString);
            }
            return subKey;
        }

        /// <summary>
        /// Crée une sous-clef, en créant les clefs parentes manquantes.
        /// </summary>
        public static RegistryKey CreateSubKey(this RegistryKey registryKey, string parentString, string subString)
        {
            var parentKey = registryKey.OpenSubKey(parentString, true);
            if (parentKey == null)
            {
                // Recursion walks up one path level at a time: for "A\B" plus "C" with "A\B"
                // missing, it first creates "B" under "A". The top-level component must already
                // exist, otherwise the exception is thrown.
                var lastIndex = parentString.LastIndexOf("\\");
                if (lastIndex > 0)
                {
                    parentKey = CreateSubKey(registryKey, parentString.Substring(0, lastIndex),
                        parentString.Substring(lastIndex + 1));
                }
                else
                    throw new Exception("BUG : parent key " + parentString + " is not exist.");
            }
            // Opens the key if it already exists, otherwise creates it, and returns it writable.
            return parentKey.CreateSubKey(subString);
        }
    }
}
