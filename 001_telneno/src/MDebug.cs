/*
 * Debug-only helpers for formatting messages, walking dictionaries and collections, and
 * serializing objects to XML or binary. Every method is marked Conditional("DEBUG"), so in builds
 * without the DEBUG symbol the calls and the evaluation of their arguments are removed entirely at
 * the call site.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace telneno
{
    public static class MDebug
    {
        /// <summary>
        /// string.Format throws FormatException when the placeholders do not match the arguments;
        /// nothing here catches it.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Fail(String sMessageFormat, params object[] aoParams)
        {
            // ReSharper disable once NotResolvedInText
            var sMessage = string.Format(sMessageFormat, aoParams);
        }

        [Conditional("DEBUG")]
        public static void PrintDictionary(IDictionary iDict)
        {
            // Each entry is cast to DictionaryEntry, which the non-generic IDictionary enumerator
            // yields.
            foreach (var oDictEntry in iDict)
            {
                // ReSharper disable once UnusedVariable
                var oEntry = (DictionaryEntry) oDictEntry;
            }
        }

        [Conditional("DEBUG")]
        public static void PrintDictionary<K, V>(IDictionary<K, V> iDict)
        {
            foreach (var oDictEntry in iDict)
            {
            }
        }

        [Conditional("DEBUG")]
        public static void PrintCollection(IEnumerable iColl)
        {
            foreach (var oItem in iColl)
            {
            }
        }

        /// <summary>
        /// XmlSerializer needs a public type with a parameterless constructor; any failure,
        /// including a null argument, is swallowed.
        /// </summary>
        [Conditional("DEBUG")]
        public static void PrintXml(object oObjectToDebug)
        {
            try
            {
                var oStringWriter = new StringWriter(new StringBuilder());
                var oSerializer = new XmlSerializer(oObjectToDebug.GetType());
                oSerializer.Serialize(oStringWriter, oObjectToDebug);
            }
            catch (Exception)
            {
            }
        }

        [Conditional("DEBUG")]
        public static void PrintBin(object oObjectToDebug)
        {
            try
            {
                var oMemoryStream = new MemoryStream();
                // BinaryFormatter needs the object graph to be marked Serializable; failures are
                // swallowed.
                var oSerializer = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                oSerializer.Serialize(oMemoryStream, oObjectToDebug);
            }
            catch (Exception)
            {
            }
        }

        [Conditional("DEBUG")]
        public static void PrintBin(Byte[] aoData)
        {
            // Bytes below 31 become '.', and every other byte maps directly to the char of the
            // same code; e.g. {0x41, 0x0A} gives "A.", while byte 31 itself is kept.
            var sbBinStuff = new StringBuilder(aoData.Length);
            foreach (var oByte in aoData)
                if (oByte < 31)
                    sbBinStuff.Append('.');
                else
                    sbBinStuff.Append((char) oByte);
        }
    }
}
