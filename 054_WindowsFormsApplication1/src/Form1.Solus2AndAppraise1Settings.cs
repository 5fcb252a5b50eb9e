using System;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
namespace WindowsFormsApplication1
  {
public partial class Form1 : System.Windows.Forms.Form
{
    public void readsolus2settings()
    {
        //--------------------------------
        //Read Solus 2 Settings from registry
        //--------------------------------
        if (CUregkeyexist(@"Software\Obrirex\Solus")) { Solus2_Registry_Keys_Title = @"HKEY_CU\SOFTWARE\OBRIREX\SOLUS"; Solus2_Registry_Keys = enumerateCUKeys(@"SOFTWARE\OBRIREX\SOLUS"); }
        else { if (CUregkeyexist(@"Software\Wow6432Node\Obrirex\Solus")) { Solus2_Registry_Keys_Title = @"HKEY_CU\SOFTWARE\Wow6432Node\OBRIREX\SOLUS"; Solus2_Registry_Keys = enumerateCUKeys(@"Software\Wow6432Node\Obrirex\Solus"); } }
        string tmp_value = "";

        //Default Market
        tmp_value = readLMregkey(@"SOFTWARE\Obrirex\Solus\Defaults", "MarketId");
        if (!empty(tmp_value)) {
            Solus2_Market = tmp_value;
            if (tmp_value == "3") { Solus2_Market = "US"; }
            if (tmp_value == "22") { Solus2_Market = "JAPAN"; }
            if (tmp_value == "11") { Solus2_Market = "GERMANY"; }
            if (tmp_value == "7") { Solus2_Market = "CANADA"; }
            if (tmp_value == "8") { Solus2_Market = "SPAIN"; }
            if (tmp_value == "9") { Solus2_Market = "NETHERLANDS"; }
            if (tmp_value == "10") { Solus2_Market = "FRANCE"; }
            if (tmp_value == "12") { Solus2_Market = "DENMARK"; }
            if (tmp_value == "13") { Solus2_Market = "ITALY"; }
            if (tmp_value == "14") { Solus2_Market = "NORWAY"; }
            if (tmp_value == "17") { Solus2_Market = "FINLAND"; }
            if (tmp_value == "20") { Solus2_Market = "POLAND"; }
            if (tmp_value == "21") { Solus2_Market = "CHINA"; }
            if (tmp_value == "16") { Solus2_Market = "AUSTRIA"; }
            if (tmp_value == "15") { Solus2_Market = "SWEDEN"; }
            if (tmp_value == "75") { Solus2_Market = "NLHL"; }
            if (tmp_value == "99") { Solus2_Market = "INDIA"; }
            if (tmp_value == "52") { Solus2_Market = "BELGIUM"; }
            if (tmp_value == "74") { Solus2_Market = "SERBO-CROATIA"; }
            if (tmp_value == "56") { Solus2_Market = "CZECH REPUBLIC"; }
            if (tmp_value == "59") { Solus2_Market = "GREAT BRITIAN"; }
            if (tmp_value == "57") { Solus2_Market = "HUNGARY"; }
            if (tmp_value == "23") { Solus2_Market = "INTERNATIONAL BUSINESS"; }
            if (tmp_value == "53") { Solus2_Market = "KOREA"; }
            if (tmp_value == "87") { Solus2_Market = "SLOVAKIA"; }
            if (tmp_value == "58") { Solus2_Market = "RUSSIA"; }
            if (tmp_value == "86") { Solus2_Market = "ISRAEL"; }
            if (tmp_value == "79") { Solus2_Market = "TAIWAN"; }
            if (tmp_value == "18") { Solus2_Market = "BRAZIL"; }
            if (tmp_value == "19") { Solus2_Market = "PORTUGAL"; }
            if (tmp_value == "82") { Solus2_Market = "ASIAN DISTRIBUTORS"; }
            if (tmp_value == "62") { Solus2_Market = "TURKEY"; }
            if (tmp_value == "80") { Solus2_Market = "HONG KONG"; }
            if (tmp_value == "83") { Solus2_Market = "BULGARIA"; }
            if (tmp_value == "63") { Solus2_Market = "THAILAND"; }
            if (tmp_value == "81") { Solus2_Market = "CONO SUR"; }
            if (tmp_value == "55") { Solus2_Market = "ROMANIA"; }
            if (tmp_value == "111") { Solus2_Market = "SOUTH AFRICA"; }
            if (tmp_value == "146") { Solus2_Market = "MEXICO"; }
        }
        else { Solus2_Market = ""; }

        //Preferences
        Solus2_Preferences pref_tmp = new Solus2_Preferences();

        //Default Language
        tmp_value = readLMregkey(@"SOFTWARE\Obrirex\Solus\Defaults", "LanguageId");
        pref_tmp.ID = "Default Language :";
        if (!empty(tmp_value)) {
            pref_tmp.Value = tmp_value;
            if (tmp_value == "1") { pref_tmp.Value = "ENGLISH (US)"; }
            if (tmp_value == "66") { pref_tmp.Value = "SERBO-CROATIA"; }
            if (tmp_value == "2") { pref_tmp.Value = "FRENCH"; }
            if (tmp_value == "3") { pref_tmp.Value = "SPANISH"; }
            if (tmp_value == "5") { pref_tmp.Value = "GERMANY"; }
            if (tmp_value == "7") { pref_tmp.Value = "DANISH"; }
            if (tmp_value == "8") { pref_tmp.Value = "FINNISH"; }
            if (tmp_value == "9") { pref_tmp.Value = "ITALIAN"; }
            if (tmp_value == "10") { pref_tmp.Value = "DUTCH"; }
            if (tmp_value == "11") { pref_tmp.Value = "SWEDISH"; }
            if (tmp_value == "12") { pref_tmp.Value = "NORWEGIAN"; }
            if (tmp_value == "13") { pref_tmp.Value = "CHINESE"; }
            if (tmp_value == "14") { pref_tmp.Value = "PORTUGUESE"; }
            if (tmp_value == "21") { pref_tmp.Value = "POLISH"; }
            if (tmp_value == "6") { pref_tmp.Value = "JAPANESE"; }
            if (tmp_value == "24") { pref_tmp.Value = "CZECH"; }
            if (tmp_value == "25") { pref_tmp.Value = "HUNGARIAN"; }
            if (tmp_value == "26") { pref_tmp.Value = "KOREAN"; }
            if (tmp_value == "28") { pref_tmp.Value = "RUSSIAN"; }
            if (tmp_value == "57") { pref_tmp.Value = "TURKISH"; }
            if (tmp_value == "73") { pref_tmp.Value = "HEBREW"; }
            if (tmp_value == "74") { pref_tmp.Value = "SLOVAKIAN"; }
            if (tmp_value == "75") { pref_tmp.Value = "GREEK"; }
            if (tmp_value == "78") { pref_tmp.Value = "INDONESIAN"; }
            if (tmp_value == "71") { pref_tmp.Value = "BULGARIAN"; }
            if (tmp_value == "70") { pref_tmp.Value = "TRADITIONAL CHINESE"; }
            if (tmp_value == "56") { pref_tmp.Value = "THAI"; }
            if (tmp_value == "49") { pref_tmp.Value = "ROMANIAN"; }
            if (tmp_value == "79") { pref_tmp.Value = "LATIN AMERICAN SPANISH"; }
        }
        else { pref_tmp.Value = ""; }
        Solus2_Pref.Add(pref_tmp);

        //Default Spec Sheet Standard
        pref_tmp = new Solus2_Preferences();
        pref_tmp.ID = "Default Spec Sheet Standard :";
        pref_tmp.Value = "Default";
        tmp_value = readCUregkey(@"SOFTWARE\Obrirex\Solus\Data\Preferences", "251");
        if (tmp_value == "1") { pref_tmp.Value = "ANSI"; }
        if (tmp_value == "2") { pref_tmp.Value = "IEC 118-7"; }
        if (tmp_value == "3") { pref_tmp.Value = "IEC 118-0"; }
        if (tmp_value == "4") { pref_tmp.Value = "JIS"; }
        Solus2_Pref.Add(pref_tmp);

        //Default Start Screen (When Connected)
        pref_tmp = new Solus2_Preferences();
        pref_tmp.ID = "Default Start Screen (When Connected) :";
        pref_tmp.Value = "Default";
        tmp_value = readCUregkey(@"SOFTWARE\Obrirex\Solus\Data\Preferences", "206");
        if (tmp_value == "3") { pref_tmp.Value = "Patient Profile Screen"; }
        if (tmp_value == "4") { pref_tmp.Value = "Selection Screen"; }
        if (tmp_value == "5") { pref_tmp.Value = "Fitting Screen"; }
        if (tmp_value == "6") { pref_tmp.Value = "End Session Screen"; }
        Solus2_Pref.Add(pref_tmp);

        //Default Start Screen (Not Connected)
        pref_tmp = new Solus2_Preferences();
        pref_tmp.ID = "Default Start Screen (Not Connected) :";
        pref_tmp.Value = "Default";
        tmp_value = readCUregkey(@"SOFTWARE\Obrirex\Solus\Data\Preferences", "207");
        if (tmp_value == "3") { pref_tmp.Value = "Patient Profile Screen"; }
        if (tmp_value == "4") { pref_tmp.Value = "Selection Screen"; }
        Solus2_Pref.Add(pref_tmp);

        //Default Coupler
        pref_tmp = new Solus2_Preferences();
        pref_tmp.ID = "Default Coupler :";
        pref_tmp.Value = "Default";
        tmp_value = readCUregkey(@"SOFTWARE\Obrirex\Solus\Data\Preferences", "209");
        if (tmp_value == "63") { pref_tmp.Value = "Insertion Gain"; }
        if (tmp_value == "64") { pref_tmp.Value = "2cc Coupler"; }
        if (tmp_value == "71") { pref_tmp.Value = "OES Coupler"; }
        Solus2_Pref.Add(pref_tmp);

        //Default Experience
        pref_tmp = new Solus2_Preferences();
        pref_tmp.ID = "Default Experience :";
        pref_tmp.Value = "Default";
        tmp_value = readCUregkey(@"SOFTWARE\Obrirex\Solus\Data\Preferences", "442");
        if (tmp_value == "1") { pref_tmp.Value = "I do not have hearing aid(s)"; }
        if (tmp_value == "3") { pref_tmp.Value = "Part of every day"; }
        if (tmp_value == "4") { pref_tmp.Value = "All waking hours"; }
        Solus2_Pref.Add(pref_tmp);

        //Gain Toggle
        pref_tmp = new Solus2_Preferences();
        pref_tmp.ID = "Gain Toggle :";
        pref_tmp.Value = "Default";
        tmp_value = readCUregkey(@"SOFTWARE\Obrirex\Solus\Data\Preferences", "487");
        if (tmp_value == "0") { pref_tmp.Value = "Max Number of Gain Handles"; }
        if (tmp_value == "1") { pref_tmp.Value = "Minimum Number of Gain Handles"; }
        Solus2_Pref.Add(pref_tmp);

        //Default Target Rule
        pref_tmp = new Solus2_Preferences();
        pref_tmp.ID = "Default Target Rule :";
        pref_tmp.Value = "Default";
        tmp_value = readCUregkey(@"SOFTWARE\Obrirex\Solus\Data\Preferences", "47");
        if (tmp_value == "2") { pref_tmp.Value = "DSL i/o Mod"; }
        if (tmp_value == "1") { pref_tmp.Value = "BAFA"; }
        Solus2_Pref.Add(pref_tmp);

        //When Monitored Directionality is recommended
        pref_tmp = new Solus2_Preferences();
        pref_tmp.ID = "When Monitored Directionality is recommended :";
        pref_tmp.Value = "Default";
        tmp_value = readCUregkey(@"SOFTWARE\Obrirex\Solus\Data\Preferences", "606");
        if (tmp_value == "0") { pref_tmp.Value = "Change P1 to Natural Directionality"; }
        if (tmp_value == "1") { pref_tmp.Value = "Leave P1 as Basic"; }
        if (tmp_value == "2") { pref_tmp.Value = "Prompt each time"; }
        Solus2_Pref.Add(pref_tmp);

        //Check for Hearing Instrument On Start
        pref_tmp = new Solus2_Preferences();
        pref_tmp.ID = "Check for Hearing Instrument On Start :";
        pref_tmp.Value = "Default";
        tmp_value = readCUregkey(@"SOFTWARE\Obrirex\Solus\Data\Preferences", "9");
        if (tmp_value == "0") { pref_tmp.Value = "NO"; }
        if (tmp_value == "1") { pref_tmp.Value = "YES"; }
        Solus2_Pref.Add(pref_tmp);

        //Programming Interface
        tmp_value = readCUregkey(@"SOFTWARE\Obrirex\Solus\Data\Preferences", "210");
        Solus2_Programming_Interface = "Default";
        if (tmp_value == "0") { Solus2_Programming_Interface = "HI Pro"; }
        if (tmp_value == "2") { Solus2_Programming_Interface = "NOAH Link"; }
        if (tmp_value == "3") { Solus2_Programming_Interface = "SpeedLink"; }

        //PIN Code
        tmp_value = readCUregkey(@"SOFTWARE\Obrirex\Solus\Data\Preferences", "339");
        Solus2_PIN_Code = "";
        if (!empty(tmp_value)) { Solus2_PIN_Code = tmp_value; }

        //--------------------------------
        //Read Solus 2 Settings from ini files
        //--------------------------------
        string ini_data = "";

        //ab - "about.ini" in Installation Folder
        if (File.Exists(Solus2_Installation_Path + @"about.ini"))
        {
            try
            {
                using (StreamReader sr = new StreamReader(Solus2_Installation_Path + @"about.ini"))
                {
                    bool patch_flag = false;
                    while ((ini_data = sr.ReadLine()) != null)
                    {
                        if (Index(ini_data, "VERSION=SOLUS ") == 0) { string tmp = ini_data.Substring(WM_GETTEXTLENGTH); if (!empty(tmp)) { Solus2_Version = tmp.Trim(); } }
                        if (Index(ini_data, "YEAR=") == 0) { string tmp = ini_data.Substring(5); if (!empty(tmp)) { Solus2_Release_Date = tmp.Trim(); } }
                        if (Index(ini_data, "MONTH=") == 0) { string tmp = ini_data.Substring(6); if (!empty(tmp)) { Solus2_Release_Date = Solus2_Release_Date + "-" + tmp.Trim(); } }
                        if (Index(ini_data, "DAY=") == 0) { string tmp = ini_data.Substring(4); if (!empty(tmp)) { Solus2_Release_Date = Solus2_Release_Date + "-" + tmp.Trim(); } }
                        if (patch_flag) { if (!empty(ini_data) && ini_data.Length > 3) { Solus2_Patches patch_tmp = new Solus2_Patches(); patch_tmp.Value = ini_data; Solus2_Patch.Add(patch_tmp); } }
                        if (Index(ini_data, "[PATCHES]") == 0) { patch_flag = true; }
                        if (Index(ini_data, "[") >= 0 && Index(ini_data, "]") >= 0 && Index(ini_data, "PATCHES") == -1) { patch_flag = false; }
                    }
                    sr.Close();
                }
            }
            catch { error("E", "SOLUS2", "Can't read Solus 2 'about.ini' file", "Solus 2 'about.ini' file is corrupted. Solus 2 reinstallation may fix the issue. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SOLUS2", ""); }
        }
        else { error("E", "SOLUS2", "Solus 2 'about.ini' file doesn't exist", "Solus 2 'about.ini' file doesn't exist. Solus 2 reinstallation may fix the issue. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SOLUS2", ""); }

        //Window Title ----------------------------------- Standalone Solus 2 BETA 5.6 x32
        tmp_value = "";
        tmp_value = checkslash(readLMregkey(@"SOFTWARE\Obrirex\Solus\Standalone", "DatabaseDirectory"));
        if (!empty(tmp_value)) { Solus2_Window_Title = "Standalone " + Solus2_Version; Solus2_Standalone_Database_Path = checkslash(tmp_value); Access_To_Solus2_Standalone_Database_Path = conv_to_string(accesstopath("SOLUS2", Solus2_Standalone_Database_Path)); }
        else { Solus2_Window_Title = Solus2_Version; }

        //Log File
        tmp_value = "";
        tmp_value = readLMregkey(@"SOFTWARE\Obrirex\Solus\Log", "Path");
        Solus2_Log_File_Location = "";
        Solus2_Log_File = "";
        if (!empty(tmp_value)) 
        {
            Solus2_Log_File_Location = tmp_value;
            if (File.Exists(Solus2_Log_File_Location)) 
            {
                Solus2_Log_File = readfile(Solus2_Log_File_Location);
                if (empty(Solus2_Log_File)) 
                {
                    Solus2_Log_File_Location = "Solus 2 log file is empty or not accessible.";
                    error("W", "SOLUS2", "Solus 2 log file is empty or not accessible.", "Please close Solus 2 if it's currently running and then run the Inventory Tool again to gather necessary information. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SOLUS2", ""); 
                }
            }
            else 
            {
                Solus2_Log_File_Location = "Solus 2 log file doesn't exist";
                error("W", "SOLUS2", "Solus 2 log file doesn't exist", "Solus2 log file is not present. Please start Solus 2, close it and then run the Inventory Tool again to gather necessary information. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SOLUS2", ""); 
            }
        }
    }
    public void readappraise1settings()
    {
        //--------------------------------
        //Read Appraise 1 Settings from registry
        //--------------------------------
        if (CUregkeyexist(@"Software\Fenvora\Solus")) { Appraise1_Registry_Keys_Title = @"HKEY_CU\SOFTWARE\FENVORA\SOLUS"; Appraise1_Registry_Keys = enumerateCUKeys(@"SOFTWARE\FENVORA\SOLUS"); }
        else { if (CUregkeyexist(@"Software\Wow6432Node\Fenvora\Solus")) { Appraise1_Registry_Keys_Title = @"HKEY_CU\SOFTWARE\Wow6432Node\FENVORA\SOLUS"; Appraise1_Registry_Keys = enumerateCUKeys(@"Software\Wow6432Node\Fenvora\Solus"); } }
        string tmp_value = "";

        //Default Market
        tmp_value = readLMregkey(@"SOFTWARE\Fenvora\Solus\Defaults", "MarketId");
        if (!empty(tmp_value)) {
            Appraise1_Market = tmp_value;
            if (tmp_value == "89") { Appraise1_Market = "U.S. Alreza"; }
            if (tmp_value == "90") { Appraise1_Market = "U.S. Commercial"; }
            if (tmp_value == "1") { Appraise1_Market = "U.S. Government Services"; }
            if (tmp_value == "122") { Appraise1_Market = "Argentina"; }
            if (tmp_value == "123") { Appraise1_Market = "Australia"; }
            if (tmp_value == "124") { Appraise1_Market = "Austria"; }
            if (tmp_value == "125") { Appraise1_Market = "Brazil"; }
            if (tmp_value == "101") { Appraise1_Market = "Canada Alreza"; }
            if (tmp_value == "126") { Appraise1_Market = "Czech Republic"; }
            if (tmp_value == "127") { Appraise1_Market = "Denmark"; }
            if (tmp_value == "128") { Appraise1_Market = "France"; }
            if (tmp_value == "121") { Appraise1_Market = "Germany"; }
            if (tmp_value == "129") { Appraise1_Market = "Hong Kong"; }
            if (tmp_value == "130") { Appraise1_Market = "Hungary"; }
            if (tmp_value == "131") { Appraise1_Market = "India"; }
            if (tmp_value == "120") { Appraise1_Market = "International"; }
            if (tmp_value == "132") { Appraise1_Market = "Japan"; }
            if (tmp_value == "148") { Appraise1_Market = "Korea"; }
            if (tmp_value == "133") { Appraise1_Market = "Mexico"; }
            if (tmp_value == "102") { Appraise1_Market = "Mexico Alreza"; }
            if (tmp_value == "134") { Appraise1_Market = "Netherlands"; }
            if (tmp_value == "135") { Appraise1_Market = "Norway"; }
            if (tmp_value == "136") { Appraise1_Market = "Saudi Arabia"; }
            if (tmp_value == "137") { Appraise1_Market = "Slovakia"; }
            if (tmp_value == "138") { Appraise1_Market = "South Africa"; }
            if (tmp_value == "144") { Appraise1_Market = "Spain"; }
            if (tmp_value == "147") { Appraise1_Market = "Sweden"; }
            if (tmp_value == "139") { Appraise1_Market = "Switzerland"; }
            if (tmp_value == "140") { Appraise1_Market = "Turkey"; }
            if (tmp_value == "141") { Appraise1_Market = "United Kingdom"; }
            if (tmp_value == "103") { Appraise1_Market = "UK Dorridor"; }
            if (tmp_value == "149") { Appraise1_Market = "Ukraine"; }
            if (tmp_value == "145") { Appraise1_Market = "Van Lantavia"; }
            if (tmp_value == "104") { Appraise1_Market = "UK Regional"; }
            if (tmp_value == "105") { Appraise1_Market = "UK Seldetia"; }
        }
        else { Appraise1_Market = ""; }

        //Preferences
        Appraise1_Preferences pref_tmp = new Appraise1_Preferences();

        //Default Language
        tmp_value = readLMregkey(@"SOFTWARE\Fenvora\Solus\Defaults", "LanguageId");
        pref_tmp.ID = "Default Language :";
        if (!empty(tmp_value)) {
            pref_tmp.Value = tmp_value;
            if (tmp_value == "1") { pref_tmp.Value = "ENGLISH (US)"; }
            if (tmp_value == "23") { pref_tmp.Value = "CROATIAN"; }
            if (tmp_value == "31") { pref_tmp.Value = "FRENCH"; }
            if (tmp_value == "32") { pref_tmp.Value = "SPANISH"; }
            if (tmp_value == "33") { pref_tmp.Value = "GERMANY"; }
            if (tmp_value == "34") { pref_tmp.Value = "DANISH"; }
            if (tmp_value == "35") { pref_tmp.Value = "FINNISH"; }
            if (tmp_value == "36") { pref_tmp.Value = "ITALIAN"; }
            if (tmp_value == "37") { pref_tmp.Value = "DUTCH"; }
            if (tmp_value == "38") { pref_tmp.Value = "SWEDISH"; }
            if (tmp_value == "39") { pref_tmp.Value = "NORWEGIAN"; }
            if (tmp_value == "40") { pref_tmp.Value = "CHINESE"; }
            if (tmp_value == "41") { pref_tmp.Value = "PORTUGUESE"; }
            if (tmp_value == "42") { pref_tmp.Value = "POLISH"; }
            if (tmp_value == "43") { pref_tmp.Value = "JAPANESE"; }
            if (tmp_value == "44") { pref_tmp.Value = "CZECH"; }
            if (tmp_value == "45") { pref_tmp.Value = "HUNGARIAN"; }
            if (tmp_value == "46") { pref_tmp.Value = "KOREAN"; }
            if (tmp_value == "47") { pref_tmp.Value = "RUSSIAN"; }
            if (tmp_value == "52") { pref_tmp.Value = "TURKISH"; }
            if (tmp_value == "62") { pref_tmp.Value = "FARSI"; }
            if (tmp_value == "64") { pref_tmp.Value = "BULGARIAN"; }
            if (tmp_value == "68") { pref_tmp.Value = "TRADITIONAL CHINESE"; }
            if (tmp_value == "76") { pref_tmp.Value = "THAI"; }
            if (tmp_value == "77") { pref_tmp.Value = "ROMANIAN"; }
            if (tmp_value == "81") { pref_tmp.Value = "UKRAINIAN"; }
        }
        else { pref_tmp.Value = ""; }
        Appraise1_Pref.Add(pref_tmp);

        //Default Spec Sheet Standard
        pref_tmp = new Appraise1_Preferences();
        pref_tmp.ID = "Default Spec Sheet Standard :";
        pref_tmp.Value = "Default";
        tmp_value = readCUregkey(@"SOFTWARE\Fenvora\Solus\Data\Preferences", "251");
        if (tmp_value == "1") { pref_tmp.Value = "ANSI"; }
        if (tmp_value == "2") { pref_tmp.Value = "IEC 118-7"; }
        if (tmp_value == "3") { pref_tmp.Value = "IEC 118-0"; }
        if (tmp_value == "4") { pref_tmp.Value = "JIS"; }
        Appraise1_Pref.Add(pref_tmp);

        //Default Start Screen
        pref_tmp = new Appraise1_Preferences();
        pref_tmp.ID = "New Fitting Default Start Screen :";
        pref_tmp.Value = "Default";
        tmp_value = readCUregkey(@"SOFTWARE\Fenvora\Solus\Data\Preferences", "207");
        if (tmp_value == "3") { pref_tmp.Value = "Patient Profile Screen"; }
        if (tmp_value == "4") { pref_tmp.Value = "Selection Screen"; }
        if (tmp_value == "68") { pref_tmp.Value = "AutoFit Screen"; }
        Appraise1_Pref.Add(pref_tmp);

        //Default Start Screen (Fine tuning session)
        pref_tmp = new Appraise1_Preferences();
        pref_tmp.ID = "Fine-tuning Session Default Start Screen :";
        pref_tmp.Value = "Default";
        tmp_value = readCUregkey(@"SOFTWARE\Fenvora\Solus\Data\Preferences", "554");
        if (tmp_value == "3") { pref_tmp.Value = "Patient Profile Screen"; }
        if (tmp_value == "4") { pref_tmp.Value = "Selection Screen"; }
        if (tmp_value == "68") { pref_tmp.Value = "AutoFit Screen"; }
        if (tmp_value == "5") { pref_tmp.Value = "Fitting Screen"; }
        if (tmp_value == "6") { pref_tmp.Value = "End Session Screen"; }
        Appraise1_Pref.Add(pref_tmp);

        //When Navigating to Fitting Screen
        pref_tmp = new Appraise1_Preferences();
        pref_tmp.ID = "When Navigating to Fitting Screen :";
        pref_tmp.Value = "Default";
        tmp_value = readCUregkey(@"SOFTWARE\Fenvora\Solus\Data\Preferences", "528");
        if (tmp_value == "0") { pref_tmp.Value = "Enter in simulation mode"; }
        if (tmp_value == "1") { pref_tmp.Value = "Connect HI"; }
        if (tmp_value == "2") { pref_tmp.Value = "Ask each time"; }
        Appraise1_Pref.Add(pref_tmp);

        //Default Coupler
        pref_tmp = new Appraise1_Preferences();
        pref_tmp.ID = "Default Coupler :";
        pref_tmp.Value = "Default";
        tmp_value = readCUregkey(@"SOFTWARE\Fenvora\Solus\Data\Preferences", "209");
        if (tmp_value == "63") { pref_tmp.Value = "Insertion Gain"; }
        if (tmp_value == "64") { pref_tmp.Value = "2cc Coupler"; }
        if (tmp_value == "71") { pref_tmp.Value = "OES Coupler"; }
        Appraise1_Pref.Add(pref_tmp);

        //Default Target Rule
        pref_tmp = new Appraise1_Preferences();
        pref_tmp.ID = "Default Target Rule :";
        pref_tmp.Value = "Default";
        tmp_value = readCUregkey(@"SOFTWARE\Fenvora\Solus\Data\Preferences", "47");
        if (tmp_value == "2") { pref_tmp.Value = "DSL i/o"; }
        if (tmp_value == "3") { pref_tmp.Value = "DynaFit +"; }
        if (tmp_value == "5") { pref_tmp.Value = "NAL"; }
        Appraise1_Pref.Add(pref_tmp);

        //Default Experience
        pref_tmp = new Appraise1_Preferences();
        pref_tmp.ID = "Default Experience :";
        pref_tmp.Value = "Default";
        tmp_value = readCUregkey(@"SOFTWARE\Fenvora\Solus\Data\Preferences", "442");
        if (tmp_value == "26") { pref_tmp.Value = "Comfort User"; }
        if (tmp_value == "22") { pref_tmp.Value = "First Time User"; }
        if (tmp_value == "23") { pref_tmp.Value = "Experience - Linear"; }
        if (tmp_value == "24") { pref_tmp.Value = "Experience - Non-Linear"; }
        Appraise1_Pref.Add(pref_tmp);

        //Gain Toggle
        pref_tmp = new Appraise1_Preferences();
        pref_tmp.ID = "Gain Toggle :";
        pref_tmp.Value = "Default";
        tmp_value = readCUregkey(@"SOFTWARE\Fenvora\Solus\Data\Preferences", "487");
        if (tmp_value == "0") { pref_tmp.Value = "Max Number of Gain Handles"; }
        if (tmp_value == "1") { pref_tmp.Value = "Minimum Number of Gain Handles"; }
        Appraise1_Pref.Add(pref_tmp);

        //DFS Level
        pref_tmp = new Appraise1_Preferences();
        pref_tmp.ID = "DFS Signal Level :";
        pref_tmp.Value = "Default";
        tmp_value = readCUregkey(@"SOFTWARE\Fenvora\Solus\Data\Preferences", "613");
        if (tmp_value == "0") { pref_tmp.Value = "0 dB"; }
        if (tmp_value == "-6") { pref_tmp.Value = "-6 dB"; }
        if (tmp_value == "-12") { pref_tmp.Value = "-12 dB"; }
        Appraise1_Pref.Add(pref_tmp);

        //Use UCL Data
        pref_tmp = new Appraise1_Preferences();
        pref_tmp.ID = "Use UCL Data :";
        pref_tmp.Value = "Default";
        tmp_value = readCUregkey(@"SOFTWARE\Fenvora\Solus\Data\Preferences", "275");
        if (tmp_value == "0") { pref_tmp.Value = "NO"; }
        if (tmp_value == "1") { pref_tmp.Value = "YES"; }
        Appraise1_Pref.Add(pref_tmp);

        //Mute Device in FT Session
        pref_tmp = new Appraise1_Preferences();
        pref_tmp.ID = "Mute Hearing Instrument when Fitting :";
        pref_tmp.Value = "Default";
        tmp_value = readCUregkey(@"SOFTWARE\Fenvora\Solus\Data\Preferences", "297");
        if (tmp_value == "0") { pref_tmp.Value = "NO"; }
        if (tmp_value == "1") { pref_tmp.Value = "YES"; }
        Appraise1_Pref.Add(pref_tmp);

        //Programming Interface
        tmp_value = readCUregkey(@"SOFTWARE\Fenvora\Solus\Data\Preferences", "210");
        Appraise1_Programming_Interface = "Default";
        if (tmp_value == "0") { Appraise1_Programming_Interface = "HI Pro"; }
        if (tmp_value == "2") { Appraise1_Programming_Interface = "NOAH Link"; }
        if (tmp_value == "3") { Appraise1_Programming_Interface = "SpeedLink"; }

        //PIN Code
        tmp_value = readCUregkey(@"SOFTWARE\Fenvora\Solus\Data\Preferences", "339");
        Appraise1_PIN_Code = "";
        if (!empty(tmp_value)) { Appraise1_PIN_Code = tmp_value; }

        //--------------------------------
        //Read Appraise1 Settings from ini files
        //--------------------------------        
        string ini_data = "";

        //ab - "about.ini" in Installation Folder
        if (File.Exists(Appraise1_Installation_Path + @"about.ini"))
        {
            try
            {
                using (StreamReader sr = new StreamReader(Appraise1_Installation_Path + @"about.ini"))
                {
                    bool patch_flag = false;
                    while ((ini_data = sr.ReadLine()) != null)
                    {
                        if (Index(ini_data, "VERSION=APPRAISE ") == 0) { string tmp = ini_data.Substring(17); if (!empty(tmp)) { Appraise1_Version = tmp.Trim(); } }
                        if (Index(ini_data, "YEAR=") == 0) { string tmp = ini_data.Substring(5); if (!empty(tmp)) { Appraise1_Release_Date = tmp.Trim(); } }
                        if (Index(ini_data, "MONTH=") == 0) { string tmp = ini_data.Substring(6); if (!empty(tmp)) { Appraise1_Release_Date = Appraise1_Release_Date + "-" + tmp.Trim(); } }
                        if (Index(ini_data, "DAY=") == 0) { string tmp = ini_data.Substring(4); if (!empty(tmp)) { Appraise1_Release_Date = Appraise1_Release_Date + "-" + tmp.Trim(); } }
                        if (patch_flag) { if (!empty(ini_data) && ini_data.Length > 3) { Appraise1_Patches patch_tmp = new Appraise1_Patches(); patch_tmp.Value = ini_data; Appraise1_Patch.Add(patch_tmp); } }
                        if (Index(ini_data, "[PATCHES]") == 0) { patch_flag = true; }
                        if (Index(ini_data, "[") >= 0 && Index(ini_data, "]") >= 0 && Index(ini_data, "PATCHES") == -1) { patch_flag = false; }
                    }
                    sr.Close();
                }
            }
            catch { error("E", "APPRAISE1", "Can't read Appraise 1 'about.ini' file", "Appraise 1 'about.ini' file is corrupted. Appraise 1 reinstallation may fix the issue. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "APPRAISE1", ""); }
        }
        else { error("E", "APPRAISE1", "Appraise 1 'about.ini' file doesn't exist", "Appraise 1 'about.ini' file doesn't exist. Appraise 1 reinstallation may fix the issue. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "APPRAISE1", ""); }

        //Window Title
        tmp_value = "";
        tmp_value = checkslash(readLMregkey(@"SOFTWARE\Fenvora\Solus\Standalone", "DatabaseDirectory"));
        if (!empty(tmp_value)) { Appraise1_Window_Title = "Standalone " + Appraise1_Version; Appraise1_Standalone_Database_Path = checkslash(tmp_value); Access_To_Appraise1_Standalone_Database_Path = conv_to_string(accesstopath("SOLUS2", Appraise1_Standalone_Database_Path)); }
        else { Appraise1_Window_Title = Appraise1_Version; }

        //Log File
        tmp_value = "";
        tmp_value = readLMregkey(@"SOFTWARE\Fenvora\Solus\Log", "Path");
        Appraise1_Log_File_Location = "";
        Appraise1_Log_File = "";
        if (!empty(tmp_value)) 
        {
            Appraise1_Log_File_Location = tmp_value;
            if (File.Exists(Appraise1_Log_File_Location)) 
            {
                Appraise1_Log_File = readfile(Appraise1_Log_File_Location);
                if (empty(Appraise1_Log_File)) 
                {
                    Appraise1_Log_File_Location = "Appraise 1 log file is empty or not accessible.";
                    error("W", "APPRAISE1", "Appraise 1 log file is empty or not accessible.", "Please close Appraise 1 if it's currently running and then run the Inventory Tool again to gather necessary information. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "APPRAISE1", ""); 
                }
            }
            else 
            {
                Appraise1_Log_File_Location = "Appraise 1 log file doesn't exist";
                error("W", "APPRAISE1", "Appraise 1 log file doesn't exist", "Appraise 1 log file is not present. Please start Appraise 1, close it and then run the Inventory Tool again to gather necessary information. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "APPRAISE1", ""); 
            }
        }
    }
}
}
