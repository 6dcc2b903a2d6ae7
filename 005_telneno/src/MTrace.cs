/*
 * Assembles a one-line debug trace from a level, a method, an optional event note and an optional
 * exception. Calls to it are removed from builds that do not define DEBUG.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Reflection;

namespace telneno
{
    public static class MTrace
    {
        /// <summary>
        /// When DEBUG is undefined, call sites are dropped together with the evaluation of their
        /// arguments.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Debug(ETraceLevel eLevel, MethodInfo oMethodInfo, string sLocalEvent, Exception oException)
        {
            StringBuilder oBuilder = new StringBuilder(500);

            oBuilder.Append(eLevel.ToString());
            oBuilder.Append(" ");
            oBuilder.Append(oMethodInfo.ToString());

            if (!string.IsNullOrEmpty(sLocalEvent))
            {
                oBuilder.Append(" : ");
                oBuilder.Append(sLocalEvent);
            }

            if (oException != null)
            {
                oBuilder.Append(oException.ToString());
            }
        }
    }
}
