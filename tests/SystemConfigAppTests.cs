using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using telneno.SystemConfigApp;
using Xunit;

namespace telneno.Tests
{
    /// <summary>
    /// The tool's window, opened under Xvfb as the program opens it, with the Windows Installer stand-in listing the
    /// installed tool and the update feed pointed at a closed loopback port. The tests that set the process's
    /// environment and the registry (collection MachineState) run one at a time.
    /// </summary>
    [Collection("MachineState")]
    public class SystemConfigAppTests
    {
        internal static MainForm OpenMainForm()
        {
            Environment.SetEnvironmentVariable("MSI_PRODUCTS", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "products.txt"));
            using (RegistryKey oKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\TELNENO\System Configurator"))
            {
                oKey.SetValue("AppCast", "http://127.0.0.1:9/SystemConfigurator.xml");
            }

            MainForm oForm = new MainForm();
            oForm.Show();
            Application.DoEvents();
            return oForm;
        }

        internal static T Field<T>(object oObject, string sName)
        {
            return (T)oObject.GetType().GetField(sName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(oObject);
        }

        [Fact]
        public void MainForm_OpensWithItsTabsAndTheFirmwareRelease()
        {
            using (MainForm oForm = OpenMainForm())
            {
                TabControl oTabs = Field<TabControl>(oForm, "m_oMainTab");
                Assert.Equal(new[] { "Firmware Update", "ACM Type", "Configuration" }, oTabs.TabPages.Cast<TabPage>().Select(oPage => oPage.Text));
                Assert.Equal("Firmware available: TELNENO Firmware 2026.4", Field<Label>(oForm, "m_oFirmwareReleaseName").Text);
            }
        }
    }
}
