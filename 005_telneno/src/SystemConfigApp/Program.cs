/*
 * Either runs a firmware update from the command line and returns its exit code, or opens the main
 * window and returns 0 once it closes. The arguments are joined with no separator before the
 * check, so only arguments that join to exactly -UpdateFirmware take the command-line path.
 */
using System;
using System.Runtime.Versioning;
using System.Windows.Forms;

namespace telneno.SystemConfigApp
{
    [SupportedOSPlatform("windows")]
    static class Program
    {
        /// <summary>
        /// Shows the graphical user interface of the application.
        /// </summary>
        static void ShowGUI(string[] args)
        {
            // Both settings must come before any window is created, so they are set ahead of
            // MainForm.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks until the main form closes.
            Application.Run(new MainForm());
        }

        [STAThread]
        static int Main(string[] args)
        {
            // Check wether the executable is launched to update MotionPlayer and return without UI
            if (string.Concat(args) == "-UpdateFirmware")
            {
                // Example: args {"-Update", "Firmware"} also match, because they are joined before
                // comparing.
                return CommandLineExecution.ExecuteFirmwareUpdateFromCommandLine();
            }

            // Launch the GUI version of System configurator
            ShowGUI(args);

            return 0;
        }
    }
}
