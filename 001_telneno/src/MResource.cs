/*
 * Reads embedded manifest resources as a stream or as whole text. The one-argument overloads and a
 * null assembly argument both fall back to the calling assembly.
 */
using System.IO;
using System.Reflection;

namespace telneno
{
    public static class MResource
    {
        public static Stream GetStream(string sResourcePath)
        {
            return GetStream(sResourcePath, Assembly.GetCallingAssembly());
        }

        public static Stream GetStream(string sResourcePath, Assembly oAssembly)
        {
            if (oAssembly == null)
                oAssembly = Assembly.GetCallingAssembly();
            // Returns null, not an exception, when no resource has that name.
            return oAssembly.GetManifestResourceStream(sResourcePath);
        }

        public static string GetString(string sResourcePath)
        {
            return GetString(sResourcePath, Assembly.GetCallingAssembly());
        }

        public static string GetString(string sResourcePath, Assembly oAssembly)
        {
            // A missing resource yields null, which StreamReader rejects with
            // ArgumentNullException; disposing the reader also closes the stream.
            using (StreamReader rSR = new StreamReader(GetStream(sResourcePath, oAssembly ?? Assembly.GetCallingAssembly())))
            {
                return rSR.ReadToEnd();
            }
        }
    }
}
