/*
 * Form1 is the main window of a system inventory tool. Its fields are shared state: machine, OS,
 * folder and per-application details, plus event counters, which other members of the class fill
 * in and later read. On load, define_form_elements builds hidden controls and the window title,
 * and define_tool_paths resolves the temp folder, the desktop and the report file name and checks
 * access to both folders. After that the form calls associateextension, handles any command-line
 * arguments and may show the splash screen. The order matters because the path fields must be set
 * before anything that reads them runs.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Runtime.InteropServices;
using System.Security.Principal;
using win = System.Windows.Forms;
using pg = System.Windows.Forms.PropertyGrid;
using pageset = System.Drawing.Printing.PageSettings;
using printdlgex = System.Windows.Forms.PrintDialog;
using System.Management;
using System.IO;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Net.NetworkInformation;


namespace WindowsFormsApplication1
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// These controls are created in code by define_form_elements, not by a designer, and they
        /// stay hidden until some other code makes them visible.
        /// </summary>
        System.Windows.Forms.Button OK_button;
        System.Windows.Forms.Button YES_button;
        System.Windows.Forms.Button NO_button;
        System.Windows.Forms.PictureBox Picture_Box;
        System.Windows.Forms.ProgressBar Progress_Bar;
        System.Windows.Forms.Label Title_Text_Bold;
        System.Windows.Forms.Label Text_Normal_1;
        System.Windows.Forms.Label Text_Normal_2;
        /// <summary>
        /// This is a Windows Forms timer, so its Tick handler runs on the UI thread and can update
        /// controls directly.
        /// </summary>
        System.Windows.Forms.Timer Update_progress_bar_timer;
        /// <summary>
        /// Every text field starts as an empty string rather than null, so a value that was never
        /// collected still reads as "" in later string work.
        /// </summary>
        string FSNotify_Log_File_Location = "";
        string FSNotify_Log_File = "";
        string FSNotify_Window_Title = "";
        string FSNotify_Display_Name = "";
        string FSNotify_Installation_Path = "";
        string FSNotify_Version = "";
        /// <summary>
        /// These machine, OS and folder fields stay empty until collection code assigns them;
        /// define_tool_paths assigns only the temp, desktop and report fields.
        /// </summary>
        string Computer_Type = "";
        string Computer_Model = "";
        string Processor_Name = "";
        string Processor_Number_Of_Cores = "";
        string Current_processor_Speed = "";
        string Current_User = "";
        string Is_Administrator = "";
        string UAC = "";
        string UAC_Notification = "";
        string Current_Domain = "";
        string OS_Version = "";
        string Service_Pack = "";
        string OS_Type = "";
        string OS_Language = "";
        string OS_Regional_Settings = "";
        string Local_Machine_Firewall = "";
        string Domain_Firewall = "";
        string DirectX_Version = "";
        string NET_Version = "";
        string NET_Service_Pack = "";
        string WMP_Version = "";
        string System_Boot_Date = "";
        string System_Installation_Date = "";
        string Windows_Path = "";
        string Access_To_Windows_Path = "";
        string Program_Files_Path = "";
        string Access_To_Program_Files_Path = "";
        string Current_User_App_Data_Path = "";
        string Access_To_Current_User_App_Data_Path = "";
        string All_Users_App_Data_Path = "";
        string Access_To_All_Users_App_Data_Path = "";
        string Temp_Folder = "";
        string Desktop_Path = "";
        string Report_Destination_Path = "";
        string Report_Destination_File_Name = "";
        string Computer_Name = "";
        /// <summary>
        /// These message constants keep the numeric values given here and are used wherever the
        /// class sends window messages. For example, BM_CLICK is 0xF5 and WM_GETTEXT is 13, which
        /// is 0x0D.
        /// </summary>
        const int BM_CLICK = 0xF5;
        const int WM_GETTEXT = 13;
        const uint WM_SETTEXT = 0xC;
        const int WM_GETTEXTLENGTH = 0xE;
        const int LB_GETCOUNT = 0x18B;
        const int LB_GETTEXTLEN = 0x18A;
        const int LB_GETTEXT = 0x189;
        const int LVM_FIRST = 0x1000;
        /// <summary>
        /// This derives from LVM_FIRST: 0x1000 + 4 gives 0x1004.
        /// </summary>
        const int LVM_GETITEMCOUNT = LVM_FIRST + 4;
        /// <summary>
        /// LVM_FIRST + 75 gives 0x104B, and LVM_GETITEMTEXT below gives 0x1000 + 45 = 0x102D.
        /// </summary>
        const int LVM_GETITEM = (LVM_FIRST + 75);
        const int LVIF_TEXT = 0x0001;
        const int LVM_GETITEMTEXT = (LVM_FIRST + 45);
        const int EM_GETLINECOUNT = 186;
        const int WM_COPYDATA = 0x004A;
        const int WM_GETOBJECT = 61;
        string WPFHA;
        string OSHA;
        /// <summary>
        /// The character U+0022 is the double quote, held here so that quoted values can be built
        /// by concatenation.
        /// </summary>
        char c = '\u0022';
        /// <summary>
        /// The line break used when building text is CR followed by LF.
        /// </summary>
        string e = "\r\n";
        string html = "";
        /// <summary>
        /// This is read once when the form is constructed. Element 0 is the program path, so any
        /// real argument makes the length 2 or more.
        /// </summary>
        string[] args = Environment.GetCommandLineArgs();
        string tmpregkey = "";
        /// <summary>
        /// These progress and completion flags are instance state shared between the steps that
        /// build the report and the progress timer.
        /// </summary>
        int progbarvalue = 0;
        bool reportsuccessfullycreated = false;
        bool scriptfinished = false;
        string Inv_Tool_Version = "";
        /// <summary>
        /// Both counters start at zero and only increase if other code increments them.
        /// </summary>
        int sleipnertotal= 0;
        int sleipnerfound = 0;
        /// <summary>
        /// Form1_Load checks this after read_arguments to decide whether to show the splash screen
        /// even though arguments were given.
        /// </summary>
        bool custom_name_or_path = false;
		
		/// <summary>
		/// Each list is created once with the form and is owned by this instance, so adding to it
		/// during one run builds up a single collection.
		/// </summary>
		List<Add_remove> add_rem = new List<Add_remove>();
		string NOAH_Window_Title = "";
		string NOAH_Registry_Key_Title = "";
		string NOAH_Registry_Key = "";
		List<NOAH_Info> NOAH = new List<NOAH_Info>();
		bool noahserver = false;
		bool himsausesql = false;
		string noahdbpath = "";
		string accesstonoahdbpath = "";
		string noahserverpath = "";
		string accesstonoahserver = "";
		string noahprofiledbpath = "";
		string noahinstallationtype = "";
		string NOAH_Engine_Display_Name = "";
		string NOAH_Engine_Version = "";
		string NOAH_Engine_Install_Date = "";
		string NOAH_Engine_Installation_Path = "";
		string NOAH_Engine_Access_To_Installation_Path = "";
		bool noahofficesysteminstalled = false;
		string NOAH_Office_System_Display_Name = "";
		string NOAH_Office_System_Version = "";
		string NOAH_Office_System_Install_Date = "";
		string NOAH_Office_System_Installation_Path = "";
		string NOAH_Office_System_Access_To_Installation_Path = "";
		List<NOAH_Patch_Info> NOAH_Patch = new List<NOAH_Patch_Info>();
		string Solus2_Window_Title = "";
		string Solus2_Display_Name = "";
		string Solus2_Version = "";
        string Solus2_Release_Date = "";
        string Solus2_Install_Date = "";
		string Solus2_Installation_Path = "";
		string Solus2_Access_To_Installation_Path = "";
		string Solus2_Standalone_Database_Path = "";
		string Access_To_Solus2_Standalone_Database_Path = "";
		string Solus2_Sleipner_Key = "";
		string Solus2_Market = "";
		string Solus2_PIN_Code = "";
		string Solus2_Log_File_Location = "";
		string Solus2_Log_File = "";
		string Solus2_Registry_Keys_Title = "";
        string Solus2_Registry_Keys = "";
        string Solus2_Access_To_Install_Log = "";
		string Solus2_Programming_Interface = "";
		List<Solus2_Preferences> Solus2_Pref = new List<Solus2_Preferences>();
		List<Solus2_Patches> Solus2_Patch = new List<Solus2_Patches>();
		string Solus_Pro_Window_Title = "";
		string Solus_Pro_Display_Name = "";
		string Solus_Pro_Version = "";
        string Solus_Pro_Installation_Path = "";
        string Solus_Pro_Access_To_Installation_Path = "";
        string Solus_Pro_Install_Date = "";
		string Solus_Pro_Market = "";
		string Solus_Pro_Log_File_Location = "";
		string Solus_Pro_Log_File = "";
        List<Solus_Pro_User_Preferences> Solus_Pro_User_Pref = new List<Solus_Pro_User_Preferences>();
        List<Solus_Pro_Machine_Preferences> Solus_Pro_Machine_Pref = new List<Solus_Pro_Machine_Preferences>();
		List<Solus_Pro_Market_Preferences> Solus_Pro_Market_Pref = new List<Solus_Pro_Market_Preferences>();
		List<Solus_Pro_Comercial_Hearing_Instrument> Solus_Pro_Comercial_HI = new List<Solus_Pro_Comercial_Hearing_Instrument>();
		List<Solus_Pro_Customized_Hearing_Instrument> Solus_Pro_Customized_HI = new List<Solus_Pro_Customized_Hearing_Instrument>();
        List<Solus_Pro_Private_Label> Solus_Pro_Priv_Label = new List<Solus_Pro_Private_Label>();
		List<Solus_Pro_Patches> Solus_Pro_Patch = new List<Solus_Pro_Patches>();
		string Solus_Max_Window_Title = "";
		string Solus_Max_Display_Name = "";
		string Solus_Max_Version = "";
        string Solus_Max_Installation_Path = "";
        string Solus_Max_Access_To_Installation_Path = "";
        string Solus_Max_Install_Date = "";
		string Solus_Max_Market = "";
		string Solus_Max_Log_File_Location = "";
		string Solus_Max_Log_File = "";
        List<Solus_Max_User_Preferences> Solus_Max_User_Pref = new List<Solus_Max_User_Preferences>();
        List<Solus_Max_Machine_Preferences> Solus_Max_Machine_Pref = new List<Solus_Max_Machine_Preferences>();
		List<Solus_Max_Market_Preferences> Solus_Max_Market_Pref = new List<Solus_Max_Market_Preferences>();
		List<Solus_Max_Comercial_Hearing_Instrument> Solus_Max_Comercial_HI = new List<Solus_Max_Comercial_Hearing_Instrument>();
		List<Solus_Max_Customized_Hearing_Instrument> Solus_Max_Customized_HI = new List<Solus_Max_Customized_Hearing_Instrument>();
        List<Solus_Max_Private_Label> Solus_Max_Priv_Label = new List<Solus_Max_Private_Label>();
		List<Solus_Max_Patches> Solus_Max_Patch = new List<Solus_Max_Patches>();
		string Selectafit_Window_Title = "";
		string Selectafit_Display_Name = "";
		string Selectafit_Version = "";
		string Selectafit_Installation_Path = "";
		string Selectafit_Access_To_Installation_Path = "";
		string Selectafit_Install_Date = "";
		string Appraise1_Window_Title = "";
		string Appraise1_Display_Name = "";
		string Appraise1_Version = "";
        string Appraise1_Release_Date = "";
        string Appraise1_Install_Date = "";
		string Appraise1_Installation_Path = "";
		string Appraise1_Access_To_Installation_Path = "";
		string Appraise1_Standalone_Database_Path = "";
		string Access_To_Appraise1_Standalone_Database_Path = "";
		string Appraise1_Sleipner_Key = "";
		string Appraise1_Market = "";
		string Appraise1_PIN_Code = "";
		string Appraise1_Log_File_Location = "";
		string Appraise1_Log_File = "";
		string Appraise1_Registry_Keys_Title = "";
        string Appraise1_Registry_Keys = "";
        string Appraise1_Access_To_Install_Log = "";
		string Appraise1_Programming_Interface = "";
		List<Appraise1_Preferences> Appraise1_Pref = new List<Appraise1_Preferences>();
		List<Appraise1_Patches> Appraise1_Patch = new List<Appraise1_Patches>();
		string Appraise2_Window_Title = "";
		string Appraise2_Display_Name = "";
		string Appraise2_Version = "";
        string Appraise2_Installation_Path = "";
        string Appraise2_Access_To_Installation_Path = "";
        string Appraise2_Install_Date = "";
		string Appraise2_Market = "";
		string Appraise2_Log_File_Location = "";
		string Appraise2_Log_File = "";
        List<Appraise2_User_Preferences> Appraise2_User_Pref = new List<Appraise2_User_Preferences>();
        List<Appraise2_Machine_Preferences> Appraise2_Machine_Pref = new List<Appraise2_Machine_Preferences>();
		List<Appraise2_Market_Preferences> Appraise2_Market_Pref = new List<Appraise2_Market_Preferences>();
		List<Appraise2_Comercial_Hearing_Instrument> Appraise2_Comercial_HI = new List<Appraise2_Comercial_Hearing_Instrument>();
		List<Appraise2_Customized_Hearing_Instrument> Appraise2_Customized_HI = new List<Appraise2_Customized_Hearing_Instrument>();
        List<Appraise2_Private_Label> Appraise2_Priv_Label = new List<Appraise2_Private_Label>();
		List<Appraise2_Patches> Appraise2_Patch = new List<Appraise2_Patches>();
		string Compufit_Window_Title = "";
		string Compufit_Display_Name = "";
		string Compufit_Version = "";
		string Compufit_Installation_Path = "";
		string Compufit_Access_To_Installation_Path = "";
		string Compufit_Install_Date = "";
		string Talrelio2_Window_Title = "";
		string Talrelio2_Display_Name = "";
		string Talrelio2_Version = "";
        string Talrelio2_Release_Date = "";
        string Talrelio2_Install_Date = "";
		string Talrelio2_Installation_Path = "";
		string Talrelio2_Access_To_Installation_Path = "";
		string Talrelio2_Standalone_Database_Path = "";
		string Access_To_Talrelio2_Standalone_Database_Path = "";
		string Talrelio2_Sleipner_Key = "";
		string Talrelio2_Market = "";
		string Talrelio2_PIN_Code = "";
		string Talrelio2_Log_File_Location = "";
		string Talrelio2_Log_File = "";
		string Talrelio2_Registry_Keys_Title = "";
        string Talrelio2_Registry_Keys = "";
        string Talrelio2_Access_To_Install_Log = "";
		string Talrelio2_Programming_Interface = "";
		List<Talrelio2_Preferences> Talrelio2_Pref = new List<Talrelio2_Preferences>();
		List<Talrelio2_Patches> Talrelio2_Patch = new List<Talrelio2_Patches>();
		string Talrelio3_Window_Title = "";
		string Talrelio3_Display_Name = "";
		string Talrelio3_Version = "";
        string Talrelio3_Installation_Path = "";
        string Talrelio3_Access_To_Installation_Path = "";
        string Talrelio3_Install_Date = "";
		string Talrelio3_Market = "";
		string Talrelio3_Media_Type = "";
		string Talrelio3_Log_File_Location = "";
		string Talrelio3_Log_File = "";
        List<Talrelio3_User_Preferences> Talrelio3_User_Pref = new List<Talrelio3_User_Preferences>();
        List<Talrelio3_Machine_Preferences> Talrelio3_Machine_Pref = new List<Talrelio3_Machine_Preferences>();
		List<Talrelio3_Market_Preferences> Talrelio3_Market_Pref = new List<Talrelio3_Market_Preferences>();
		List<Talrelio3_Comercial_Hearing_Instrument> Talrelio3_Comercial_HI = new List<Talrelio3_Comercial_Hearing_Instrument>();
		List<Talrelio3_Customized_Hearing_Instrument> Talrelio3_Customized_HI = new List<Talrelio3_Customized_Hearing_Instrument>();
        List<Talrelio3_Private_Label> Talrelio3_Priv_Label = new List<Talrelio3_Private_Label>();
		List<Talrelio3_Patches> Talrelio3_Patch = new List<Talrelio3_Patches>();
		string Smart_Fit_Window_Title = "";
		string Smart_Fit_Display_Name = "";
		string Smart_Fit_Version = "";
        string Smart_Fit_Installation_Path = "";
        string Smart_Fit_Access_To_Installation_Path = "";
        string Smart_Fit_Install_Date = "";
		string Smart_Fit_Market = "";
		string Smart_Fit_Media_Type = "";
		string Smart_Fit_Log_File_Location = "";
		string Smart_Fit_Log_File = "";
        List<Smart_Fit_User_Preferences> Smart_Fit_User_Pref = new List<Smart_Fit_User_Preferences>();
        List<Smart_Fit_Machine_Preferences> Smart_Fit_Machine_Pref = new List<Smart_Fit_Machine_Preferences>();
		List<Smart_Fit_Market_Preferences> Smart_Fit_Market_Pref = new List<Smart_Fit_Market_Preferences>();
		List<Smart_Fit_Comercial_Hearing_Instrument> Smart_Fit_Comercial_HI = new List<Smart_Fit_Comercial_Hearing_Instrument>();
		List<Smart_Fit_Customized_Hearing_Instrument> Smart_Fit_Customized_HI = new List<Smart_Fit_Customized_Hearing_Instrument>();
        List<Smart_Fit_Private_Label> Smart_Fit_Priv_Label = new List<Smart_Fit_Private_Label>();
		List<Smart_Fit_Patches> Smart_Fit_Patch = new List<Smart_Fit_Patches>();
		string Bellera1_Window_Title = "";
		string Bellera1_Display_Name = "";
		string Bellera1_Version = "";
        string Bellera1_Installation_Path = "";
        string Bellera1_Access_To_Installation_Path = "";
        string Bellera1_Install_Date = "";
		string Bellera1_Market = "";
		string Bellera1_Media_Type = "";
		string Bellera1_Log_File_Location = "";
		string Bellera1_Log_File = "";
        List<Bellera1_User_Preferences> Bellera1_User_Pref = new List<Bellera1_User_Preferences>();
        List<Bellera1_Machine_Preferences> Bellera1_Machine_Pref = new List<Bellera1_Machine_Preferences>();
		List<Bellera1_Market_Preferences> Bellera1_Market_Pref = new List<Bellera1_Market_Preferences>();
		List<Bellera1_Comercial_Hearing_Instrument> Bellera1_Comercial_HI = new List<Bellera1_Comercial_Hearing_Instrument>();
		List<Bellera1_Customized_Hearing_Instrument> Bellera1_Customized_HI = new List<Bellera1_Customized_Hearing_Instrument>();
        List<Bellera1_Private_Label> Bellera1_Priv_Label = new List<Bellera1_Private_Label>();
		List<Bellera1_Patches> Bellera1_Patch = new List<Bellera1_Patches>();
		/// <summary>
		/// These per-product lists hold records of the matching info types, which are collected
		/// elsewhere and read when the report is produced.
		/// </summary>
		List<ZalriVio_Info> ZalriVio = new List<ZalriVio_Info>();
		List<Aurical_Info> Aurical = new List<Aurical_Info>();
		string Speedlink_Window_Title = "";
		string Speedlink_Driver_Version = "";
		string Speedlink_Test_Result_Title = "";
		string Speedlink_Test_Result = "";
		string Airlink_Window_Title = "";
		string Airlink_Driver_Version = "";
		string Airlink_Test_Result_Title = "";
		string Airlink_Test_Result = "";
		string Noahlink_Wireless_Window_Title = "";
		string Noahlink_Wireless_Driver_Version = "";
		string Noahlink_Wireless_Test_Result_Title = "";
		string Noahlink_Wireless_Test_Result = "";
		string HIPRO_Window_Title = "";
		string HIPRO_Driver_Version = "";
		string HIPRO_ini_File = "";
		string HIPRO_ini_File_Title = "";
		string HIPRO_Meswbox_ini_File = "";
		string HIPRO_Meswbox_ini_File_Title = "";
		string HIPRO_Test_Result_Title = "";
		string HIPRO_Test_Result = "";
        string NOAHLink_Window_Title = "";
        string NOAHLink_Driver_Version = "";
        string NOAHLink_Installation_Path = "";
        string NOAHLink_Test_Result_Title = "";
        string NOAHLink_Test_Result = "";
        /// <summary>
        /// These lists hold security software, event log entries, processes, logical disks,
        /// processor load, video cards and screen resolutions, one element per item found.
        /// </summary>
        List<Anti_Virus> antivir = new List<Anti_Virus>(); 
        List<Anti_Malware> antimal = new List<Anti_Malware>();
        List<Event_viewer> event_list = new List<Event_viewer>();
        List<Running_processes> run_process = new List<Running_processes>();
        List<Logical_disk_info> HDD_info = new List<Logical_disk_info>();
        string Memory_Size = "";
        string Memory_Used = "";
        string Memory_Used_Proc = "";
        string Memory_Free = "";
        string Memory_Free_Proc = "";
        List<Processor_occupancy> Proc_busy = new List<Processor_occupancy>();
        string processormonitortitle = "";
        List<Video_Card_Info> video_card = new List<Video_Card_Info>();
        List<Screen_Resolution> screen_res = new List<Screen_Resolution>();
        /// <summary>
        /// The array has 30 × 500 × 10 = 150,000 string slots, all null until filled. Any index at
        /// or past 30, 500 or 10 in its dimension throws IndexOutOfRangeException.
        /// </summary>
        string[,,] eventsinfo = new string[30, 500, 10];
        /// <summary>
        /// These counters come in triples of events, errors and warnings, one overall set and one
        /// per product group, and all start at zero.
        /// </summary>
        int totalevents = 0;
        int totalerrors = 0;
        int totalwarnings = 0;
        int NOAHtotalevents = 0;
        int NOAHtotalerrors = 0;
        int NOAHtotalwarnings = 0;
        int Atotalevents = 0;
        int Atotalerrors = 0;
        int Atotalwarnings = 0;
        int A2totalevents = 0;
        int A2totalerrors = 0;
        int A2totalwarnings = 0;
        int A3totalevents = 0;
        int A3totalerrors = 0;
        int A3totalwarnings = 0;
        int SMART_FITtotalevents = 0;
        int SMART_FITtotalerrors = 0;
        int SMART_FITtotalwarnings = 0;
        int SFtotalevents = 0;
        int SFtotalerrors = 0;
        int SFtotalwarnings = 0;
        int Stotalevents = 0;
        int Stotalerrors = 0;
        int Stotalwarnings = 0;
        int S2totalevents = 0;
        int S2totalerrors = 0;
        int S2totalwarnings = 0;
        int SPROtotalevents = 0;
        int SPROtotalerrors = 0;
        int SPROtotalwarnings = 0;
        int SMAXtotalevents = 0;
        int SMAXtotalerrors = 0;
        int SMAXtotalwarnings = 0;
        int CFtotalevents = 0;
        int CFtotalerrors = 0;
        int CFtotalwarnings = 0;
        int AP1totalevents = 0;
        int AP1totalerrors = 0;
        int AP1totalwarnings = 0;
        int AP2totalevents = 0;
        int AP2totalerrors = 0;
        int AP2totalwarnings = 0;
        int Bellera1totalevents = 0;
        int Bellera1totalerrors = 0;
        int Bellera1totalwarnings = 0;
        int OTOtotalevents = 0;
        int OTOtotalerrors = 0;
        int OTOtotalwarnings = 0;
        int AURICALtotalevents = 0;
        int AURICALtotalerrors = 0;
        int AURICALtotalwarnings = 0;
        int OStotalevents = 0;
        int OStotalerrors = 0;
        int OStotalwarnings = 0;
        int AIRLINKtotalevents = 0;
        int AIRLINKtotalerrors = 0;
        int AIRLINKtotalwarnings = 0;
        int NOAHLINK_WIRELESStotalevents = 0;
        int NOAHLINK_WIRELESStotalerrors = 0;
        int NOAHLINK_WIRELESStotalwarnings = 0;
        int SPEEDLINKtotalevents = 0;
        int SPEEDLINKtotalerrors = 0;
        int SPEEDLINKtotalwarnings = 0;
        /// <summary>
        /// This stays null unless something assigns it; nothing in the code shown here does.
        /// </summary>
        System.ComponentModel.IContainer components = null;

        /// <summary>
        /// SetLastError = true keeps the Win32 error from a failed call so that
        /// Marshal.GetLastWin32Error can read it. The method returns false on failure, and
        /// returnLength reports the buffer size that was needed.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool GetTokenInformation(IntPtr tokenHandle, TokenInformationClass tokenInformationClass, IntPtr tokenInformation, int tokenInformationLength, out int returnLength);

        /// <summary>
        /// The constructor only runs InitializeComponent. The controls are built later, in
        /// Form1_Load, through define_form_elements.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The startup order is: build the controls, resolve the paths, register the extension,
        /// read the arguments, then show the splash screen.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            // This has to run first, because the later steps and the splash screen use the
            // controls and the title version that it creates.
            define_form_elements();

            // define_tool_paths returns false if resolving a path throws, or if either
            // accesstopath check fails for the desktop or the temp folder.
            if (!define_tool_paths())
            {
                MessageBox.Show("User has no rights to start application. Please use Administrator account.");
                // Application.Exit asks the message loops to close; it does not return from this
                // handler, so the lines after it still run during this call.
                System.Windows.Forms.Application.Exit();
            }

            // This runs after the paths are resolved, on every start, whether or not arguments
            // were given.
            associateextension();
			
            //If the script is run with file as parameter it should not run the splash screen
            if (args.Length > 1)
            {
                // This runs only when at least one argument follows the program path, which is
                // when args.Length is 2 or more.
                read_arguments();
            }

            // The splash screen is shown either when no argument was given or when
            // custom_name_or_path is true after the argument handling. A launch with arguments and
            // that flag false goes without it.
            if (custom_name_or_path || args.Length <= 1)
            {
                display_main_splash_screen();
            }
        }

        /// <summary>
        /// This creates every runtime control with its size, font and colour, hides it, adds it to
        /// the form, wires up the click and timer handlers, and sets the window title with a
        /// shortened version.
        /// </summary>
        public void define_form_elements()
        {
            try
            {
                Inv_Tool_Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

                if (!empty(Inv_Tool_Version))
                {
                    //Shorten version number
                    int idot = Index(Inv_Tool_Version, ".");
                    // If no dot is found, or it sits at offset 0, the version is left unchanged.
                    if (idot > 0)
                    {
                        string newv = Inv_Tool_Version.Substring(0, idot);
                        string restv = Inv_Tool_Version.Substring(idot + 1);
                        idot = Index(restv, ".");
                        // For a version like "1.2", restv is "2" with no dot, so only the major
                        // part is kept, giving "1 (1.2)".
                        if (idot > 0)
                        {
                            newv = newv + "." + restv.Substring(0, idot);
                        }
                        Inv_Tool_Version = newv + " (" + Inv_Tool_Version + ")";
                    }
                }
            }
            catch{
                // If any step throws, the version is blanked, so the title shows only the fixed
                // text followed by a trailing space.
                Inv_Tool_Version = "";
            }

            // Whatever the try block left in Inv_Tool_Version is appended to the fixed title text.
            this.Text = "JALLERIX Inventory Tool " + Inv_Tool_Version;
            // The OK, YES and NO buttons get a size and a handler here but no Location, so they
            // sit at the control's default point until other code places them.
            OK_button = new System.Windows.Forms.Button();
            OK_button.Click += new EventHandler(OK_button_Click);
            this.Controls.Add(OK_button);
            OK_button.Size = new System.Drawing.Size(65, 23);
            OK_button.Text = "OK";
            OK_button.Visible = false;

            YES_button = new System.Windows.Forms.Button();
            YES_button.Click += new EventHandler(YES_button_Click);
            this.Controls.Add(YES_button);
            YES_button.Size = new System.Drawing.Size(62, 23);
            YES_button.Text = "YES";
            YES_button.Visible = false;

            NO_button = new System.Windows.Forms.Button();
            NO_button.Click += new EventHandler(NO_button_Click);
            this.Controls.Add(NO_button);
            NO_button.Size = new System.Drawing.Size(62, 23);
            NO_button.Text = "NO";
            NO_button.Visible = false;

            Picture_Box = new System.Windows.Forms.PictureBox();
            this.Controls.Add(Picture_Box);
            Picture_Box.Size = new System.Drawing.Size(64, 72);
            // StretchImage scales any image to the 64×72 box, so images with a different aspect
            // ratio are distorted.
            Picture_Box.SizeMode = PictureBoxSizeMode.StretchImage;
            Picture_Box.BackColor = Color.Transparent;
            Picture_Box.Visible = false;

            // The progress bar is added with the default range of 0 to 100 and is left hidden and
            // unpositioned.
            Progress_Bar = new System.Windows.Forms.ProgressBar();
            this.Controls.Add(Progress_Bar);
            // With the default Maximum of 100, a step of 20 means five PerformStep calls take the
            // bar from 0 to full.
            Progress_Bar.Step = 20; //20%
            Progress_Bar.Visible = false;

            Title_Text_Bold = new System.Windows.Forms.Label();
            this.Controls.Add(Title_Text_Bold);
            Title_Text_Bold.AutoSize = true;
            Title_Text_Bold.BackColor = Color.Transparent;
            // Although the label is named as bold, it uses Tahoma 8.5 pt with a regular style.
            Title_Text_Bold.Font = new System.Drawing.Font("Tahoma", 8.5f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            Title_Text_Bold.ForeColor = System.Drawing.Color.Black;
            Title_Text_Bold.Location = new System.Drawing.Point(113, 49);
            Title_Text_Bold.Name = "Title_Text_Bold";
            Title_Text_Bold.Size = new System.Drawing.Size(0, 14);
            // The WM_GETTEXT constant supplies the value 13 for this TabIndex.
            Title_Text_Bold.TabIndex = WM_GETTEXT;
            Title_Text_Bold.Visible = false;

            Text_Normal_1 = new System.Windows.Forms.Label();
            this.Controls.Add(Text_Normal_1);
            Text_Normal_1.AutoSize = true;
            Text_Normal_1.BackColor = Color.Transparent;
            Text_Normal_1.Font = new System.Drawing.Font("Tahoma", 10.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            Text_Normal_1.ForeColor = System.Drawing.Color.Black;
            Text_Normal_1.Location = new System.Drawing.Point(151, 87);
            Text_Normal_1.Name = "Text_Normal_1";
            // AutoSize is on, so this zero width grows to fit whatever text is assigned later.
            Text_Normal_1.Size = new System.Drawing.Size(0, 17);
            Text_Normal_1.TabIndex = 19;
            Text_Normal_1.Visible = false;

            Text_Normal_2 = new System.Windows.Forms.Label();
            this.Controls.Add(Text_Normal_2);
            Text_Normal_2.AutoSize = true;
            Text_Normal_2.BackColor = Color.Transparent;
            // This second text label is drawn in bold 8 pt Arial in forest green, set apart from
            // the black Tahoma labels.
            Text_Normal_2.Font = new System.Drawing.Font("Arial", 8.0f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            Text_Normal_2.ForeColor = System.Drawing.Color.ForestGreen;
            Text_Normal_2.Location = new System.Drawing.Point(19, 166);
            Text_Normal_2.Name = "Text_Normal_2";
            Text_Normal_2.Size = new System.Drawing.Size(0, 14);
            Text_Normal_2.TabIndex = 20;
            Text_Normal_2.Visible = false;

            // The timer is created disabled with a 100 ms interval. Once enabled, it calls
            // update_progress_bar_Tick about ten times a second until it is disabled again.
            Update_progress_bar_timer = new System.Windows.Forms.Timer();
            Update_progress_bar_timer.Interval = 100;
            Update_progress_bar_timer.Tick += new EventHandler(update_progress_bar_Tick);
            Update_progress_bar_timer.Enabled = false;
        }

        /// <summary>
        /// This fills in the temp, desktop and report fields that later steps depend on. It returns
        /// true only if resolving them throws nothing and both folders pass accesstopath.
        /// </summary>
        public bool define_tool_paths()
        {
            try
            {
                // Path.GetTempPath returns the current user's temp folder, which is then passed
                // through checkslash before it is stored.
                Temp_Folder = checkslash(Path.GetTempPath());
                Desktop_Path = checkslash(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                // By default the report goes to the desktop, the same folder that is checked for
                // access below.
                Report_Destination_Path = Desktop_Path;

                // The computer name is read from the local-machine registry through readLMregkey,
                // not from Environment.MachineName.
                Computer_Name = readLMregkey("SYSTEM\\CurrentControlSet\\Control\\ComputerName\\ComputerName", "ComputerName");

                if (empty(Computer_Name))
                {
                    // This fallback text is used when the registry read yields an empty value, so
                    // the file name always has a prefix.
                    Computer_Name = "Uknown";
                }

                // For a machine named PC01 this gives "PC01Inventory.hta", with no separator
                // between the name and the suffix.
                Report_Destination_File_Name = Computer_Name + "Inventory.hta";
            }
            catch
            {
                // An exception in any step above gives false, so Form1_Load shows its rights
                // message.
                return false;
            }

            //Check if access is ok
            if (!accesstopath("", Desktop_Path) || !accesstopath("", Temp_Folder))
            {
                return false;
            }

            // Reaching this point means every path field above has been set and both access checks
            // passed.
            return true;
        }

    }
}
