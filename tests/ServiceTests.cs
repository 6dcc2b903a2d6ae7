using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace telneno.Tests
{
    /// <summary>
    /// Job S2: the built SystemConfigService.exe under Mono's service host, with the vendor tools' stand-ins of
    /// stubs/tools found through the Windows Installer stand-in. The host keeps running after the service stops itself,
    /// so each test ends it.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        private const string TOOLS = "TELNENO System Configurator Tools";

        private readonly string m_sFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string m_sTools = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tools");
        private readonly List<Process> m_cHosts = new List<Process>();

        public ServiceTests()
        {
            // for an installation that Windows Installer does not list, the host falls back on the Uninstall keys that
            // every Windows has
            Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall").Close();
            Registry.LocalMachine.CreateSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall").Close();
            Directory.CreateDirectory(m_sFolder);
            File.Delete(Path.Combine(m_sTools, "tools.log"));
            File.WriteAllText(Path.Combine(m_sFolder, "gw.xml"), "<Cluster />");
            File.WriteAllText(Path.Combine(m_sFolder, "a.xml"), "<Cluster />");
            File.WriteAllText(Path.Combine(m_sFolder, "b.xml"), "<Cluster />");
        }

        #region Helpers

        /// <summary>
        /// Starts the service in mono-service with those arguments, the Windows Installer listing sProduct with the tools.
        /// </summary>
        private Process StartService(string sProduct, params string[] aArguments)
        {
            string sProducts = Path.Combine(m_sFolder, Guid.NewGuid() + ".txt");
            File.WriteAllText(sProducts, string.Format("{{6F0C2A10-0000-4000-8000-000000000002}}\t{0}\t1.0.0\t{1}\t{2}\n", sProduct, m_sTools,
                string.Join(";", Directory.GetFiles(m_sTools, "*.exe").Select(Path.GetFileName))));
            ProcessStartInfo oStart = new ProcessStartInfo("mono-service", string.Format("--no-daemon -d:\"{0}\" -l:\"{1}.lock\" SystemConfigService.exe {2}",
                AppDomain.CurrentDomain.BaseDirectory, sProducts, string.Join(" ", aArguments.Select(sArgument => "\"" + sArgument + "\""))))
            { UseShellExecute = false };
            oStart.EnvironmentVariables["MSI_PRODUCTS"] = sProducts;
            Process oHost = Process.Start(oStart);
            m_cHosts.Add(oHost);
            return oHost;
        }

        private string Input(string sName)
        {
            return Path.Combine(m_sFolder, sName);
        }

        /// <summary>
        /// The tools that ran, in order, with their input files.
        /// </summary>
        private string[] ToolsLog()
        {
            string sLog = Path.Combine(m_sTools, "tools.log");
            return File.Exists(sLog) ? File.ReadAllLines(sLog) : new string[0];
        }

        /// <summary>
        /// The processes that the host started and that still run (the gateway until it is killed).
        /// </summary>
        private static string Children(Process oHost)
        {
            Process oList = Process.Start(new ProcessStartInfo("pgrep", "-P " + oHost.Id) { UseShellExecute = false, RedirectStandardOutput = true });
            string sChildren = oList.StandardOutput.ReadToEnd();
            oList.WaitForExit();
            return sChildren;
        }

        private static void WaitUntil(Func<bool> fCondition, [System.Runtime.CompilerServices.CallerLineNumber] int nLine = 0)
        {
            for (int nTry = 0; nTry < 300 && !fCondition(); nTry++)
            {
                Thread.Sleep(100);
            }
            Assert.True(fCondition(), "timed out at line " + nLine);
        }

        public void Dispose()
        {
            m_cHosts.ForEach(oHost => oHost.Kill());
        }

        #endregion Helpers

        [Fact]
        public void Firmware_RunsTheGatewayAndTheProgrammerOnEachFileInOrder()
        {
            Process oHost = StartService(TOOLS, "/firmware", Input("gw.xml"), Input("a.xml"), Input("b.xml"));
            WaitUntil(() => ToolsLog().Length == 3);
            Assert.Equal(new[] { "KCU_EthernetGateway.exe " + Input("gw.xml"), "KC_Programmer_Batch.exe " + Input("a.xml"), "KC_Programmer_Batch.exe " + Input("b.xml") }, ToolsLog());
            // the gateway is killed once the programmer is done
            WaitUntil(() => Children(oHost) == "");
        }

        [Fact]
        public void Process_RunsOnlyAKnownCompleteRequestOfAListedInstallation()
        {
            // the configuration runs the platform tool on the project file alone
            Process oHost = StartService(TOOLS, "/Configuration", Input("gw.xml"), Input("a.xml"), Input("b.xml"));
            WaitUntil(() => ToolsLog().Length == 2);
            Assert.Equal("KCH_ProgACM-H_AIF_Platform.exe " + Input("a.xml"), ToolsLog()[1]);
            WaitUntil(() => Children(oHost) == "");

            // an unknown request, too few arguments, or tools that Windows Installer does not list: nothing runs
            File.Delete(Path.Combine(m_sTools, "tools.log"));
            StartService(TOOLS, "/update", Input("gw.xml"), Input("a.xml"));
            StartService(TOOLS, "/enumerate", Input("gw.xml"));
            StartService("TELNENO Other Tools", "/enumerate", Input("gw.xml"), Input("a.xml"));
            // each host writes its lock file before it starts the service, which would start the gateway at once
            WaitUntil(() => Directory.GetFiles(m_sFolder, "*.lock").Length == 4);
            Thread.Sleep(2000);
            Assert.Empty(ToolsLog());
        }
    }
}
