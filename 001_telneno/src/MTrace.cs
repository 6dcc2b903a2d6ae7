/*
 * Defines trace severity levels and a helper that formats a message from a level, a method,
 * optional event text and an optional exception.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace telneno
{
    public enum ETraceLevel
    {
        Info,
        Warning,
        Error
    }

    public static class MTrace
    {
        /// <summary>
        /// Calls compile away unless the calling build defines DEBUG; the text is "Level method :
        /// event", with the exception text appended directly after it.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Debug(ETraceLevel eLevel, MethodInfo oMethodInfo,
            string sLocalEvent, Exception oException)
        {
            StringBuilder sbMessage = new StringBuilder(500);
            sbMessage.Append(eLevel.ToString());
            sbMessage.Append(" ");
            sbMessage.Append(oMethodInfo.ToString());

            if (!string.IsNullOrEmpty(sLocalEvent))
            {
                sbMessage.Append(" : ");
                sbMessage.Append(sLocalEvent);
            }
            if (oException != null)
            {
                sbMessage.Append(oException.ToString());
            }
        }
    }
}
