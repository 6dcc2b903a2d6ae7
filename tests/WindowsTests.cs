/*
 * Checks the Windows Installer product queries and the service path lookup against state written
 * into the registry, a temporary folder and the MSI_PRODUCTS environment variable. The shared
 * collection keeps other machine-state tests from running at the same time. Each product line
 * holds tab-separated fields: product code, name, version, folder, and ';'-separated file names.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace telneno.Tests
{
    /// <summary>
    /// Jobs L9 (Windows Installer queries through the stand-in in stubs/msi) and L18 (service path from the registry).
    /// </summary>
    [Collection("MachineState")]
    public class WindowsTests
    {
        private const string UNINSTALL = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        [Fact]
        public void MsiQueries_FindVersionAndInstalledExecutable()
        {
            // the fallback reads the Uninstall keys that every Windows has
            Registry.LocalMachine.CreateSubKey(UNINSTALL).Close();
            // Both the 64-bit and the 32-bit Uninstall keys are created, so neither lookup fails
            // on a missing key.
            Registry.LocalMachine.CreateSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall").Close();
            // A fresh GUID folder keeps runs from seeing each other's files.
            string sFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(sFolder);
            // Only Tool.exe exists on disk; Missing.exe is never written.
            File.WriteAllText(Path.Combine(sFolder, "Tool.exe"), "");
            string sProducts = Path.Combine(sFolder, "products.txt");
            // The first product also lists Tool.exe, but its folder is /nowhere, so only the
            // second line can satisfy the lookups below.
            File.WriteAllText(sProducts, "{11111111-2222-3333-4444-555555555555}\tOther Product\t9.9.9\t/nowhere\tTool.exe\n" +
                "{AAAAAAAA-BBBB-CCCC-DDDD-EEEEEEEEEEEE}\tTELNENO Test Suite\t2.3.4\t" + sFolder + "\tReadme.txt;Tool.exe\n");
            Environment.SetEnvironmentVariable("MSI_PRODUCTS", sProducts);

            Assert.Equal("2.3.4", MMsiUtils.GetMsiProductVersion("TELNENO Test Suite", true));
            // With false a part of the name is enough; with true the same part finds nothing and
            // yields an empty string, not null.
            Assert.Equal("2.3.4", MMsiUtils.GetMsiProductVersion("Test Suite", false));
            Assert.Equal("", MMsiUtils.GetMsiProductVersion("Test Suite", true));
            Assert.Equal(sFolder, MMsiUtils.GetMsiInstallPath("Test Suite", "Tool.exe"));
            // A full name plus a file that exists yields the folder joined with the file name.
            Assert.Equal(Path.Combine(sFolder, "Tool.exe"), MMsiUtils.GetMsiInstallExe("TELNENO Test Suite", "Tool.exe", true));
            Assert.Equal("", MMsiUtils.GetMsiInstallExe("TELNENO Test Suite", "Missing.exe", true));
            // Called without the last argument; an unknown product gives an empty string.
            Assert.Equal("", MMsiUtils.GetMsiInstallExe("Unknown Product", "Tool.exe"));
        }

        [Fact]
        public void GetServicePath_ReadsTheImagePath()
        {
            using (RegistryKey oKey = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\TelnenoTestService"))
            {
                // The path is quoted because it holds a space, and an argument follows it.
                oKey.SetValue("ImagePath", "\"/opt/telneno monitor/MonitorService.exe\" -run");
            }
            // true yields the folder without quotes or argument, false the full executable path,
            // and an unknown service null.
            Assert.Equal("/opt/telneno monitor", WindowsService.GetServicePath("TelnenoTestService", true));
            Assert.Equal("/opt/telneno monitor/MonitorService.exe", WindowsService.GetServicePath("TelnenoTestService", false));
            Assert.Null(WindowsService.GetServicePath("TelnenoNoSuchService", true));
        }
    }
}
