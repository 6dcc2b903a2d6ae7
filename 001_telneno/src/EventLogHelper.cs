/*
 * Writes entries to the Windows Application event log and registers the event source first when it
 * does not exist. The second overload uses the running product's name as the source.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Versioning;

namespace telneno
{
    [SupportedOSPlatform("windows")]
    public static class EventLogHelper
    {
        private const string LOG_NAME = "Application";

        public static void Write(string sSource, EventLogEntryType eLevel, string sMessage)
        {
            try
            {
                // Any failure, in creating the source or in writing, is swallowed, so logging
                // never throws and the entry is simply lost.
                if (!EventLog.SourceExists(sSource)) { EventLog.CreateEventSource(sSource, LOG_NAME); }
                EventLog.WriteEntry(sSource, sMessage, eLevel);
            }
            catch
            {
            }
        }

        public static void Write(EventLogEntryType eLevel, string sMessage)
        {
            // Falls back to the calling assembly when there is no entry assembly; with no product
            // attribute, nothing is logged.
            object[] attributes = (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            if (attributes.Length > 0)
            {
                Write(((AssemblyProductAttribute)attributes[0]).Product, eLevel, sMessage);
            }
        }
    }
}
