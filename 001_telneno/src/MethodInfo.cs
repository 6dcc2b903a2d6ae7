/*
 * Describes a method as class, name, assembly and an optional argument list, formatted as
 * "Namespace.Class.Method(args)". GetMethod adds one frame to skip itself, and Load reads the
 * requested frame from a new StackTrace. NoInlining keeps these frames present, since inlining
 * would shift every index. For example, MError.Process calls GetMethod(2), which becomes Load(3):
 * frame 0 is Load, 1 is GetMethod, 2 is Process and 3 is the caller of Process.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Text;

namespace telneno
{
    /// <summary>
    /// Being Serializable, all four fields are serialized, so binary serialization also needs every
    /// stored argument object to be serializable.
    /// </summary>
    [Obfuscation(Feature = "renaming")]
    [Serializable]
    public sealed class MethodInfo
    {
        String m_sMethodName;
        String m_sClassName;
        String m_sAssemblyName;

        /// <summary>
        /// Supplied by the caller, not read from the stack frame; null means an empty argument
        /// list.
        /// </summary>
        Object[] m_aoParams;

        #region Methods - Public

        /// <summary>
        /// Names the caller; e.g. called from Foo.Bar in namespace Ns, it returns "Ns.Foo.Bar()".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String GetMethodName()
        {
            return GetMethod(2, null).FullName;
        }

        /// <summary>
        /// With arguments (5, "x", null) from Ns.Foo.Bar it returns Ns.Foo.Bar(5,"x",null).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String GetMethodName(params object[] aoArgs)
        {
            return GetMethod(2, aoArgs).FullName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MethodInfo GetMethod(int nBackFrame, Object[] aoParams)
        {
            var oReturnValue = new MethodInfo();
            oReturnValue.Load(nBackFrame + 1, aoParams);
            return oReturnValue;
        }

        #endregion

        public MethodInfo()
        {
        }

        public MethodInfo(MethodBase oMethod)
        {
            Load(oMethod);
        }

        /// <summary>
        /// When DeclaringType is null, class and assembly are recorded as "?".
        /// </summary>
        public void Load(MethodBase oMethod)
        {
            m_sMethodName = oMethod.Name;

            var oType = oMethod.DeclaringType;

            if (oType == null) // Interop
            {
                m_sClassName = "?";
                m_sAssemblyName = "?";
            }
            else
            {
                // Type.ToString gives the namespace-qualified name, with generic types in backtick
                // form such as List`1[System.Int32].
                m_sClassName = oType.ToString();
                m_sAssemblyName = oType.Assembly.GetName().Name;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Load(int nBackFrame, Object[] aoParams)
        {
            var oStackTrace = new StackTrace();
            if (oStackTrace.FrameCount > 0)
            {
                // A frame index past the bottom of the stack is clamped to the outermost frame.
                if (nBackFrame >= oStackTrace.FrameCount)
                {
                    var oMethod = oStackTrace.GetFrame(oStackTrace.FrameCount - 1).GetMethod();
                    Load(oMethod);
                }
                else
                {
                    var oMethod = oStackTrace.GetFrame(nBackFrame).GetMethod();
                    Load(oMethod);
                }
            }

            // Arguments are stored even when no frame was available, in which case the names stay
            // null and FullName becomes ".(args)".
            m_aoParams = aoParams;
        }

        #region Properties - Public

        public String MethodName
        {
            get { return m_sMethodName; }
        }

        public String AssemblyName
        {
            get { return m_sAssemblyName; }
        }

        public String ClassName
        {
            get { return m_sClassName; }
        }

        /// <summary>
        ///     String representation of the method.
        /// </summary>
        public String FullName
        {
            // ReSharper disable once NotResolvedInText
            get { return string.Format("{0}.{1}({2})", ClassName, MethodName, Parameters); }
        }

        /// <summary>
        /// Joins arguments with commas: null as null, strings in double quotes, value types by
        /// ToString, other objects in braces; e.g. {null, "a", 3} gives null,"a",3.
        /// </summary>
        public String Parameters
        {
            get
            {
                var oStringBuilder = new StringBuilder();
                if (m_aoParams != null)
                    foreach (var oParam in m_aoParams)
                    {
                        if (oStringBuilder.Length > 0) oStringBuilder.Append(",");

                        if (oParam == null)
                            oStringBuilder.Append("null");
                        else if (oParam.GetType() == typeof(String))
                            oStringBuilder.Append("\"" + oParam + "\"");
                        else if (oParam.GetType().IsValueType)
                            oStringBuilder.Append(oParam);
                        else
                            oStringBuilder.Append("{" + oParam + "}");
                    }

                return oStringBuilder.ToString();
            }
        }

        #endregion

        #region ToString - Public

        /// <summary>
        /// Returning FullName lets an instance be used directly in string formatting and logs.
        /// </summary>
        public override string ToString()
        {
            return FullName;
        }

        #endregion
    }
}
