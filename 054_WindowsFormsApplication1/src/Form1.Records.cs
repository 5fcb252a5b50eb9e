namespace WindowsFormsApplication1
{
    public partial class Form1
    {
        /// <summary>
        /// The kinds of token information that GetTokenInformation (advapi32) can be asked for.
        /// </summary>
        enum TokenInformationClass
        {
        }
        public class Anti_Malware
        {
            public string Name;
            public string Installation_date;
            public string Installation_path;
            public string Version;
        }
        public class Anti_Virus
        {
            public string Name;
            public string Installation_date;
            public string Installation_path;
            public string Version;
        }
        public class Appraise1_Patches
        {
            public string Value;
        }
        public class Appraise1_Preferences
        {
            public string ID;
            public string Value;
        }
        public class Appraise2_Comercial_Hearing_Instrument
        {
            public string ID;
            public string Value;
        }
        public class Appraise2_Customized_Hearing_Instrument
        {
            public string ID;
            public string Value;
        }
        public class Appraise2_Machine_Preferences
        {
            public string ID;
            public string Value;
        }
        public class Appraise2_Market_Preferences
        {
            public string ID;
            public string Value;
        }
        public class Appraise2_Patches
        {
            public string Name;
            public string Date;
        }
        public class Appraise2_Private_Label
        {
            public string ID;
            public string Value;
        }
        public class Appraise2_User_Preferences
        {
            public string ID;
            public string Value;
        }
        public class Aurical_Info
        {
            public string Diplay_Name;
            public string Access_To_Installation_Path;
            public string Install_Date;
            public string Installation_Path;
            public string Version;
        }
        public class Bellera1_Comercial_Hearing_Instrument
        {
            public string ID;
            public string Value;
        }
        public class Bellera1_Customized_Hearing_Instrument
        {
            public string ID;
            public string Value;
        }
        public class Bellera1_Machine_Preferences
        {
            public string ID;
            public string Value;
        }
        public class Bellera1_Market_Preferences
        {
            public string ID;
            public string Value;
        }
        public class Bellera1_Patches
        {
            public string Name;
            public string Date;
        }
        public class Bellera1_Private_Label
        {
            public string ID;
            public string Value;
        }
        public class Bellera1_User_Preferences
        {
            public string ID;
            public string Value;
        }
        public class Event_viewer
        {
            public string ID;
            public string Message;
            public string Source;
            public string Date;
        }
        public class Logical_disk_info
        {
            public string Drive_Name;
            public string Free;
            public string Free_Proc;
            public string Size;
            public string Used;
            public string Used_Proc;
        }
        public class Processor_occupancy
        {
            public int Value;
        }
        public class Running_processes
        {
            public string Name;
            public string CPU_Time;
            public string Path;
            public string Working_Set;
        }
        public class Screen_Resolution
        {
            public string X;
            public string Y;
        }
        public class Smart_Fit_Comercial_Hearing_Instrument
        {
            public string ID;
            public string Value;
        }
        public class Smart_Fit_Customized_Hearing_Instrument
        {
            public string ID;
            public string Value;
        }
        public class Smart_Fit_Machine_Preferences
        {
            public string ID;
            public string Value;
        }
        public class Smart_Fit_Market_Preferences
        {
            public string ID;
            public string Value;
        }
        public class Smart_Fit_Patches
        {
            public string Name;
            public string Date;
        }
        public class Smart_Fit_Private_Label
        {
            public string ID;
            public string Value;
        }
        public class Smart_Fit_User_Preferences
        {
            public string ID;
            public string Value;
        }
        public class Solus_Max_Comercial_Hearing_Instrument
        {
            public string ID;
            public string Value;
        }
        public class Solus_Max_Customized_Hearing_Instrument
        {
            public string ID;
            public string Value;
        }
        public class Solus_Max_Machine_Preferences
        {
            public string ID;
            public string Value;
        }
        public class Solus_Max_Market_Preferences
        {
            public string ID;
            public string Value;
        }
        public class Solus_Max_Patches
        {
            public string Name;
            public string Date;
        }
        public class Solus_Max_Private_Label
        {
            public string ID;
            public string Value;
        }
        public class Solus_Max_User_Preferences
        {
            public string ID;
            public string Value;
        }
        public class Solus_Pro_Comercial_Hearing_Instrument
        {
            public string ID;
            public string Value;
        }
        public class Solus_Pro_Customized_Hearing_Instrument
        {
            public string ID;
            public string Value;
        }
        public class Solus_Pro_Machine_Preferences
        {
            public string ID;
            public string Value;
        }
        public class Solus_Pro_Market_Preferences
        {
            public string ID;
            public string Value;
        }
        public class Solus_Pro_Patches
        {
            public string Name;
            public string Date;
        }
        public class Solus_Pro_Private_Label
        {
            public string ID;
            public string Value;
        }
        public class Solus_Pro_User_Preferences
        {
            public string ID;
            public string Value;
        }
        public class Talrelio2_Patches
        {
            public string Value;
        }
        public class Talrelio2_Preferences
        {
            public string ID;
            public string Value;
        }
        public class Talrelio3_Comercial_Hearing_Instrument
        {
            public string ID;
            public string Value;
        }
        public class Talrelio3_Customized_Hearing_Instrument
        {
            public string ID;
            public string Value;
        }
        public class Talrelio3_Machine_Preferences
        {
            public string ID;
            public string Value;
        }
        public class Talrelio3_Market_Preferences
        {
            public string ID;
            public string Value;
        }
        public class Talrelio3_Patches
        {
            public string Name;
            public string Date;
        }
        public class Talrelio3_Private_Label
        {
            public string ID;
            public string Value;
        }
        public class Talrelio3_User_Preferences
        {
            public string ID;
            public string Value;
        }
        public class Video_Card_Info
        {
            public string Name;
            public string Driver_Date;
            public string Driver_Version;
        }
        public class ZalriVio_Info
        {
            public string Diplay_Name;
            public string Access_To_Installation_Path;
            public string Install_Date;
            public string Installation_Path;
            public string Version;
        }
    }
}
