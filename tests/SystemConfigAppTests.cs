/*
 * Drives MainForm inside the test process and checks its controls, the input files that Manager
 * writes and the message boxes it shows. Private controls and fields are read by name through
 * reflection (Field), and the WinForms message loop is pumped by hand (PumpUntil) while the form's
 * work thread runs. StartMonitor writes a Units.xml, a MonitorService.exe.config holding its port,
 * and a registry ImagePath next to them, then starts MonitorService. AnswerMessageBoxes clicks the
 * custom message boxes from a timer. Dispose disconnects and disposes every form, stops the
 * monitor and deletes its key. Two tests start the tool as a separate mono process instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using telneno.Stubs;
using telneno.SystemConfigApp;
using Xunit;

namespace telneno.Tests
{
    /// <summary>
    /// The tool's window (jobs A1 to A14), opened under Xvfb as the program opens it, with the Windows Installer stand-in
    /// listing the installed tool, the update feed pointed at a missing file unless a test serves one over HTTP, and the
    /// monitor stand-in (stubs/MonitorService) on a free loopback port found through its MonitorService.exe.config. The
    /// tests that set the process's environment and the registry (collection MachineState) run one at a time. Under
    /// Mono the service control manager is missing, so the operations are followed up to the service start: the input
    /// files that Manager writes for the service.
    /// </summary>
    [Collection("MachineState")]
    public class SystemConfigAppTests : IDisposable
    {
        /// <summary>
        /// StartMonitor points ImagePath at a fresh folder, and Dispose deletes the whole key after
        /// each test.
        /// </summary>
        private const string MONITOR_KEY = @"SYSTEM\CurrentControlSet\Services\TelnenoMotionPlayerMonitor";
        /// <summary>
        /// The first unit in the unedited Units.xml, which the configuration tests select.
        /// </summary>
        private const string UNIT = "KCU-1P-0001";

        /// <summary>
        /// Every form that OpenMainForm opened, so that Dispose can disconnect and dispose each one
        /// even after a failed assertion.
        /// </summary>
        private readonly List<MainForm> m_cForms = new List<MainForm>();
        private MonitorService m_oMonitor;
        /// <summary>
        /// Chosen once per test instance and kept, so a monitor restarted within the same test
        /// listens on the port that the open form already uses.
        /// </summary>
        private int m_nMonitorPort;
        /// <summary>
        /// At most one answering timer lives at a time; AnswerMessageBoxes replaces it and Dispose
        /// ends it.
        /// </summary>
        private System.Windows.Forms.Timer m_oAnswerTimer;

        #region Helpers

        /// <summary>
        /// Reads a non-public instance field declared on the object's runtime type; an unknown name
        /// makes GetField return null and the call throw NullReferenceException.
        /// </summary>
        internal static T Field<T>(object oObject, string sName)
        {
            return (T)oObject.GetType().GetField(sName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(oObject);
        }

        /// <summary>
        /// Lists the installed tool and points its update check at sAppCast, for this process and the ones it starts.
        /// </summary>
        private static void SetInstallation(string sAppCast)
        {
            // Set on this process, so the mono processes that the tests start later inherit it.
            Environment.SetEnvironmentVariable("MSI_PRODUCTS", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "products.txt"));
            // The key sits under HKLM, which the MachineState collection keeps to one test at a
            // time.
            using (RegistryKey oKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\TELNENO\System Configurator"))
            {
                oKey.SetValue("AppCast", sAppCast);
            }
        }

        private MainForm OpenMainForm()
        {
            SetInstallation("file:///nonexistent/SystemConfigurator.xml");
            MainForm oForm = new MainForm();
            m_cForms.Add(oForm);
            oForm.Show();
            // Show only posts the form's first messages; DoEvents runs them so that the controls
            // are filled before the test reads them.
            Application.DoEvents();
            return oForm;
        }

        /// <summary>
        /// Starts the monitor stand-in on a free port, written in a MonitorService.exe.config where the registry says
        /// the monitor service is installed; fEditUnits may change the units it reports.
        /// </summary>
        private void StartMonitor(Action<XmlDocument> fEditUnits = null)
        {
            // Each start gets its own folder, so a restart with edited units never rewrites the
            // files of the monitor that was stopped.
            string sFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(sFolder);
            // Zero means no port has been chosen yet in this test instance.
            if (m_nMonitorPort == 0)
            {
                m_nMonitorPort = FeedServer.GetFreePort();
            }
            File.WriteAllText(Path.Combine(sFolder, "MonitorService.exe.config"), string.Format("<configuration><appSettings><add key=\"Port\" value=\"{0}\" /></appSettings></configuration>", m_nMonitorPort));
            using (RegistryKey oKey = Registry.LocalMachine.CreateSubKey(MONITOR_KEY))
            {
                oKey.SetValue("ImagePath", Path.Combine(sFolder, "MonitorService.exe"));
            }
            XmlDocument oUnits = new XmlDocument();
            // The unedited Units.xml copied next to the tests, holding two units; fEditUnits
            // changes the in-memory copy before it is saved.
            oUnits.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Units.xml"));
            fEditUnits?.Invoke(oUnits);
            oUnits.Save(Path.Combine(sFolder, "Units.xml"));
            // The stopped monitor is kept until the next start replaces it or Dispose stops it.
            m_oMonitor = new MonitorService(Path.Combine(sFolder, "Units.xml"), m_nMonitorPort);
        }

        /// <summary>
        /// Pumps the UI message loop on the test thread between checks, so the form's handlers and
        /// the answering timer keep running; the default limit is 30 s.
        /// </summary>
        private static void PumpUntil(Func<bool> fCondition, int nTimeoutMs = 30000, [CallerLineNumber] int nLine = 0)
        {
            DateTime oLimit = DateTime.Now.AddMilliseconds(nTimeoutMs);
            while (!fCondition())
            {
                // Checked before each pump, so a condition that is already true never reaches the
                // time limit.
                Assert.True(DateTime.Now < oLimit, "timed out at line " + nLine);
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Answers each message box that opens with its first (OK, Yes) or second (Cancel, No) button, and records the
        /// texts and the buttons it saw.
        /// </summary>
        private List<string> AnswerMessageBoxes(bool bFirstButton)
        {
            List<string> cSeen = new List<string>();
            // Disposing the old timer stops it answering, so the list it returned earlier stops
            // growing.
            m_oAnswerTimer?.Dispose();
            // A WinForms timer ticks only while a message loop runs, for instance a modal box's
            // own loop or PumpUntil, which is how it reaches a box that blocks its caller.
            System.Windows.Forms.Timer oTimer = m_oAnswerTimer = new System.Windows.Forms.Timer { Interval = 100 };
            oTimer.Tick += (oSender, oArgs) =>
            {
                // Boxes are matched by type name; ToList takes a snapshot because each click
                // closes a box and changes OpenForms during the loop.
                foreach (Form oBox in Application.OpenForms.Cast<Form>().Where(oForm => oForm.GetType().Name == "MessageBoxForm" && oForm.Visible).ToList())
                {
                    Button oOk = Field<Button>(oBox, "m_oOkButton");
                    Button oCancel = Field<Button>(oBox, "m_oCancelButton");
                    // A hidden button records as empty text, e.g. "Update process failed|Ok|" for
                    // a box that shows only OK.
                    cSeen.Add(string.Format("{0}|{1}|{2}", Field<Label>(oBox, "m_oText").Text, oOk.Visible ? oOk.Text : "", oCancel.Visible ? oCancel.Text : ""));
                    (bFirstButton ? oOk : oCancel).PerformClick();
                }
            };
            oTimer.Start();
            // The list is filled later as boxes appear, so tests read it only after pumping.
            return cSeen;
        }

        private static string Details(MainForm oForm)
        {
            // The details box collects the operations' log lines that the tests search with
            // Contains.
            return Field<TextBox>(oForm, "m_oDetailsBox").Text;
        }

        private static bool IsProcessing(MainForm oForm)
        {
            // The field is null until the first operation starts, and the thread stays in it after
            // it ends, hence both checks.
            Thread oThread = Field<Thread>(oForm, "m_oProcessThread");
            return oThread != null && oThread.IsAlive;
        }

        /// <summary>
        /// The newest input file of that name that Manager wrote in its work folders since oSince.
        /// </summary>
        private static XmlDocument InputFile(string sName, DateTime oSince)
        {
            // Manager's work folders are searched recursively under LocalApplicationData.
            string sWork = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // The one-second allowance covers coarse file times; Last throws
            // InvalidOperationException when no file qualifies, which fails the test.
            string sFile = Directory.GetFiles(sWork, sName, SearchOption.AllDirectories)
                .Where(sPath => File.GetLastWriteTime(sPath) >= oSince.AddSeconds(-1))
                .OrderBy(sPath => File.GetLastWriteTime(sPath)).Last();
            XmlDocument oDocument = new XmlDocument();
            oDocument.LoadXml(File.ReadAllText(sFile));
            return oDocument;
        }

        private static string Value(XmlDocument oDocument, string sName)
        {
            // Takes the first child of the root Cluster whose Name child equals sName and returns
            // its Val, e.g. "1" for "Test" after a refresh; a name holding an apostrophe would
            // break the query.
            return oDocument.SelectSingleNode(string.Format("Cluster/*[Name='{0}']/Val", sName)).InnerText;
        }

        private static MainForm SelectUnit(MainForm oForm, string sUnit)
        {
            ComboBox oUnits = Field<ComboBox>(oForm, "m_oConfigCommUnitSelection");
            // Single throws unless the unit is listed exactly once; the assertions that follow
            // read the labels right away, with no pumping in between.
            oUnits.SelectedItem = oUnits.Items.Cast<object>().Single(oItem => oItem.ToString() == sUnit);
            return oForm;
        }

        private MainForm OpenWithUnits()
        {
            StartMonitor();
            MainForm oForm = OpenMainForm();
            // Two is the count of units in the unedited Units.xml.
            PumpUntil(() => Field<TreeView>(oForm, "m_oFirmwareCommUnitTreeView").Nodes.Count == 2);
            return oForm;
        }

        public void Dispose()
        {
            foreach (MainForm oForm in m_cForms)
            {
                // Disconnecting before Dispose leaves no connection to the monitor that is stopped
                // next.
                Field<Manager>(oForm, "m_oManager").DisconnectFromService();
                oForm.Dispose();
            }
            // Null-conditional because some tests never start a monitor.
            m_oMonitor?.Stop();
            m_oAnswerTimer?.Dispose();
            // the next test finds no monitor unless it starts one
            Registry.LocalMachine.DeleteSubKeyTree(MONITOR_KEY, false);
        }

        #endregion Helpers

        [Fact]
        public void MainForm_OpensWithItsTabsAndTheFirmwareRelease()
        {
            // No monitor runs here; the tabs and the release name must not depend on one.
            MainForm oForm = OpenMainForm();
            TabControl oTabs = Field<TabControl>(oForm, "m_oMainTab");
            // The tab order behind the SelectedIndex values 1 and 2 used by the later tests.
            Assert.Equal(new[] { "Firmware Update", "ACM Type", "Configuration" }, oTabs.TabPages.Cast<TabPage>().Select(oPage => oPage.Text));
            Assert.Equal("Firmware available: TELNENO Firmware 2026.4", Field<Label>(oForm, "m_oFirmwareReleaseName").Text);
        }

        [Fact]
        public void DeviceList_ComesFromTheMonitorAndReturnsAfterAReconnection()
        {
            MainForm oForm = OpenWithUnits();
            TreeView oTree = Field<TreeView>(oForm, "m_oFirmwareCommUnitTreeView");
            Assert.Equal("KCU-1P-0001 [Unknown (Refresh firmware status)]", oTree.Nodes[0].Text);
            Assert.Equal(new[] { "ACM-II (Main) (ACM0001) ", "ACM-II (Secondary) (ACM0002) " }, oTree.Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Select(oNode => oNode.Text));
            Assert.Equal("1.5in - i Series - 250lb (1.5in i Series) (ACT0001)", oTree.Nodes[0].Nodes[0].Nodes[0].Nodes[0].Text);
            // Tree nodes are compared by Name here, and by Text above.
            Assert.Equal(new[] { "KCU-1P-0001", "KCU-1P-0002" }, Field<TreeView>(oForm, "m_oRankSwitchCommUnitTreeView").Nodes.Cast<TreeNode>().Select(oNode => oNode.Name));
            Assert.Equal("ACM Main", Field<TreeView>(oForm, "m_oRankSwitchCommUnitTreeView").Nodes[1].Nodes[0].Text);
            Assert.Equal(new[] { UNIT, "KCU-1P-0002" }, Field<ComboBox>(oForm, "m_oConfigCommUnitSelection").Items.Cast<object>().Select(oItem => oItem.ToString()));

            // the monitor goes away, and comes back with one unit: the tool reconnects by itself
            m_oMonitor.Stop();
            // Removing the last unit leaves only UNIT; the restart reuses m_nMonitorPort, so the
            // form must reconnect by itself.
            StartMonitor(oUnits => oUnits.DocumentElement.RemoveChild(oUnits.DocumentElement.LastChild));
            // A 10 s limit for the reconnection, shorter than the default.
            PumpUntil(() => oTree.Nodes.Count == 1, 10000);
            Assert.Equal(UNIT, oTree.Nodes[0].Name);
        }

        [Fact]
        public void ConfigurationTab_ShowsTheUnitAndFiltersAndPreviewsItsConfigurations()
        {
            // The fault attribute on that one device is what makes the warning asserted at 424 and
            // 425 appear.
            StartMonitor(oUnits => ((XmlElement)oUnits.SelectSingleNode("//Device[@Type='5']")).SetAttribute("ConnectionPortFault", "1"));
            MainForm oForm = OpenMainForm();
            ComboBox oUnits = Field<ComboBox>(oForm, "m_oConfigCommUnitSelection");
            PumpUntil(() => oUnits.Items.Count == 2);
            // Index 2 is the Configuration tab.
            Field<TabControl>(oForm, "m_oMainTab").SelectedIndex = 2;
            ListView oList = Field<ListView>(oForm, "m_oConfigListView");
            // Re-reads the list on each call, so it shows the candidates left after each filter
            // change.
            Func<IEnumerable<string>> fCandidates = () => oList.Items.Cast<ListViewItem>().Select(oItem => oItem.Text);

            // A7: the selected unit and platform as they are
            SelectUnit(oForm, UNIT);
            Assert.Equal("2", Field<Label>(oForm, "m_oConfigAcmTextBox").Text);
            Assert.Equal("4", Field<TextBox>(oForm, "m_oConfigActuatorBox").Text);
            Assert.Equal("2001", Field<Label>(oForm, "m_oActualCodeLbl").Text);
            // Only the platform's own axes carry the check mark: Roll, Pitch and Heave for code
            // 2001.
            Assert.Equal(new[] { "Roll ✓", "Pitch ✓", "Heave ✓", "Yaw", "Sway", "Surge" }, new[] { "Roll", "Pitch", "Heave", "Yaw", "Sway", "Surge" }.Select(sAxis => Field<Label>(oForm, "m_oActual" + sAxis + "CheckLabel").Text));
            Assert.True(Field<Label>(oForm, "m_oConfigurationWarning").Visible);
            Assert.Equal("Actuator connections differ from original configuration ports", Field<Label>(oForm, "m_oConfigurationWarning").Text);

            // A8: the candidates of 2 ACMs and 4 actuators with absolute encoders, then by axes and by code
            Assert.Equal(new[] { "2001", "2002", "2003" }, fCandidates());
            // Requiring heave leaves out 2003.
            Field<CheckBox>(oForm, "m_oHeaveCheckBox").Checked = true;
            Assert.Equal(new[] { "2001", "2002" }, fCandidates());
            // The code box narrows the list to that one code; clearing it below restores the other
            // filters' result.
            Field<TextBox>(oForm, "m_oSpecifiesCodeBox").Text = "2002";
            Assert.Equal(new[] { "2002" }, fCandidates());
            Field<TextBox>(oForm, "m_oSpecifiesCodeBox").Text = "";
            // Asking for 2 actuators on a unit with 2 ACMs matches no candidate.
            Field<TextBox>(oForm, "m_oConfigActuatorBox").Text = "2";
            Assert.Empty(fCandidates());
            // The second unit has one ACM, so the candidates change with the unit alone.
            SelectUnit(oForm, "KCU-1P-0002");
            Assert.Equal("1", Field<Label>(oForm, "m_oConfigAcmTextBox").Text);
            Assert.Equal(new[] { "1002" }, fCandidates());

            // A9: the preview of a selected configuration
            SelectUnit(oForm, UNIT);
            // Unchecking heave brings 2003 back, so item 0 is 2001 again.
            Field<CheckBox>(oForm, "m_oHeaveCheckBox").Checked = false;
            oList.Items[0].Selected = true;
            // Lets the selection's handlers and redraws run before the picture and labels are
            // read.
            Application.DoEvents();
            Assert.True(Field<PictureBox>(oForm, "m_oConfigPicture").Visible);
            Assert.NotNull(Field<PictureBox>(oForm, "m_oConfigAcmPicture").Image);
            // Actuator letters by location; with no yaw on 2001 the yaw label stays hidden.
            Assert.Equal(new[] { "A", "B", "D", "E" }, new[] { "Fl", "Fr", "Bl", "Br" }.Select(sLocation => Field<Label>(oForm, "m_oConfigAct" + sLocation + "Label").Text));
            Assert.False(Field<Label>(oForm, "m_oConfigActYawLabel").Visible);
            // Each row joins its letter, its axes and its location with "|".
            Assert.Equal(new[] { "A|Roll, Pitch, Heave|Front Left", "B|Roll, Pitch, Heave|Front Right", "D|Roll, Pitch, Heave|Rear Left", "E|Roll, Pitch, Heave|Rear Right" },
                Field<ListView>(oForm, "m_oConfigActuatorListView").Items.Cast<ListViewItem>().Select(oItem => string.Join("|", oItem.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(oSub => oSub.Text))));
            Assert.True(Field<Button>(oForm, "m_oConfigApplyButton").Enabled);
        }

        [Fact]
        public void FirmwareRefresh_EnumeratesThenWritesTheTestModeInputsForTheService()
        {
            MainForm oForm = OpenWithUnits();
            // Taken before the click, so InputFile ignores files left by earlier tests.
            DateTime oStart = DateTime.Now;
            Field<Button>(oForm, "m_oFirmwareRefreshButton").PerformClick();
            // True right after the click, because the click itself starts the work thread.
            Assert.True(IsProcessing(oForm));
            PumpUntil(() => !IsProcessing(oForm));

            Assert.Contains("CommUnit Enumeration command completed", Details(oForm));
            // the service start is where Mono stops (no service control manager)
            Assert.Contains("Firmware refresh process failed", Details(oForm));
            XmlDocument oAcmInput = InputFile("FirmwareInput_2.xml", oStart);
            // Test is 1 for a refresh and 0 for an update (487).
            Assert.Equal("1", Value(oAcmInput, "Test"));
            Assert.Equal("1", Value(oAcmInput, "Hub#"));
            // Two seats, 1 and 2, one for each ACM listed under the unit.
            Assert.Equal("2", oAcmInput.SelectSingleNode("Cluster/Array[Name='Seat List']/Dimsize").InnerText);
            Assert.Equal(new[] { "1", "2" }, oAcmInput.SelectNodes("Cluster/Array[Name='Seat List']/Cluster/U8[Name='Seat#']/Val").Cast<XmlNode>().Select(oNode => oNode.InnerText));
            Assert.Equal("KCU0001", Value(InputFile("GatewayInput.xml", oStart), "Serial#"));
        }

        [Fact]
        public void FirmwareUpdate_AsksYesNoThenWritesTheUpdateInputs()
        {
            MainForm oForm = OpenWithUnits();
            // Answering No leaves the confirmation as the only box, and no thread starts (480).
            List<string> cBoxes = AnswerMessageBoxes(false);
            Field<Button>(oForm, "m_oFirmwareUpdateButton").PerformClick();
            Assert.False(IsProcessing(oForm));
            Assert.Equal("Avoid disconnecting or powering off TELNENO hardware while the firmware update is in progress. Interrupting the process may cause problems.|Yes|No", cBoxes.Single());

            DateTime oStart = DateTime.Now;
            // Answering Yes this time; the failure box that follows is answered OK as well and
            // recorded last.
            cBoxes = AnswerMessageBoxes(true);
            Field<Button>(oForm, "m_oFirmwareUpdateButton").PerformClick();
            PumpUntil(() => !IsProcessing(oForm));
            Assert.Equal("0", Value(InputFile("FirmwareInput_2.xml", oStart), "Test"));
            Assert.Equal("Update process failed|Ok|", cBoxes.Last());
        }

        [Fact]
        public void AcmTypeTab_RefreshesAndSwitchesTheOnlyAcm()
        {
            // Removing the first unit leaves a single unit, so the tree has one node.
            StartMonitor(oUnits => oUnits.DocumentElement.RemoveChild(oUnits.DocumentElement.FirstChild));
            MainForm oForm = OpenMainForm();
            TreeView oTree = Field<TreeView>(oForm, "m_oRankSwitchCommUnitTreeView");
            PumpUntil(() => oTree.Nodes.Count == 1);
            Field<TabControl>(oForm, "m_oMainTab").SelectedIndex = 1;
            Button oSwitch = Field<Button>(oForm, "m_oFirmwareRankSwitchButton");

            // Disabled until an ACM node, not the unit node, is selected.
            Assert.False(oSwitch.Enabled);
            oTree.SelectedNode = oTree.Nodes[0].Nodes[0];
            Assert.Equal("Switch to Secondary ACM", oSwitch.Text);
            List<string> cBoxes = AnswerMessageBoxes(true);
            DateTime oStart = DateTime.Now;
            oSwitch.PerformClick();
            PumpUntil(() => !IsProcessing(oForm));
            XmlDocument oInput = InputFile("FirmwareInput_2.xml", oStart);
            Assert.Equal("0", Value(oInput, "Test"));
            // Force Rank 1 marks the switch; Test 0 marks it as a real write rather than a check.
            Assert.Equal("1", Value(oInput, "Force Rank"));
            Assert.Equal("1", oInput.SelectSingleNode("Cluster/Array[Name='Seat List']/Cluster/U8[Name='Seat#']/Val").InnerText);
            // The confirmation shows OK as its first button; the last box is the failure.
            Assert.Equal(new[] { "Ok", "Switch process failed|Ok|" }, new[] { cBoxes[0].Split('|')[1], cBoxes.Last() });

            // The rank refresh is started with the unit node selected.
            oTree.SelectedNode = oTree.Nodes[0];
            oStart = DateTime.Now;
            Field<Button>(oForm, "m_oFirmwareTypeRefreshButton").PerformClick();
            PumpUntil(() => !IsProcessing(oForm));
            Assert.Contains("Firmware rank refresh process failed", Details(oForm));
            // Test 1 again marks the refresh.
            Assert.Equal("1", Value(InputFile("FirmwareInput_2.xml", oStart), "Test"));
        }

        [Fact]
        public void ConfigurationApply_WritesTheChosenConfigurationForTheService()
        {
            MainForm oForm = OpenWithUnits();
            Field<TabControl>(oForm, "m_oMainTab").SelectedIndex = 2;
            SelectUnit(oForm, UNIT);
            ListView oList = Field<ListView>(oForm, "m_oConfigListView");
            // Checking item 0 after item 1 leaves only 2001 checked, as asserted below.
            oList.Items[1].Checked = true;
            oList.Items[0].Checked = true;
            Application.DoEvents();
            Assert.Equal(new[] { "2001" }, oList.CheckedItems.Cast<ListViewItem>().Select(oItem => oItem.Text));

            List<string> cBoxes = AnswerMessageBoxes(true);
            DateTime oStart = DateTime.Now;
            Field<Button>(oForm, "m_oConfigApplyButton").PerformClick();
            // Waits for both the confirmation and the result box, not only the thread's end.
            PumpUntil(() => !IsProcessing(oForm) && cBoxes.Count == 2);
            Assert.StartsWith("Avoid disconnecting or powering off TELNENO hardware while the configuration update", cBoxes[0]);
            XmlDocument oInput = InputFile("ConfigurationInput.xml", oStart);
            Assert.Equal("2001", Value(oInput, "Platform ID"));
            // Both seats of the unit are listed for the platform write.
            Assert.Equal(new[] { "1", "2" }, oInput.SelectNodes("Cluster/Array[Name='Seat#s']/U8/Val").Cast<XmlNode>().Select(oNode => oNode.InnerText));
            // The AIF file is given by its full path.
            Assert.EndsWith("AifConfiguration.xml", Value(oInput, "AIF XML File"));
        }

        [Fact]
        public void ConfigurationRefresh_EnumeratesWithTheProgressFedOverUdp()
        {
            MainForm oForm = OpenWithUnits();
            Field<TabControl>(oForm, "m_oMainTab").SelectedIndex = 2;
            SelectUnit(oForm, UNIT);
            ProgressBar oProgress = Field<ProgressBar>(oForm, "m_oOperationProgressBar");
            // The largest value seen, since the bar may be reset or hidden when the operation
            // ends.
            int nMaximum = 0;
            Field<Button>(oForm, "m_oConfigRefreshButton").PerformClick();
            PumpUntil(() =>
            {
                nMaximum = Math.Max(nMaximum, oProgress.Value);
                return !IsProcessing(oForm);
            });
            Assert.Contains("KCU-1P-0001 refresh in progress.", Details(oForm));
            // At least 75 shows that progress was reported during the run, not only at the start.
            Assert.True(nMaximum >= 75, "progress " + nMaximum);
            Assert.False(Field<Panel>(oForm, "m_oOperationPanel").Visible);
        }

        [Fact]
        public void WindowChrome_DragsClosesAsksWhileBusyAndShowsTheAdvancedPanel()
        {
            MainForm oForm = OpenWithUnits();
            // Calls the private mouse handlers by name with the form as sender and a left-button
            // event at (nX, nY).
            Action<string, int, int> fMouse = (sHandler, nX, nY) => typeof(MainForm).GetMethod(sHandler, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(oForm, new object[] { oForm, new MouseEventArgs(MouseButtons.Left, 1, nX, nY, 0) });
            Point oStart = oForm.Location;
            fMouse("HiddenTitleBar_MouseDown", 10, 10);
            fMouse("HiddenTitleBar_MouseMove", 60, 40);
            fMouse("HiddenTitleBar_MouseUp", 60, 40);
            // Dragging from (10, 10) to (60, 40) moves the form by (50, 30).
            Assert.Equal(new Point(oStart.X + 50, oStart.Y + 30), oForm.Location);
            // After MouseUp a move drags no more, so the location stays.
            fMouse("HiddenTitleBar_MouseMove", 90, 90);
            Assert.Equal(new Point(oStart.X + 50, oStart.Y + 30), oForm.Location);

            Panel oAdvanced = Field<Panel>(oForm, "m_oAdvancedPanel");
            Field<Button>(oForm, "m_oAdvancedButton").PerformClick();
            Assert.True(oAdvanced.Visible);
            // The same button hides the panel again.
            Field<Button>(oForm, "m_oAdvancedButton").PerformClick();
            Assert.False(oAdvanced.Visible);

            // closing while a refresh runs asks first: Cancel keeps the window
            List<string> cBoxes = AnswerMessageBoxes(false);
            Field<Button>(oForm, "m_oFirmwareRefreshButton").PerformClick();
            // The close path: while the refresh runs it asks first, and the box is answered
            // Cancel.
            fMouse("Control_MouseClick", 0, 0);
            Assert.False(oForm.IsDisposed);
            Assert.StartsWith("Operation in progress, exiting the application is not recommended", cBoxes.Single());
            PumpUntil(() => !IsProcessing(oForm));
            // With no operation left the form closes without asking, so the list keeps its single
            // entry.
            fMouse("Control_MouseClick", 0, 0);
            Assert.True(oForm.IsDisposed);
        }

        [Fact]
        public void MessageBoxes_ShowTheirButtonsAndGiveTheClickedResult()
        {
            // The list returned here is dropped; only the results of OK and Yes are checked.
            AnswerMessageBoxes(true);
            Assert.Equal(DialogResult.OK, CustomMessageBox.Show("Text", "Caption", MessageBoxButtons.OK, MessageBoxIcon.Information));
            Assert.Equal(DialogResult.Yes, CustomMessageBox.Show("Text", "Caption", MessageBoxButtons.YesNo, MessageBoxIcon.Warning));
            List<string> cBoxes = AnswerMessageBoxes(false);
            Assert.Equal(DialogResult.Cancel, CustomMessageBox.Show("Text", "Caption", MessageBoxButtons.OKCancel, MessageBoxIcon.Error));
            Assert.Equal(DialogResult.No, CustomMessageBox.Show("Text", "Caption", MessageBoxButtons.YesNo, MessageBoxIcon.Question));
            // Only the boxes answered with their second button are recorded, in the order shown.
            Assert.Equal(new[] { "Text|Ok|Cancel", "Text|Yes|No" }, cBoxes);
        }

        /// <summary>
        /// Runs the tool's firmware update from the command line, as its own process; gives its exit code and output.
        /// </summary>
        private static string[] RunCommandLine()
        {
            // Run from the output folder so that SystemConfigApp.exe and its relative paths
            // resolve.
            ProcessStartInfo oStart = new ProcessStartInfo("mono", "SystemConfigApp.exe -UpdateFirmware")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            using (Process oProcess = Process.Start(oStart))
            {
                // Standard error is read asynchronously while standard output is read to its end,
                // so neither full pipe can block the child.
                System.Threading.Tasks.Task<string> oError = oProcess.StandardError.ReadToEndAsync();
                string sOutput = oProcess.StandardOutput.ReadToEnd();
                oProcess.WaitForExit();
                // Exit code, standard output, standard error, in that order.
                return new[] { oProcess.ExitCode.ToString(), sOutput, oError.Result };
            }
        }

        [Fact]
        public void CommandLine_WaitsForTheUnitsPrintsTheNotificationsAndGivesTheExitCode()
        {
            // with the monitor, the units come and their update goes as far as the service start, which Mono lacks
            StartMonitor();
            string[] aRun = RunCommandLine();
            // With units present, the run reaches Manager.UpdateFirmware and its exception text
            // goes to standard error.
            Assert.Contains("NotImplementedException", aRun[2]);
            Assert.Contains("at telneno.SystemConfigApp.Manager.UpdateFirmware", aRun[2]);

            // without its release file nothing is updated, and the notification is printed
            string sRelease = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Firmware", "FirmwareRelease.xml");
            // Moved aside, then restored in finally even if the run throws, so later tests still
            // find it.
            File.Move(sRelease, sRelease + ".moved");
            try
            {
                aRun = RunCommandLine();
            }
            finally
            {
                File.Move(sRelease + ".moved", sRelease);
            }
            Assert.Equal(CommandLineExecution.UPDATE_TOTAL_FAILURE.ToString(), aRun[0]);
            // Exactly one line of output, with an optional carriage return.
            Assert.Matches("^Firmware release file .*FirmwareRelease.xml does not exist\\r?\\n$", aRun[1]);

            // without the monitor there is no unit
            m_oMonitor.Stop();
            // With the monitor stopped the command finds no unit and fails in the same way.
            Assert.Equal(CommandLineExecution.UPDATE_TOTAL_FAILURE.ToString(), RunCommandLine()[0]);
        }

        [Fact]
        public void UpdateCheckOnLoad_DownloadsTheNewerVersionOfTheFeedInTheRegistry()
        {
            using (FeedServer oServer = new FeedServer())
            {
                // the feed of stubs/update, whose version is newer than the installed 1.0.0
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SystemConfigurator.xml"), Path.Combine(oServer.m_sFolder, "SystemConfigurator.xml"));
                Directory.CreateDirectory(Path.Combine(oServer.m_sFolder, "zip"));
                // The zip holds an empty folder; only the requests for it are checked.
                FileUtils.CompressFolder(Path.Combine(oServer.m_sFolder, "SystemConfigurator.zip"), Path.Combine(oServer.m_sFolder, "zip"));

                // the tool started as its own process: in this one, after the other windows' tests, Mono's web requests
                // could stall until they time out
                SetInstallation(oServer.Url("SystemConfigurator.xml"));
                // The tool inherits MSI_PRODUCTS and reads the AppCast that SetInstallation just
                // wrote.
                using (Process oTool = Process.Start(new ProcessStartInfo("mono", "SystemConfigApp.exe") { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory }))
                {
                    // Polls up to 100 × 100 ms for the feed and zip requests.
                    for (int nTry = 0; nTry < 100 && oServer.Requests.Count < 2; nTry++)
                    {
                        Thread.Sleep(100);
                    }
                    // The tool keeps its window open, so it is killed once the requests are in.
                    oTool.Kill();
                    oTool.WaitForExit();
                }
                // Exactly the feed, then the zip, with no further requests.
                Assert.Equal(new[] { "/SystemConfigurator.xml", "/SystemConfigurator.zip" }, oServer.Requests);
            }
        }
    }
}
