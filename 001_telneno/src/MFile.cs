using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace telneno
{
    public static class MFile
    {
        /// <summary>
        /// Return the directory of the given assembly, or of this assembly if none is given
        /// </summary>
        public static String GetAssemblyPath(Assembly oAssembly = null)
        {
            // If no assembly is defined choose the executing assembly
            if (oAssembly == null)
                oAssembly = Assembly.GetExecutingAssembly();

            return Path.GetDirectoryName(oAssembly.Location);
        }

        /// <summary>
        /// Gets the file path of the executable (for WPF use System.Windows.Application.ResourceAssembly.Location instead)
        /// </summary>
        public static String GetExecutablePath( )
        {
            return Process.GetCurrentProcess( ).MainModule.FileName;
        }
    }
}
