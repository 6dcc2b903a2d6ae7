/*
 * Event payload that carries an exception, a message and the related method, all fixed at
 * construction; only code in this assembly can create it.
 */
using System;
using System.Reflection;

namespace telneno
{
    public class ErrorArgs : EventArgs
    {
        public readonly Exception Exception;
        public readonly string Message;
        public readonly MethodInfo Method;

        internal ErrorArgs(MethodInfo oMethodInfo, Exception oException, string sMessage)
        {
            Exception = oException;
            Message = sMessage;
            Method = oMethodInfo;
        }
    }
}
