/*
 * Collects diagnostic data about several installed applications into shared fields and lists of
 * the Form1 partial class; none of the methods return anything. Two methods walk the Windows
 * Installer patch entries under HKEY_LOCAL_MACHINE and store each patch's name and install date.
 * readSolusMaxsettings reads XML config and preference files, market data and two log files from
 * the temp folder. readaventa2settings turns registry values into readable market, language and
 * preference labels, parses about.ini and loads a log file. These methods rely on fields set
 * before the call, such as installation paths, app-data paths with their access flags,
 * Temp_Folder, Solus_Max_Version and Talrelio2_Display_Name; problems are reported through error
 * with an "E" or "W" level.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;


using System.Windows.Forms;

using System.Xml;
using System.Xml.XPath;

using System.Management; // We need to add a Reference to System.Management.dll

using System.Security.Cryptography;


namespace WindowsFormsApplication1
{
    public partial class Form1 : Form
    {
        //Solus Pro Patches
        public void readsoluspropatches()
        {
            // Stays empty unless one of the two registry locations exists, and the block below
            // runs only when a location was found. The native path is tried before the Wow6432Node
            // path, so the native one is used when both exist.
            string Solus_Pro_Patch_Key = "";

            // The existence test is made on the Patches key itself, so a product with no Patches
            // subkey leaves the key empty and nothing is read.
            if (LMregkeyexist(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\F40C1AEF72A22D84B85FDA53FBC52776\Patches"))
                Solus_Pro_Patch_Key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\F40C1AEF72A22D84B85FDA53FBC52776\Patches";
            else if (LMregkeyexist(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\F40C1AEF72A22D84B85FDA53FBC52776\Patches"))
                Solus_Pro_Patch_Key = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\F40C1AEF72A22D84B85FDA53FBC52776\Patches";

            if (!empty(Solus_Pro_Patch_Key))
            {
                // Registry.LocalMachine is the root under which the relative patch key paths are
                // opened.
                RegistryKey rk = Registry.LocalMachine;

                try
                {
                    // Each subkey name under Patches is one patch entry. If OpenSubKey returns
                    // null, GetSubKeyNames throws and the outer catch ends the method with the
                    // list unchanged.
                    string[] arr = rk.OpenSubKey(Solus_Pro_Patch_Key).GetSubKeyNames();

                    foreach (string arr_val in arr)
                    {
                        // Builds the full relative path of one patch entry, for example Patches
                        // plus "\" plus the subkey name.
                        string key = Solus_Pro_Patch_Key + @"\" + arr_val;

                        // The per-entry try keeps one unreadable patch entry from stopping the
                        // loop over the remaining entries.
                        try
                        {
                            // A patch is recorded only when it has both a DisplayName and an
                            // Installed value; if either is missing the entry is skipped without
                            // any error.
                            object Solus_Pro_Patch_Name = rk.OpenSubKey(key).GetValue("DisplayName");

                            if (Solus_Pro_Patch_Name != null)
                            {
                                object Solus_Pro_Patch_Date = rk.OpenSubKey(key).GetValue("Installed");

                                // Values are stored through ToString whatever their registry type.
                                // This method never clears Solus_Pro_Patch, so calling it twice
                                // appends the same patches again.
                                if (Solus_Pro_Patch_Date != null)
                                    Solus_Pro_Patch.Add(new Solus_Pro_Patches { Date = Solus_Pro_Patch_Date.ToString(), Name = Solus_Pro_Patch_Name.ToString() });
                            }
                        }
                        catch { }
                    }
                }
                catch { }
            }
        }

        //Solus Max settings
        public void readSolusMaxsettings()
        {
            // An empty installation path skips the config file and the market.pref reading. The
            // per-user and machine preference files below are still read, because they depend on
            // the app-data paths and not on this one.
            if (!empty(Solus_Max_Installation_Path))
            {
                // is the program accessible ?
                Solus_Max_Access_To_Installation_Path = conv_to_string(accesstopath("SOLUSMAX", Solus_Max_Installation_Path));

                // read the configfile from the installation
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // The installation path is joined directly to the file name, so it has to end
                    // with a path separator.
                    doc.Load(Solus_Max_Installation_Path + @"CyveZo.Fuse2.Config.dll.config");

                    // iterate through each "add"
                    XmlNodeList nodes = doc.GetElementsByTagName("add");
                    // Every "add" element is examined and nothing stops the loop, so when several
                    // have key MARKET (in any letter case), the last one's value wins. An "add"
                    // element without a key or value attribute throws, and the catch reports the
                    // whole file as unreadable.
                    for (int nodes_index = 0; nodes_index < nodes.Count; nodes_index++)
                    {
                        // retrieve attribute "market"
                        if (nodes[nodes_index].Attributes["key"].InnerText.ToString().ToUpper() == "MARKET")
                            Solus_Max_Market = nodes[nodes_index].Attributes["value"].InnerText.ToString();
                    }
                    // Drops the reference to the loaded document before a new XmlDocument is
                    // created for the next file.
                    doc = null;
                }
                catch { error("E", "SOLUSMAX", "Can't read the file : " + Solus_Max_Installation_Path + @"CyveZo.Fuse2.Config.dll.config", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SOLUSMAX", ""); }

                // A missing market.pref is not reported; only a file that exists but fails to load
                // or parse raises an error.
                if (System.IO.File.Exists(Solus_Max_Installation_Path + @"DATA\MARKET.PREF"))
                {
                    // read the file market.pref in data folder from installation folder
                    try
                    {
                        // Each Pref element becomes one ID/DefaultValue pair. If an element lacks
                        // either attribute, the exception ends the loop, so pairs added before it
                        // stay in Solus_Max_Market_Pref.
                        XmlDocument doc = new XmlDocument();
                        doc.Load(Solus_Max_Installation_Path + @"DATA\MARKET.PREF");

                        // iterate through each "Pref"
                        XmlNodeList nodes = doc.GetElementsByTagName("Pref");
                        for (int nodes_index = 0; nodes_index < nodes.Count; nodes_index++)
                        {
                            Solus_Max_Market_Pref.Add(new Solus_Max_Market_Preferences
                            {
                                ID = nodes[nodes_index].Attributes["ID"].InnerText.ToString(),
                                Value = nodes[nodes_index].Attributes["DefaultValue"].InnerText.ToString()
                            });
                        }
                    }
                    catch { error("E", "SOLUSMAX", "Can't read the file : " + Solus_Max_Installation_Path + @"data\market.pref", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SOLUSMAX", ""); }
                }
            }

            // The access flag is held as a string, and the file is read only when Index returns 0
            // for "TRUE". Any other value skips the file without an error.
            if (Index(Access_To_Current_User_App_Data_Path, "TRUE") == 0)
            {
                // Current_User_App_Data_Path is joined directly to the relative folder, so it has
                // to end with a path separator.
                if (System.IO.File.Exists(Current_User_App_Data_Path + @"OBRIREX\SOLUSMAX\USER.PREF"))
                {
                    // read the file user.pref in Current User Roaming appdata folder
                    try
                    {
                        // Uses the same Pref/ID/DefaultValue layout as market.pref, and the pairs
                        // go to Solus_Max_User_Pref.
                        XmlDocument doc = new XmlDocument();
                        doc.Load(Current_User_App_Data_Path + @"OBRIREX\SOLUSMAX\USER.PREF");

                        // iterate through each "Pref"
                        XmlNodeList nodes = doc.GetElementsByTagName("Pref");
                        for (int nodes_index = 0; nodes_index < nodes.Count; nodes_index++)
                        {
                            Solus_Max_User_Pref.Add(new Solus_Max_User_Preferences
                            {
                                ID = nodes[nodes_index].Attributes["ID"].InnerText.ToString(),
                                Value = nodes[nodes_index].Attributes["DefaultValue"].InnerText.ToString()
                            });
                        }
                    }
                    catch { error("E", "SOLUSMAX", "Can't read the file : " + Current_User_App_Data_Path + @"obrirex\solusmax\user.pref", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SOLUSMAX", ""); }
                }
            }


            // Uses the same string check as the per-user block, applied to the all-users access
            // flag.
            if (Index(Access_To_All_Users_App_Data_Path, "TRUE") == 0)
            {
                if (System.IO.File.Exists(All_Users_App_Data_Path + @"OBRIREX\SOLUSMAX\MACHINE.PREF"))
                {
                    // read the file machine.pref in All Users Roaming appdata folder
                    try
                    {
                        // Machine preferences are split between two lists by their ID, as shown
                        // below.
                        XmlDocument doc = new XmlDocument();
                        doc.Load(All_Users_App_Data_Path + @"OBRIREX\SOLUSMAX\MACHINE.PREF");

                        // iterate through each "Pref"
                        XmlNodeList nodes = doc.GetElementsByTagName("Pref");
                        for (int nodes_index = 0; nodes_index < nodes.Count; nodes_index++)
                        {
                            // The ID is compared three times against PLCODE, PINCODE and
                            // USEPLCODE. Each Pref lands in exactly one of the two lists: a match
                            // goes to the private label list and any other ID goes to the machine
                            // preference list.
                            if (Index(nodes[nodes_index].Attributes["ID"].InnerText.ToString(), "PLCODE") == 0 || Index(nodes[nodes_index].Attributes["ID"].InnerText.ToString(), "PINCODE") == 0 || Index(nodes[nodes_index].Attributes["ID"].InnerText.ToString(), "USEPLCODE") == 0)
                            {
                                // Private label entries keep the same ID/DefaultValue pair as
                                // other preferences; only the target list differs.
                                Solus_Max_Priv_Label.Add(new Solus_Max_Private_Label
                                {
                                    ID = nodes[nodes_index].Attributes["ID"].InnerText.ToString(),
                                    Value = nodes[nodes_index].Attributes["DefaultValue"].InnerText.ToString()
                                });
                            }
                            else
                            {
                                // Receives every Pref whose ID matched none of the three codes
                                // above.
                                Solus_Max_Machine_Pref.Add(new Solus_Max_Machine_Preferences
                                {
                                    ID = nodes[nodes_index].Attributes["ID"].InnerText.ToString(),
                                    Value = nodes[nodes_index].Attributes["DefaultValue"].InnerText.ToString()
                                });
                            }
                        }
                    }
                    catch { error("E", "SOLUSMAX", "Can't read the file : " + All_Users_App_Data_Path + @"obrirex\solusmax\machine.pref", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SOLUSMAX", ""); }
                }
            }


            //open file %TEMP%\JALLERIX_BT.log and gather all necessary info needed for Solus Max

            Solus_Max_Window_Title = Solus_Max_Version;

            // Temp_Folder is joined directly to the log file name, so it has to end with a path
            // separator. An empty Temp_Folder skips this block without any warning.
            if (!empty(Temp_Folder))
            {
                // After this block, Solus_Max_Log_File_Location holds either the log path or a
                // status sentence, so code that uses it cannot assume it is a file path.
                if (System.IO.File.Exists(Temp_Folder + "JALLERIX_BT.log"))
                {
                    Solus_Max_Log_File_Location = Temp_Folder + "JALLERIX_BT.log";

                    // The whole log content is loaded into a field so it can be used after this
                    // method returns.
                    Solus_Max_Log_File = readfile(Solus_Max_Log_File_Location);
                    // An existing file whose read comes back empty is treated the same as an
                    // inaccessible file. The location is replaced with a message and a warning,
                    // rather than an error, is logged.
                    if (empty(Solus_Max_Log_File))
                    {
                        // This overwrites the path that was just stored, so the location field now
                        // describes the failure.
                        Solus_Max_Log_File_Location = "JALLERIX_BT.log file is empty or not accessible.";
                        error("W", "SOLUSMAX", "Solus Max log file is empty or not accessible.", "Please close Solus Max if it's currently running and then run the Inventory Tool again to gather necessary information. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SOLUSMAX", "");
                    }
                }
                else
                {
                    // A missing log is a warning, not an error.
                    Solus_Max_Log_File_Location = "Solus Max log file doesn't exist";
                    error("W", "SOLUSMAX", "Solus Max log file doesn't exist", "Solus Max log file is not present. Please start Solus Max, close it and then run the Inventory Tool again to gather necessary information. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SOLUSMAX", "");
                }
            }


            //open file %TEMP%\JALLERIX_GN.log and gather all necessary info needed for FSNotify
            if (!empty(Temp_Folder))
            {
                // Same pattern as the Solus Max log, applied to the second log file in the temp
                // folder with its own location and content fields.
                if (System.IO.File.Exists(Temp_Folder + "JALLERIX_GN.log"))
                {
                    // Set only when the file exists; both failure branches replace it with a
                    // status sentence.
                    FSNotify_Log_File_Location = Temp_Folder + "JALLERIX_GN.log";

                    // Loads the whole FSNotify log into its field for later use.
                    FSNotify_Log_File = readfile(FSNotify_Log_File_Location);
                    // Empty content gets the same treatment as an unreadable file.
                    if (empty(FSNotify_Log_File))
                    {
                        // The location field changes from a path to a description of the problem.
                        FSNotify_Log_File_Location = "JALLERIX_GN.log file is empty or not accessible.";
                        error("W", "FSNOITFY", "FSNotify log file is empty or not accessible.", "Please close FSNotify if it's currently running and then run the Inventory Tool again to gather necessary information. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "FSNOITFY", "");
                    }
                }
                else
                {
                    // Here the location field also ends up holding a message instead of a path.
                    FSNotify_Log_File_Location = "FSNotify log file doesn't exist";
                    error("W", "FSNOITFY", "FSNotify log file doesn't exist", "FSNotify log file is not present. Please start FSNotify, close it and then run the Inventory Tool again to gather necessary information. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "FSNOITFY", "");
                }
            }


            // This check is not inside the installation-path test above, so it runs even when
            // Solus_Max_Installation_Path is empty.
            if (System.IO.File.Exists(Solus_Max_Installation_Path + @"DATA\MARKET.MKT"))
            {
                // read the file market.mkt in data folder from installation folder
                try
                {
                    // market.mkt is parsed as XML with Family elements, each holding
                    // Products/Product children.
                    XmlDocument doc = new XmlDocument();
                    doc.Load(Solus_Max_Installation_Path + @"DATA\MARKET.MKT");

                    // iterate through each "Family"
                    XmlNodeList nodes = doc.GetElementsByTagName("Family");
                    // IsPL decides which list a family's products go to. "0" selects the
                    // commercial list, "1" the customized list, and any other value puts the
                    // family in neither. A Family without IsPL throws, and the catch reports the
                    // file as unreadable.
                    for (int nodes_index = 0; nodes_index < nodes.Count; nodes_index++)
                    {
                        // Family products go to the commercial list; the IsPL test is an exact
                        // string comparison.
                        if (nodes[nodes_index].Attributes["IsPL"].InnerText.ToString() == "0")
                        {
                            // read all the HIs and add them to the list Solus_Max_Comercial_HI
                            
                            XmlNodeList product_list = nodes[nodes_index].SelectNodes("Products/Product");
                            // SelectNodes is relative to the current Family, so only Product
                            // elements under its Products child are read.
                            for (int product_list_index = 0; product_list_index < product_list.Count; product_list_index++)
                            {
                                // Products with an empty Name are skipped. Each kept product gives
                                // one entry whose ID is the family name and whose Value is the
                                // product name; for example, a family F with products P1 and P2
                                // adds (F, P1) and (F, P2).
                                if(!empty(product_list[product_list_index].Attributes["Name"].InnerText.ToString()))
                                    Solus_Max_Comercial_HI.Add(new Solus_Max_Comercial_Hearing_Instrument
                                    {
                                        ID = nodes[nodes_index].Attributes["Name"].InnerText.ToString(),
                                        Value = product_list[product_list_index].Attributes["Name"].InnerText.ToString()
                                    });
                            }
                        }

                        // A separate if rather than else, but since IsPL cannot be both "0" and
                        // "1", a family is never added to both lists.
                        if (nodes[nodes_index].Attributes["IsPL"].InnerText.ToString() == "1")
                        {
                            // read all the HIs and add them to the list Solus_Max_Customized_HI

                            XmlNodeList product_list = nodes[nodes_index].SelectNodes("Products/Product");
                            // Walks the family's products the same way, this time into the
                            // customized list.
                            for (int product_list_index = 0; product_list_index < product_list.Count; product_list_index++)
                            {
                                // The same empty-name filter and family/product pairing as the
                                // commercial branch.
                                if (!empty(product_list[product_list_index].Attributes["Name"].InnerText.ToString()))
                                    Solus_Max_Customized_HI.Add(new Solus_Max_Customized_Hearing_Instrument
                                    {
                                        ID = nodes[nodes_index].Attributes["Name"].InnerText.ToString(),
                                        Value = product_list[product_list_index].Attributes["Name"].InnerText.ToString()
                                    });
                            }
                        }
                    }
                }
                catch { error("E", "SOLUSMAX", "Can't read the file : " + Solus_Max_Installation_Path + @"data\market.mkt", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SOLUSMAX", ""); }
            }

        }

        //Solus Max Patches
        public void readSolusMaxpatches()
        {
            // Works like readsoluspropatches, but for a different product key, and the results go
            // to Solus_Max_Patch.
            string Solus_Pro_Patch_Key = "";

            // The existence test is on the product key, while \Patches is appended only to the
            // stored path. If the product exists without a Patches subkey, OpenSubKey returns null
            // and the outer catch ends the method with nothing added.
            if (LMregkeyexist(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\2CD622451ADB3094AB0694AE7D165A47"))
                Solus_Pro_Patch_Key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\2CD622451ADB3094AB0694AE7D165A47\Patches";
            else if (LMregkeyexist(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\2CD622451ADB3094AB0694AE7D165A47"))
                Solus_Pro_Patch_Key = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\2CD622451ADB3094AB0694AE7D165A47\Patches";

            // Nothing is read when neither the native nor the Wow6432Node product key exists.
            if (!empty(Solus_Pro_Patch_Key))
            {
                // The relative product paths are opened under this HKEY_LOCAL_MACHINE root.
                RegistryKey rk = Registry.LocalMachine;

                try
                {
                    // Each subkey under Patches is treated as one patch.
                    string[] arr = rk.OpenSubKey(Solus_Pro_Patch_Key).GetSubKeyNames();

                    // Every patch subkey is checked on its own.
                    foreach (string arr_val in arr)
                    {
                        // Builds the full relative path of one patch entry.
                        string key = Solus_Pro_Patch_Key + @"\" + arr_val;

                        // An unreadable entry is skipped, and the loop goes on with the next one.
                        try
                        {
                            // Requires a DisplayName, and then an Installed value, before a patch
                            // is recorded.
                            object Solus_Pro_Patch_Name = rk.OpenSubKey(key).GetValue("DisplayName");

                            if (Solus_Pro_Patch_Name != null)
                            {
                                object Solus_Pro_Patch_Date = rk.OpenSubKey(key).GetValue("Installed");

                                // Entries are only appended and never cleared here, so repeated
                                // calls add duplicates.
                                if (Solus_Pro_Patch_Date != null)
                                    Solus_Max_Patch.Add(new Solus_Max_Patches { Date = Solus_Pro_Patch_Date.ToString(), Name = Solus_Pro_Patch_Name.ToString() });
                            }
                        }
                        catch { }
                    }
                }
                catch { }
            }
        }

        //Talrelio 2 settings
        public void readaventa2settings()
        {

            // Read Talrelio 2 Registry Keys
            // HKEY_CURRENT_USER\Software\GN CyveZo\Solus (32-bit PC)
            // HKEY_CURRENT_USER\Software\Wow6432Node\GN CyveZo\Solus (64-bit PC)
            // Verify all the Sub_key names located under the above keys

            if (CUregkeyexist(@"Software\GN CyveZo\Solus"))
            {
                // The title is a display label shown in upper case; the key is read through the
                // path checked in the if.
                Talrelio2_Registry_Keys_Title = @"HKEY_CU\SOFTWARE\GN CYVEZO\SOLUS";
                // Only one of the two paths is enumerated, with the native path preferred. If
                // neither exists, both fields keep whatever values they held before.
                Talrelio2_Registry_Keys = enumerateCUKeys(@"Software\GN CyveZo\Solus");
            }
            else if (CUregkeyexist(@"Software\Wow6432Node\GN CyveZo\Solus"))
            {
                // The fallback title names the Wow6432Node location.
                Talrelio2_Registry_Keys_Title = @"HKEY_CU\SOFTWARE\Wow6432Node\GN CYVEZO\SOLUS";
                // Enumerates the Wow6432Node key only when the native key is missing.
                Talrelio2_Registry_Keys = enumerateCUKeys(@"Software\Wow6432Node\GN CyveZo\Solus");
            }
            //End Read Talrelio 2 Registry Keys


            // Read Talrelio 2 Market
            // HKEY_LOCAL_MACHINE\SOFTWARE\GN CyveZo\Solus\Defaults value: MarketId
            string v = readLMregkey(@"SOFTWARE\GN CyveZo\Solus\Defaults", "MarketId");
            // The market ID is read as a string and compared as text, so "01" would not match "1".
            if (!empty(v))
            {
                // The raw ID is stored first, so an ID with no mapping below keeps its number. For
                // example, "3" stays "3" while "4" becomes "GERMANY".
                Talrelio2_Market = v;

                // Each ID is tested with its own if. Since all IDs are different strings, at most
                // one assignment replaces the raw value.
                if (v == "1") Talrelio2_Market = "US";
                if (v == "2") Talrelio2_Market = "JAPAN";
                if (v == "4") Talrelio2_Market = "GERMANY";
                if (v == "24") Talrelio2_Market = "CANADA";
                if (v == "25") Talrelio2_Market = "SPAIN";
                if (v == "26") Talrelio2_Market = "NETHERLANDS";
                if (v == "27") Talrelio2_Market = "FRANCE";
                if (v == "28") Talrelio2_Market = "DENMARK";
                if (v == "29") Talrelio2_Market = "ITALY";
                if (v == "30") Talrelio2_Market = "NORWAY";
                if (v == "31") Talrelio2_Market = "FINLAND";
                if (v == "32") Talrelio2_Market = "POLAND";
                if (v == "33") Talrelio2_Market = "CHINA";
                if (v == "34") Talrelio2_Market = "AUSTRIA";
                if (v == "35") Talrelio2_Market = "SWEDEN";
                if (v == "36") Talrelio2_Market = "VIENNATONE";
                if (v == "37") Talrelio2_Market = "AUSTRALIA";
                if (v == "38") Talrelio2_Market = "BELGIUM";
                if (v == "39") Talrelio2_Market = "CROATIA";
                if (v == "40") Talrelio2_Market = "CZECHIA";
                if (v == "41") Talrelio2_Market = "GREAT BRITIAN";
                if (v == "42") Talrelio2_Market = "HUNGARY";
                if (v == "43") Talrelio2_Market = "INTERNATIONAL";
                if (v == "44") Talrelio2_Market = "INTERNATIONAL - VIANNATONE";
                if (v == "45") Talrelio2_Market = "KOREA";
                if (v == "46") Talrelio2_Market = "NEW ZEALAND";
                if (v == "47") Talrelio2_Market = "RUSSIA";
                if (v == "48") Talrelio2_Market = "SWITZERLAND";
                if (v == "49") Talrelio2_Market = "UK";
                if (v == "50") Talrelio2_Market = "BRAZIL";
                if (v == "51") Talrelio2_Market = "PORTUGAL";
                if (v == "54") Talrelio2_Market = "FUJI";
                if (v == "61") Talrelio2_Market = "TURKISH";
                if (v == "72") Talrelio2_Market = "IRAN";
                if (v == "73") Talrelio2_Market = "BULGARIA";
                if (v == "77") Talrelio2_Market = "THAILAND";
                if (v == "78") Talrelio2_Market = "SOUTH AFRICA";
                if (v == "100") Talrelio2_Market = "ROMANIA";
                if (v == "162") Talrelio2_Market = "UK GARRADEX";
                if (v == "163") Talrelio2_Market = "UK & GARRADEX";
            }
            else Talrelio2_Market = "";

            // This override runs after the MarketId mapping. A display name matching both KIND and
            // TALRELIO forces GERMANY whatever the registry says, even when MarketId is empty.
            if (Index(Talrelio2_Display_Name, "KIND") >= 0 &&  Index(Talrelio2_Display_Name, "TALRELIO") >= 0)
                Talrelio2_Market = "GERMANY";


            // MarketID 0 or empty == Unknown
            // MarketID 1 == US
            // MarketID 2 == JAPAN
            // MarketID 3 == Unknown
            // MarketID 4 == Germany
            // MarketID 24 == Canada
            // MarketID 25 == Spain
            // MarketID 26 == Netherlands
            // MarketID 27 == France
            // MarketID 28 == Denmark
            // MarketID 29 == Italy
            // MarketID 30 == Norway
            // MarketID 31 == Finland
            // MarketID 32 == Poland
            // MarketID 33 == China
            // MarketID 34 == Austria
            // MarketID 35 == Sweden
            // MarketID 36 == Viennatone
            // MarketID 37 == Australia
            // MarketID 38 == Belgium
            // MarketID 39 == Croatia
            // MarketID 40 == Czechia
            // MarketID 41 == Great Britian
            // MarketID 42 == Hungary
            // MarketID 43 == International
            // MarketID 44 == International - Vianatone
            // MarketID 45 == Korea
            // MarketID 46 == New Zealand
            // MarketID 47 == Russia
            // MarketID 48 == Switzerland
            // MarketID 49 == UK
            // MarketID 50 == Brazil
            // MarketID 51 == Portugal
            // MarketID 54 == Fuji
            // MarketID 61 == Turkish
            // MarketID 72 == Iran
            // MarketID 73 == Bulgaria
            // MarketID 77 == Thailand
            // MarketID 78 == South Africa
            // MarketID 100 == Romania
            // MarketID 162 == UK GARRADEX
            // MarketID 163 == UK & GARRADEX


            // Read Talrelio 2 Preferences
            // HKEY_LOCAL_MACHINE\SOFTWARE\GN CyveZo\Solus\Defaults:\LanguageId
            Talrelio2_Preferences temp = new Talrelio2_Preferences();
            // v is reused for each registry read that follows, and every block either reads it
            // again or, as noted below, uses the value left from an earlier read.
            v = readLMregkey(@"SOFTWARE\GN CyveZo\Solus\Defaults", "LanguageId");
            // Each Talrelio2_Preferences entry pairs a label ending in " :" with a display value.
            // Entries are added in a fixed order, starting with this language entry.
            temp.ID = "Default Language :";
            // A missing or empty LanguageId gives an empty value here, while the later preferences
            // fall back to "Default".
            if (!empty(v))
            {
                // As with the market, an unmapped ID such as "2" keeps its raw number as the
                // value.
                temp.Value = v;
                //Default Language
                if (v == "1") temp.Value = "ENGLISH (US)";
                if (v == "23") temp.Value = "CROATIAN";
                if (v == "31") temp.Value = "FRENCH";
                if (v == "32") temp.Value = "SPANISH";
                if (v == "33") temp.Value = "GERMANY";
                if (v == "34") temp.Value = "DANISH";
                if (v == "35") temp.Value = "FINNISH";
                if (v == "36") temp.Value = "ITALIAN";
                if (v == "37") temp.Value = "DUTCH";
                if (v == "38") temp.Value = "SWEDISH";
                if (v == "39") temp.Value = "NORWEGIAN";
                if (v == "40") temp.Value = "CHINESE";
                if (v == "41") temp.Value = "PORTUGUESE";
                if (v == "42") temp.Value = "POLISH";
                if (v == "43") temp.Value = "JAPANESE";
                if (v == "44") temp.Value = "CZECH";
                if (v == "45") temp.Value = "HUNGARIAN";
                if (v == "46") temp.Value = "KOREAN";
                if (v == "47") temp.Value = "RUSSIAN";
                if (v == "52") temp.Value = "TURKISH";
                if (v == "62") temp.Value = "FARSI";
                if (v == "64") temp.Value = "BULGARIAN";
                if (v == "68") temp.Value = "TRADITIONAL CHINESE";
                if (v == "76") temp.Value = "THAI";
                if (v == "77") temp.Value = "ROMANIAN";
            }
            else temp.Value = "";
            // The language entry is always added, even when the value is empty.
            Talrelio2_Pref.Add(temp);


            // HKEY_CURRENT_USER\SOFTWARE\GN CyveZo\Solus\Data\Preferences:\251
            temp = new Talrelio2_Preferences();
            temp.ID = "Default Spec Sheet Standard :";
            // "Default" stays unless the registry value matches one of the listed codes, so a
            // missing value and an unknown code look the same.
            temp.Value = @"Default";
            // The preferences below come from HKEY_CURRENT_USER, unlike the market and language,
            // which come from HKEY_LOCAL_MACHINE.
            v = readCUregkey(@"SOFTWARE\GN CyveZo\Solus\Data\Preferences", "251");
            if (v == "1") temp.Value = "ANSI";
            if (v == "2") temp.Value = "IEC 118-7";
            if (v == "3") temp.Value = "IEC 118-0";
            if (v == "4") temp.Value = "JIS";
            // One entry per preference, added whether or not the value was found.
            Talrelio2_Pref.Add(temp);


            // HKEY_CURRENT_USER\SOFTWARE\GN CyveZo\Solus\Data\Preferences:\207
            temp = new Talrelio2_Preferences();
            temp.ID = "New Fitting Default Start Screen :";
            temp.Value = @"Default";
            // Only codes 3, 4 and 68 are named; any other value leaves "Default".
            v = readCUregkey(@"SOFTWARE\GN CyveZo\Solus\Data\Preferences", "207");
                               
            if (v == "3") temp.Value = "Patient Profile Screen";
            if (v == "4") temp.Value = "Selection Screen";
            if (v == "68") temp.Value = "AutoFit Screen";
            Talrelio2_Pref.Add(temp);


            // HKEY_CURRENT_USER\SOFTWARE\GN CyveZo\Solus\Data\Preferences:\554
            temp = new Talrelio2_Preferences();
            temp.ID = "Fine-tuning Session Default Start Screen :";
            temp.Value = @"Default";
            // The fine-tuning start screen accepts the same three codes as the new-fitting screen,
            // plus 5 and 6.
            v = readCUregkey(@"SOFTWARE\GN CyveZo\Solus\Data\Preferences", "554");

            if (v == "3") temp.Value = "Patient Profile Screen";
            if (v == "4") temp.Value = "Selection Screen";
            if (v == "68") temp.Value = "AutoFit Screen";
            if (v == "5") temp.Value = "Fitting Screen";
            if (v == "6") temp.Value = "End Session Screen";
            Talrelio2_Pref.Add(temp);


            // HKEY_CURRENT_USER\SOFTWARE\GN CyveZo\Solus\Data\Preferences:\528
            temp = new Talrelio2_Preferences();
            temp.ID = "When Navigating to Fitting Screen :";
            temp.Value = @"Default";
            // Here "0" is a real choice (simulation mode) and not an empty default.
            v = readCUregkey(@"SOFTWARE\GN CyveZo\Solus\Data\Preferences", "528");

            if (v == "0") temp.Value = "Enter in simulation mode";
            if (v == "1") temp.Value = "Connect HI";
            if (v == "2") temp.Value = "Ask each time";
            Talrelio2_Pref.Add(temp);


            // HKEY_CURRENT_USER\SOFTWARE\GN CyveZo\Solus\Data\Preferences:\209
            temp = new Talrelio2_Preferences();
            temp.ID = "Default Coupler :";
            temp.Value = @"Default";
            // The coupler codes 63, 64 and 71 are not a continuous range, so each one is tested on
            // its own.
            v = readCUregkey(@"SOFTWARE\GN CyveZo\Solus\Data\Preferences", "209");
            
            if (v == "63") temp.Value = "Insertion Gain";
            if (v == "64") temp.Value = "2cc Coupler";
            if (v == "71") temp.Value = "OES Coupler";
            Talrelio2_Pref.Add(temp);


            // HKEY_CURRENT_USER\SOFTWARE\GN CyveZo\Solus\Data\Preferences:\47
            temp = new Talrelio2_Preferences();
            temp.ID = "Default Target Rule :";
            temp.Value = @"Default";
            // 2002 is the only code that means a custom rule; other unmatched values show as
            // "Default".
            v = readCUregkey(@"SOFTWARE\GN CyveZo\Solus\Data\Preferences", "47");

            if (v == "2") temp.Value = "DSL i/o Mod";
            if (v == "3") temp.Value = "Audiogram +";
            if (v == "5") temp.Value = "NAL - NL1";
            if (v == "2002") temp.Value = "Custom Target Rule";
            Talrelio2_Pref.Add(temp);


            // HKEY_CURRENT_USER\SOFTWARE\GN CyveZo\Solus\Data\Preferences:\442
            temp = new Talrelio2_Preferences();
            temp.ID = "Default Experience :";
            temp.Value = @"Default";
            // The experience codes are tested out of numeric order; since each if is separate, the
            // order does not change the result.
            v = readCUregkey(@"SOFTWARE\GN CyveZo\Solus\Data\Preferences", "442");

            if (v == "26") temp.Value = "Comfort User";
            if (v == "22") temp.Value = "First Time User";
            if (v == "23") temp.Value = "Experience - Linear";
            if (v == "24") temp.Value = "Experience - Non-Linear";
            Talrelio2_Pref.Add(temp);

            
            // HKEY_CURRENT_USER\SOFTWARE\GN CyveZo\Solus\Data\Preferences:\487 and \561
            temp = new Talrelio2_Preferences();
            temp.ID = "Gain Toggle :";
            temp.Value = @"Default";
            // Value 487 sets the Gain Toggle entry.
            v = readCUregkey(@"SOFTWARE\GN CyveZo\Solus\Data\Preferences", "487");

            if (v == "0") temp.Value = "Max Number of Gain Handles";
            if (v == "1") temp.Value = "Minimum Number of Gain Handles";
            // Value 561 is read here, before the Gain Toggle entry is added, and is not used until
            // the next block. That block does not read the registry itself, so this read has to
            // stay ahead of it.
            v = readCUregkey(@"SOFTWARE\GN CyveZo\Solus\Data\Preferences", "561");
            Talrelio2_Pref.Add(temp);


            // HKEY_CURRENT_USER\SOFTWARE\GN CyveZo\Solus\Data\Preferences:\561
            temp = new Talrelio2_Preferences();
            temp.ID = "When Natural Directionality is recommended :";
            temp.Value = @"Default";
            // v still holds value 561 from the read above; for example, "2" gives "Prompt each
            // time".
            if (v == "0") temp.Value = "Change P1 to Natural Directionality";
            if (v == "1") temp.Value = "Leave P1 as Basic";
            if (v == "2") temp.Value = "Prompt each time";
            Talrelio2_Pref.Add(temp);


            // HKEY_CURRENT_USER\SOFTWARE\GN CyveZo\Solus\Data\Preferences:\275
            temp = new Talrelio2_Preferences();
            temp.ID = "Use UCL Data :";
            temp.Value = @"Default";
            // Boolean preferences use "0" for NO and "1" for YES; any other value, including a
            // missing one, shows "Default".
            v = readCUregkey(@"SOFTWARE\GN CyveZo\Solus\Data\Preferences", "275");

            if (v == "0") temp.Value = "NO";
            if (v == "1") temp.Value = "YES";
            Talrelio2_Pref.Add(temp);


            // HKEY_CURRENT_USER\SOFTWARE\GN CyveZo\Solus\Data\Preferences:\297
            temp = new Talrelio2_Preferences();
            temp.ID = "Mute Hearing Instrument when Fitting :";
            temp.Value = @"Default";
            // Another boolean read from the Preferences key; values other than "0" and "1" leave
            // "Default".
            v = readCUregkey(@"SOFTWARE\GN CyveZo\Solus\Data\Preferences", "297");

            if (v == "0") temp.Value = "NO";
            if (v == "1") temp.Value = "YES";
            Talrelio2_Pref.Add(temp);


            // HKEY_CURRENT_USER\SOFTWARE\GN CyveZo\Solus\Data\Preferences:\210
            v = readCUregkey(@"SOFTWARE\GN CyveZo\Solus\Data\Preferences", "210");
            // Stored in its own field instead of the preference list. A value of "1" has no
            // branch, so it shows as "Default".
            Talrelio2_Programming_Interface = "Default";
            if (v == "0") Talrelio2_Programming_Interface = "HI Pro";
            if (v == "2") Talrelio2_Programming_Interface = "NOAH Link";
            if (v == "3") Talrelio2_Programming_Interface = "SpeedLink";


            // Read Talrelio 2 PIN code
            // HKEY_CURRENT_USER\SOFTWARE\GN CyveZo\Solus\Data\Preferences:\339
            v = readCUregkey(@"SOFTWARE\GN CyveZo\Solus\Data\Preferences", "339");
            // The field is cleared before the read, so a missing value leaves it empty and no
            // earlier value remains.
            Talrelio2_PIN_Code = "";
            if (!empty(v)) Talrelio2_PIN_Code = v;


            // read Talrelio 2 About File "about.ini" in Install directory
            string l = "";
            
            // Talrelio2_Installation_Path is joined directly to "about.ini", so it has to end with
            // a path separator. A missing file is logged as an error, not a warning.
            if (System.IO.File.Exists(Talrelio2_Installation_Path + @"about.ini"))
            {
                // iterate in the list
                try
                {
                    // The using block disposes the reader even when parsing throws. The catch then
                    // reports the file as unreadable, and any values parsed before the failure
                    // remain set.
                    using (StreamReader sr = new StreamReader(Talrelio2_Installation_Path + @"about.ini"))
                    {
                        // Tracks whether the lines being read belong to the [PATCHES] section.
                        bool patch_section = false;
                        while ((l = sr.ReadLine()) != null)
                        {
                            if (Index(l, @"VERSION=TALRELIO ") == 0)
                            {
                                // 15 is the length of "VERSION=TALRELIO ", so the rest of the line
                                // is the version text.
                                string s = l.Substring(15);
                                if (!empty(s)) Talrelio2_Version = s.Trim();
                            }

                            // For a line such as YEAR=X, the text after the 5-character prefix is
                            // trimmed and becomes the start of the release date.
                            if (Index(l, @"YEAR=") == 0)
                            {
                                string s = l.Substring(5);
                                if (!empty(s)) Talrelio2_Release_Date = s.Trim();
                            }

                            // MONTH appends "-" and the trimmed value to whatever the date already
                            // holds. With YEAR=X, MONTH=Y and DAY=Z the result is "X-Y-Z",
                            // provided YEAR comes first in the file.
                            if (Index(l, @"MONTH=") == 0)
                            {
                                string s = l.Substring(6);
                                if (!empty(s)) Talrelio2_Release_Date = Talrelio2_Release_Date + "-" + s.Trim();
                            }

                            // DAY appends the same way after a 4-character prefix, making it the
                            // last part of the date.
                            if (Index(l, @"DAY=") == 0)
                            {
                                string s = l.Substring(4);
                                if (!empty(s)) Talrelio2_Release_Date = Talrelio2_Release_Date + "-" + s.Trim();
                            }

                            // This test runs before the header checks below. When the [PATCHES]
                            // line is read, the flag is still false, so the header itself is never
                            // stored as a patch.
                            if (patch_section)
                            {
                                // Lines of three characters or fewer, including blank ones, are
                                // not stored as patches.
                                if (!empty(l) && l.Length > 3)
                                    Talrelio2_Patch.Add(new Talrelio2_Patches { Value = l });
                            }

                            // The flag is set only after the current line has been handled, so
                            // patch collection starts with the line after the header.
                            if (Index(l, @"[PATCHES]") == 0) patch_section = true;

                            // Any other line containing both brackets and no PATCHES text turns
                            // collection off. The [PATCHES] header itself contains PATCHES, so it
                            // does not turn its own flag off.
                            if (Index(l, @"[") >= 0  && Index(l, @"]") >= 0 && Index(l, @"PATCHES") == -1)
                                patch_section = false;
                        }
                        sr.Close();
                    }
                }
                catch { error("E", "TALRELIO2", "Can't read Talrelio 2 'about.ini' file", "Talrelio 2 'about.ini' file is corrupted. Talrelio 2 reinstallation may fix the issue. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "TALRELIO2", ""); }

            }
            else { error("E", "TALRELIO2", "Talrelio 2 'about.ini' file doesn't exist", "Talrelio 2 'about.ini' file is not present. Talrelio 2 reinstallation may fix the issue. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "TALRELIO2", ""); }

            // Read Talrelio 2 Standalone_Database_Path
            // HKEY_LOCAL_MACHINE\SOFTWARE\GN CyveZo\Solus\Standalone value: DatabaseDirectory
            v = checkslash(readLMregkey(@"SOFTWARE\GN CyveZo\Solus\Standalone", "DatabaseDirectory"));
            // A non-empty DatabaseDirectory is what marks a standalone setup; it changes the
            // window title and triggers the access check.
            if (!empty(v))
            {
                // Talrelio2_Version comes from about.ini above, so this has to run after the file
                // is parsed, or the title would lack the version.
                Talrelio2_Window_Title = "Standalone " + Talrelio2_Version;

                Talrelio2_Standalone_Database_Path = checkslash(v);
                // accesstopath checks whether the database folder can be reached, and the result
                // is stored as a string through conv_to_string.
                Access_To_Talrelio2_Standalone_Database_Path = conv_to_string(accesstopath("TALRELIO2", Talrelio2_Standalone_Database_Path));
            }
            else
            {
                // Without a standalone database directory, the title is just the version.
                Talrelio2_Window_Title = Talrelio2_Version;
            }

            // Runs whenever the path field is non-empty, including when it holds a value set
            // before this method and the registry read above was empty.
            if (!empty(Talrelio2_Standalone_Database_Path)) Access_To_Talrelio2_Standalone_Database_Path = conv_to_string(accesstopath("TALRELIO2", Talrelio2_Standalone_Database_Path));



            // Read Talrelio 2 Logfile
            // HKEY_LOCAL_MACHINE\SOFTWARE\GN CyveZo\Solus\Log value: Path
            v = readLMregkey(@"SOFTWARE\GN CyveZo\Solus\Log", "Path");
            // The log path comes from HKEY_LOCAL_MACHINE. If it is empty, this block is skipped,
            // no warning is raised, and the location field keeps its previous value.
            if (!empty(v))
            {
                // Stored first as a path; both failure branches below replace it with a status
                // sentence.
                Talrelio2_Log_File_Location = v;

                // Uses the full registry path as written, with no folder joined to it.
                if (System.IO.File.Exists(Talrelio2_Log_File_Location))
                {
                    // read the content of the file
                    Talrelio2_Log_File = readfile(Talrelio2_Log_File_Location);
                    // An empty read counts the same as an inaccessible log and produces a warning.
                    if (empty(Talrelio2_Log_File))
                    {
                        // The location field now holds a message instead of the path.
                        Talrelio2_Log_File_Location = "Talrelio 2 log file is empty or not accessible.";
                        error("W", "TALRELIO2", "Talrelio 2 log file is empty or not accessible.", "Please close Talrelio 2 if it's currently running and then run the Inventory Tool again to gather necessary information. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "TALRELIO2", "");
                    }
                }
                else
                {
                    // A configured but missing log file is reported as a warning, and its location
                    // field holds this message.
                    Talrelio2_Log_File_Location = "Talrelio 2 log file doesn't exist";
                    error("W", "TALRELIO2", "Talrelio 2 log file doesn't exist", "Talrelio2 log file is not present. Please start Talrelio 2, close it and then run the Inventory Tool again to gather necessary information. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "TALRELIO2", "");
                }
            }

        }

    }
}
