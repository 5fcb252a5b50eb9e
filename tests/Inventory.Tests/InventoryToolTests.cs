using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Inventory.Tests
{
    public class InventoryToolTests
    {
        static string RepoRoot()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "CyveZo.sln")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }

        // Runs the tool as the README starts it and waits for the report to be complete (the tool
        // stays open to ask whether to open the report, so RunTool ends it).
        [Fact]
        public void Tool_started_under_mono_writes_its_report_to_the_desktop()
        {
            string report = RunTool(home => { });

            Assert.Contains("<title>JALLERIX Inventory Tool Report", report);
            Assert.Contains("<tr><td>Current User :</td><td>" + Environment.UserName + "</td></tr>", report);
            Assert.Contains("Hard Disk", report);
            Assert.Contains("Running Processes", report);
            // This machine has no fitting products: the software list says so.
            Assert.Matches("Add or Remove Programs</td></tr>\\s*<tr[^>]*><td><table[^>]*><td[^>]*></td><td><b></b> Not Installed", report);
        }

        // Runs the tool as the README starts it, with a fresh home whose Desktop receives the
        // report; prepare lays out the home (Mono's event log and registry are read from folders
        // the environment names) before the start. Returns the complete report.
        static string RunTool(Action<string> prepare, params (string Name, string Value)[] environment)
        {
            string home = Path.Combine(Path.GetTempPath(), "inventory-" + Guid.NewGuid().ToString("N"));
            string desktop = Path.Combine(home, "Desktop");
            Directory.CreateDirectory(desktop);
            prepare(home);
            string exe = Path.Combine(RepoRoot(), "054_WindowsFormsApplication1", "bin", "Debug", "net48", "WindowsFormsApplication1.exe");

            ProcessStartInfo psi = new ProcessStartInfo("xvfb-run", "-a mono \"" + exe + "\"");
            psi.WorkingDirectory = home;
            psi.UseShellExecute = false;
            psi.Environment["HOME"] = home;
            psi.Environment["MONO_IOMAP"] = "all";
            foreach (var variable in environment)
            {
                psi.Environment[variable.Name] = variable.Value.Replace("~", home);
            }
            string report = "";
            using (Process tool = Process.Start(psi))
            {
                try
                {
                    for (int i = 0; i < 240 && !report.Contains("</body>"); i++)
                    {
                        Thread.Sleep(500);
                        string file = Directory.GetFiles(desktop, "*Inventory.hta").FirstOrDefault();
                        if (file != null)
                        {
                            report = File.ReadAllText(file);
                        }
                    }
                }
                finally
                {
                    tool.Kill(true);
                    Directory.Delete(home, true);
                }
            }
            Assert.Contains("</body>", report);
            return report;
        }

        // Writes an error entry into the Application log of Mono's file event log under home.
        static void WriteApplicationError(string home, int number, string source, string message)
        {
            string log = Path.Combine(home, "eventlog", "Application");
            Directory.CreateDirectory(log);
            File.WriteAllText(Path.Combine(log, number + ".log"),
                "InstanceID: 1000\nEntryType: 1\nSource: " + source + "\nCategory: 0\nTimeGenerated: 20240102030405000\nReplacementStrings: 1\n" + message + "\0");
        }

        [Fact]
        public void AnEventLogMessageIsShownAsItsTextInTheEventViewerTable()
        {
            string report = RunTool(home => WriteApplicationError(home, 1, "Disk Monitor", "Free space < 10 % on drives C & D"),
                ("MONO_EVENTLOG_TYPE", "local:~/eventlog"));

            Assert.Contains("<td>Disk Monitor</td><td>Free space &lt; 10 % on drives C &amp; D</td></tr>", report);
        }

        [Fact]
        public void TheSpeedlinkSummaryCountsOnlyTheSpeedlinkTestsOwnError()
        {
            string report = RunTool(home => { });

            // Neither Speedlink nor NOAHlink is installed here: only the Speedlink test's own error is Speedlink's.
            Assert.Matches("window_top_1>Speedlink</td></tr>\\s*<tr class=window_bottom_1><td><table class=window_bottom_1><td class=button_cell></td><td><b></b> 1 Error\\(s\\)<", report);
        }
    }
}
