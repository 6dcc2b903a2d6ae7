/*
 * Invokes a public parameterless method by name, looked up on an object's runtime type or on a
 * given type, and returns its result, which is null for a void method.
 */
using System;
using System.Reflection;

namespace telneno
{ 
    public class Reflexion
    {
        /// <summary>
        /// GetMethod returns null for an unknown or non-public name, and the Invoke call then
        /// throws NullReferenceException. An overloaded name throws AmbiguousMatchException.
        /// </summary>
        public static object ReflexionCallMethod(object oTest, string sName)
        {
            // Obtenir le pointeur de la méthode.
            var oMethod = oTest.GetType().GetMethod(sName);

            // Appler la méthode (sans paramètre.)
            object oResult = oMethod.Invoke(oTest, null);

            return oResult;
        }

        /// <summary>
        /// Looking up on oTestType allows a base or declared type to be used. oTest may be null
        /// when the method is static.
        /// </summary>
        public static object ReflexionCallMethod(object oTest, Type oTestType, string sName)
        {
            // Obtenir le pointeur de la méthode.
            var oMethod = oTestType.GetMethod(sName);

            // Appler la méthode (sans paramètre.)
            object oResult = oMethod.Invoke(oTest, null);

            return oResult;
        }
    }
}
