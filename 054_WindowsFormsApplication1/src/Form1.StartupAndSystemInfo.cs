using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Management;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace WindowsFormsApplication1
{
    public partial class Form1 : Form
    {
        // Pages of the support site shown in the report's helpdesk tab.
        string help_all_brands = "https://support.example/";
        string help_cyvezo = "https://support.example/cyvezo";
        string help_obrirex = "https://support.example/obrirex";
        string help_fenvora = "https://support.example/fenvora";

        /// <summary>
        /// Makes a packed report (.jalvivik) open with this tool.
        /// </summary>
        public void associateextension()
        {
            createkey_classesroot(".jalvivik", "JALLERIXInventoryTool.Report");
            createkey_classesroot("JALLERIXInventoryTool.Report\\shell\\open\\command", c + System.Windows.Forms.Application.ExecutablePath + c + " " + c + "%1" + c);
        }

        /// <summary>
        /// A packed report (.jalvivik), as its file association passes it, is unpacked to the
        /// desktop and the tool ends. Any other argument names the report: a folder, or a file
        /// name with or without its folder; the inventory then runs as usual.
        /// </summary>
        public void read_arguments()
        {
            string arg = args[1];
            try
            {
                if (Path.GetExtension(arg).ToUpper() == ".JALVIVIK")
                {
                    if (!decodetohta(Path.GetFileName(arg), Path.GetDirectoryName(arg), Desktop_Path))
                    {
                        MessageBox.Show("Can't open the file : " + arg);
                    }
                    System.Windows.Forms.Application.Exit();
                    return;
                }
                if (directory_exists(arg))
                {
                    Report_Destination_Path = checkslash(arg);
                }
                else
                {
                    if (!empty(Path.GetDirectoryName(arg)))
                    {
                        Report_Destination_Path = checkslash(Path.GetDirectoryName(arg));
                    }
                    Report_Destination_File_Name = Path.GetFileName(arg);
                }
                custom_name_or_path = true;
            }
            catch
            {
                MessageBox.Show("Can't use the argument : " + arg);
                System.Windows.Forms.Application.Exit();
            }
        }

        /// <summary>
        /// Shows the splash with its progress bar and runs the inventory on its own thread. The
        /// timer follows the progress and shows the result when the inventory has finished.
        /// </summary>
        public void display_main_splash_screen()
        {
            Title_Text_Bold.Text = "Collecting information about this computer.";
            Title_Text_Bold.Visible = true;
            Text_Normal_2.Text = "Please wait...";
            Text_Normal_2.Visible = true;
            Progress_Bar.Location = new System.Drawing.Point(19, 120);
            Progress_Bar.Size = new System.Drawing.Size(318, 18);
            Progress_Bar.Visible = true;
            Update_progress_bar_timer.Enabled = true;

            Thread inventory = new Thread(run_inventory);
            inventory.IsBackground = true;
            inventory.Start();
        }

        /// <summary>
        /// Reads everything the report shows, in the order the readers depend on each other, and
        /// writes the report. progbarvalue tells the splash how far it has come.
        /// </summary>
        private void run_inventory()
        {
            readOSproperties();
            readaddremove();
            find_software_in_addremove();
            progbarvalue = 20;

            readnoahsettings();
            readFSNotifysettings();
            readsolus2settings();
            readsolusprosettings();
            readsoluspropatches();
            readSolusMaxsettings();
            readSolusMaxpatches();
            readappraise1settings();
            readappraise2settings();
            readappraise2patches();
            readaventa2settings();
            readaventa3settings();
            readaventa3patches();
            readSmartFitsettings();
            readSmartFitpatches();
            readbellera1settings();
            readbellera1patches();
            progbarvalue = 40;

            readeventviewer();
            readhardware();
            progbarvalue = 60;

            Run_Airlink_test();
            Run_Speedlink_test();
            Run_HIPRO_test();
            Run_NOAHLink_test();
            progbarvalue = 80;

            reportsuccessfullycreated = preparereport(Report_Destination_Path, Report_Destination_File_Name);
            progbarvalue = 100;
            scriptfinished = true;
        }

        private void update_progress_bar_Tick(object sender, EventArgs e)
        {
            Progress_Bar.Value = progbarvalue;
            if (!scriptfinished)
            {
                return;
            }
            Update_progress_bar_timer.Enabled = false;
            Progress_Bar.Visible = false;
            if (reportsuccessfullycreated)
            {
                Title_Text_Bold.Text = "The report was saved. Open it now?";
                Text_Normal_2.Text = Report_Destination_Path + Report_Destination_File_Name;
                YES_button.Location = new System.Drawing.Point(113, 110);
                NO_button.Location = new System.Drawing.Point(182, 110);
                YES_button.Visible = true;
                NO_button.Visible = true;
            }
            else
            {
                Title_Text_Bold.Text = "The report could not be created.";
                Text_Normal_2.Text = "Please use Administrator account.";
                OK_button.Location = new System.Drawing.Point(113, 110);
                OK_button.Visible = true;
            }
        }

        private void OK_button_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void YES_button_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start(Report_Destination_Path + Report_Destination_File_Name);
            }
            catch
            {
                MessageBox.Show("Can't open the file : " + Report_Destination_Path + Report_Destination_File_Name);
            }
            Close();
        }

        private void NO_button_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Lists the installed programs from the uninstall keys, 64-bit view and Wow6432Node.
        /// </summary>
        private void readaddremove()
        {
            string[] keys = { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall" };
            foreach (string keyPath in keys)
            {
                try
                {
                    RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(keyPath);
                    foreach (string s in uninstall.GetSubKeyNames())
                    {
                        RegistryKey program = uninstall.OpenSubKey(s);
                        object name = program.GetValue("DisplayName");
                        if (name != null)
                        {
                            add_rem.Add(new Add_remove
                            {
                                Name = name.ToString(),
                                Version = Convert.ToString(program.GetValue("DisplayVersion")),
                                Install_Location = Convert.ToString(program.GetValue("InstallLocation")),
                                Install_Date = Convert.ToString(program.GetValue("InstallDate")),
                                Uninstall_String = Convert.ToString(program.GetValue("UninstallString"))
                            });
                        }
                    }
                }
                catch { }
            }
        }

        private void readUACsettings()
        {
            string tmp_value = readLMregkey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", "EnableLUA");
            UAC = tmp_value == "1" ? "ON" : "OFF";
            tmp_value = readLMregkey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", "ConsentPromptBehaviorAdmin");
            UAC_Notification = empty(tmp_value) ? "Uknown" : tmp_value;
        }

        private string IsAnAdministrator()
        {
            try
            {
                WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                return conv_to_string(principal.IsInRole(WindowsBuiltInRole.Administrator));
            }
            catch
            {
                return "Uknown";
            }
        }

        private void WMIComputerSystem()
        {
            try
            {
                foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem").Get())
                {
                    Computer_Type = Convert.ToString(mo["SystemType"]);
                    Computer_Model = Convert.ToString(mo["Manufacturer"]) + " " + Convert.ToString(mo["Model"]);
                    Current_Domain = Convert.ToString(mo["Domain"]);
                }
            }
            catch
            {
                Computer_Type = "Uknown";
                Computer_Model = "Uknown";
                Current_Domain = "Uknown";
            }
        }

        private void WMIOperatingSystem()
        {
            try
            {
                foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem").Get())
                {
                    OS_Version = Convert.ToString(mo["Caption"]) + " " + Convert.ToString(mo["Version"]);
                    Service_Pack = Convert.ToString(mo["CSDVersion"]);
                    OS_Type = Convert.ToString(mo["OSArchitecture"]);
                    System_Boot_Date = ManagementDateTimeConverter.ToDateTime(mo["LastBootUpTime"].ToString()).ToString();
                    System_Installation_Date = ManagementDateTimeConverter.ToDateTime(mo["InstallDate"].ToString()).ToString();
                }
            }
            catch
            {
                OS_Version = "Uknown";
                OS_Type = "Uknown";
                System_Boot_Date = "Uknown";
                System_Installation_Date = "Uknown";
            }
        }

        private void WMIProcessor()
        {
            try
            {
                foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT * FROM Win32_Processor").Get())
                {
                    Processor_Name = Convert.ToString(mo["Name"]);
                    Processor_Number_Of_Cores = Convert.ToString(mo["NumberOfCores"]);
                    Current_processor_Speed = Convert.ToString(mo["CurrentClockSpeed"]) + " MHz";
                }
            }
            catch
            {
                Processor_Name = "Uknown";
                Processor_Number_Of_Cores = "Uknown";
                Current_processor_Speed = "Uknown";
            }
        }

        /// <summary>
        /// The newest .NET Framework found under NDP, with its service pack.
        /// </summary>
        private void checkFramework()
        {
            try
            {
                RegistryKey ndp = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP");
                foreach (string version in ndp.GetSubKeyNames())
                {
                    RegistryKey key = ndp.OpenSubKey(version);
                    if (key.GetValue("Version") == null)
                    {
                        key = key.OpenSubKey("Full");
                    }
                    if (key != null && key.GetValue("Version") != null)
                    {
                        NET_Version = key.GetValue("Version").ToString();
                        NET_Service_Pack = Convert.ToString(key.GetValue("SP"));
                    }
                }
            }
            catch
            {
                NET_Version = "Uknown";
            }
        }

        /// <summary>
        /// Disks, memory, processor load, video cards, screens and running processes.
        /// </summary>
        private void readhardware()
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                try
                {
                    if (drive.DriveType != DriveType.Fixed || !drive.IsReady)
                    {
                        continue;
                    }
                    long used = drive.TotalSize - drive.TotalFreeSpace;
                    long free_proc = drive.TotalSize > 0 ? drive.TotalFreeSpace * 100 / drive.TotalSize : 0;
                    HDD_info.Add(new Logical_disk_info
                    {
                        Drive_Name = drive.Name,
                        Size = drive.TotalSize / 1073741824 + " GB",
                        Used = used / 1073741824 + " GB",
                        Free = drive.TotalFreeSpace / 1073741824 + " GB",
                        Used_Proc = (100 - free_proc).ToString(),
                        Free_Proc = free_proc < 10 ? addredcolor(free_proc + " %") : free_proc + " %"
                    });
                }
                catch { }
            }

            try
            {
                foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem").Get())
                {
                    long size = Convert.ToInt64(mo["TotalVisibleMemorySize"]);
                    long free = Convert.ToInt64(mo["FreePhysicalMemory"]);
                    long free_proc = size > 0 ? free * 100 / size : 0;
                    Memory_Size = size / 1024 + " MB";
                    Memory_Used = (size - free) / 1024 + " MB";
                    Memory_Free = free / 1024 + " MB";
                    Memory_Used_Proc = (100 - free_proc).ToString();
                    Memory_Free_Proc = free_proc < 10 ? addredcolor(free_proc + " %") : free_proc + " %";
                }
            }
            catch { }

            try
            {
                // 20 samples of the processor load, one each 100 ms.
                int total = 0;
                for (int i = 0; i < 20; i++)
                {
                    foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT LoadPercentage FROM Win32_Processor").Get())
                    {
                        int load = Convert.ToInt32(mo["LoadPercentage"]);
                        Proc_busy.Add(new Processor_occupancy { Value = load });
                        total += load;
                    }
                    Thread.Sleep(100);
                }
                processormonitortitle = total / Proc_busy.Count + " %";
            }
            catch
            {
                processormonitortitle = "Uknown";
            }

            try
            {
                foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT * FROM Win32_VideoController").Get())
                {
                    video_card.Add(new Video_Card_Info
                    {
                        Name = Convert.ToString(mo["Name"]),
                        Driver_Version = Convert.ToString(mo["DriverVersion"]),
                        Driver_Date = ManagementDateTimeConverter.ToDateTime(mo["DriverDate"].ToString()).ToShortDateString()
                    });
                }
            }
            catch { }
            WPFHA = readCUregkey(@"Software\Microsoft\Avalon.Graphics", "DisableHWAcceleration") == "1" ? "OFF" : "ON";

            foreach (Screen screen in Screen.AllScreens)
            {
                screen_res.Add(new Screen_Resolution { X = screen.Bounds.Width.ToString(), Y = screen.Bounds.Height.ToString() });
            }

            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    run_process.Add(new Running_processes { Name = p.ProcessName, Working_Set = p.WorkingSet64 / 1024 + " KB" });
                    run_process[run_process.Count - 1].Path = p.MainModule.FileName;
                    run_process[run_process.Count - 1].CPU_Time = p.TotalProcessorTime.ToString();
                }
                catch { }
            }
        }
    }
}
