using System;
using System.Diagnostics;

// ReSharper disable InconsistentNaming

namespace telneno
{
    public delegate void FErrorHandler(ErrorArgs oErrorArgs);

    public static class MError
    {
        static event FErrorHandler g_ErrorEvent;

        public static void RegisterHandler(FErrorHandler fErrorHandler)
        {
            g_ErrorEvent += fErrorHandler;
        }

        /// <summary>
        ///     Process an exception context by forwarding it to all objects registered in the error manager
        /// </summary>
        /// <param name="oExContext">Exception context</param>
        [DebuggerStepThrough]
        public static void Process(Exception oExContext)
        {
            try
            {
                ErrorHandlerAction(MethodInfo.GetMethod(2, null), oExContext, "");
            }
            catch (Exception)
            {
            }
        }

        [DebuggerStepThrough]
        public static void Process(String sLocalEventFormat, params object[] aoParams)
        {
            try
            {
                // ReSharper disable once NotResolvedInText
                var sLocalEvent = String.Format(sLocalEventFormat, aoParams);
                ErrorHandlerAction(MethodInfo.GetMethod(2, null), null, sLocalEvent);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///     Process an exception context by forwarding it to all objects registered in the error manager
        /// </summary>
        /// <param name="oExContext">Exception context</param>
        [DebuggerStepThrough]
        public static void Process(Exception oExContext, String sLocalEventFormat, params object[] aoParams)
        {
            try
            {
                // ReSharper disable once NotResolvedInText
                var sLocalEvent = String.Format(sLocalEventFormat, aoParams);
                ErrorHandlerAction(MethodInfo.GetMethod(2, null), oExContext, sLocalEvent);
            }
            catch (Exception)
            {
            }
        }

        [DebuggerStepThrough]
        static void ErrorHandlerAction(MethodInfo oMethodInfo, Exception oException, String sLocalEvent)
        {
            try
            {
                g_ErrorEvent?.Invoke(new ErrorArgs(oMethodInfo, oException, sLocalEvent));
            }
            catch (Exception)
            {
            }
        }
    }
}
