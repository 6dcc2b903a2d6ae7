/*
 * Runs ASP.NET pages in process and carries cookies between requests the way a browser would.
 * Create copies the test assemblies into the site's bin folder and then starts a host in the
 * runtime's own application domain. Each Get builds a CookieRequest that shares this host's cookie
 * dictionary and Set-Cookie list, so cookies set by one answer are sent with every later request.
 * Get blocks until the runtime signals the end of the request and then returns the page text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace telneno.Tests
{
    /// <summary>
    /// Serves the pages of a folder in process through the ASP.NET runtime, as a browser would ask for them: the cookies
    /// of the earlier answers go with each request.
    /// </summary>
    public sealed class WebHost : MarshalByRefObject
    {
        /// <summary>
        /// Maps each cookie name to its "name=value" text; a later cookie with the same name
        /// replaces the earlier one.
        /// </summary>
        private readonly Dictionary<string, string> m_cCookies = new Dictionary<string, string>();
        /// <summary>
        /// Keeps every raw Set-Cookie header in arrival order, duplicates included.
        /// </summary>
        private readonly List<string> m_cSetCookies = new List<string>();

        /// <summary>
        /// The Set-Cookie headers of the answers so far, as the runtime sent them.
        /// </summary>
        public string[] SetCookies
        {
            // Returns a copy, so callers cannot change the recorded list.
            get { return m_cSetCookies.ToArray(); }
        }

        /// <summary>
        /// A host for the pages of sFolder, whose bin folder gets the assemblies of the tests' folder.
        /// </summary>
        public static WebHost Create(string sFolder)
        {
            // CreateApplicationHost loads WebHost in a new domain rooted at sFolder, and that
            // domain resolves assemblies from its bin folder, so the copies must be in place
            // first; true overwrites copies from earlier runs.
            Directory.CreateDirectory(Path.Combine(sFolder, "bin"));
            foreach (string sAssembly in new[] { "telneno.Tests.dll", "telneno.dll", "SystemConfigApp.exe" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sAssembly), Path.Combine(sFolder, "bin", sAssembly), true);
            }
            // The result is a cross-domain proxy, which is possible because WebHost derives from
            // MarshalByRefObject.
            return (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", sFolder);
        }

        public string Get(string sPage, string sQuery)
        {
            using (StringWriter oOutput = new StringWriter())
            {
                CookieRequest oRequest = new CookieRequest(sPage, sQuery, oOutput, m_cCookies, m_cSetCookies);
                // The runtime may finish the request on another thread after ProcessRequest
                // returns, so the output is read only after the end signal.
                HttpRuntime.ProcessRequest(oRequest);
                // The wait's result is ignored; after 30 seconds the text written so far is
                // returned.
                oRequest.m_oEnded.WaitOne(30000);
                return oOutput.ToString().Trim();
            }
        }

        public override object InitializeLifetimeService()
        {
            // A null lease never expires, so the proxy stays usable however long the tests run.
            return null;
        }

        private sealed class CookieRequest : SimpleWorkerRequest
        {
            private readonly Dictionary<string, string> m_cCookies;
            private readonly List<string> m_cSetCookies;
            public readonly ManualResetEvent m_oEnded = new ManualResetEvent(false);

            public CookieRequest(string sPage, string sQuery, TextWriter oOutput, Dictionary<string, string> cCookies, List<string> cSetCookies) : base(sPage, sQuery, oOutput)
            {
                m_cCookies = cCookies;
                m_cSetCookies = cSetCookies;
            }

            public override string GetKnownRequestHeader(int nIndex)
            {
                if (nIndex == HeaderCookie)
                {
                    // Joins the stored pairs into one Cookie header, for example "a=1; b=2"; with
                    // no cookies the header is empty.
                    return string.Join("; ", new List<string>(m_cCookies.Values));
                }
                return base.GetKnownRequestHeader(nIndex);
            }

            public override void SendKnownResponseHeader(int nIndex, string sValue)
            {
                if (nIndex == HeaderSetCookie)
                {
                    KeepCookie(sValue);
                }
                // The header is recorded and still passed on, so the response is unchanged.
                base.SendKnownResponseHeader(nIndex, sValue);
            }

            public override void EndOfRequest()
            {
                // The base work finishes before the signal, so Get never reads a half-written
                // answer.
                base.EndOfRequest();
                m_oEnded.Set();
            }

            private void KeepCookie(string sSetCookie)
            {
                m_cSetCookies.Add(sSetCookie);
                // For "id=abc; path=/; HttpOnly" the kept text is "id=abc" and the key is "id";
                // attributes are dropped, and text without '=' becomes its own key.
                string sCookie = sSetCookie.Split(';')[0];
                m_cCookies[sCookie.Split('=')[0]] = sCookie;
            }
        }
    }
}
