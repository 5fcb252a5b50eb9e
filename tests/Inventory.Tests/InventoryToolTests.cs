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

        // Runs the tool as the README starts it, with a fresh home whose Desktop receives the
        // report, and waits for the report to be complete.
        [Fact]
        public void Tool_started_under_mono_writes_its_report_to_the_desktop()
        {
            string home = Path.Combine(Path.GetTempPath(), "inventory-" + Guid.NewGuid().ToString("N"));
            string desktop = Path.Combine(home, "Desktop");
            Directory.CreateDirectory(desktop);
            string exe = Path.Combine(RepoRoot(), "054_WindowsFormsApplication1", "bin", "Debug", "net48", "WindowsFormsApplication1.exe");

            ProcessStartInfo psi = new ProcessStartInfo("xvfb-run", "-a mono \"" + exe + "\"");
            psi.WorkingDirectory = home;
            psi.UseShellExecute = false;
            psi.Environment["HOME"] = home;
            psi.Environment["MONO_IOMAP"] = "all";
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
                    // The tool stays open to ask whether to open the report.
                    tool.Kill(true);
                    Directory.Delete(home, true);
                }
            }

            Assert.Contains("<title>JALLERIX Inventory Tool Report", report);
            Assert.Contains("<tr><td>Current User :</td><td>" + Environment.UserName + "</td></tr>", report);
            Assert.Contains("Hard Disk", report);
            Assert.Contains("Running Processes", report);
            // This machine has no fitting products: the software list says so.
            Assert.Matches("Add or Remove Programs</td></tr>\\s*<tr[^>]*><td><table[^>]*><td[^>]*></td><td><b></b> Not Installed", report);
        }
    }
}
