/*
 * Gathers diagnostic data about two installed applications and the host Windows system into fields
 * of the form, which other parts of Form1 read. readOSproperties fills the path fields and the
 * access flags for the per-user and all-users application data folders. The two settings readers
 * use those fields to decide whether to load the user and machine preference files, so
 * readOSproperties needs to run before them. Each settings reader loads XML config, preference and
 * market files with the XML resolver disabled, sorts their entries into lists, and reports read
 * failures through error rather than throwing. The patch readers list Windows Installer patch
 * subkeys from the local machine registry, checking the native view first and then the Wow6432Node
 * view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Diagnostics; 				//Process, ProcessStartInfo class
using System.Runtime.InteropServices; 	//Marshaling data with Interop 
using System.Security.Principal; 		//WindowsIdentity, WindowsBuiltInRole class
using Microsoft.Win32; 					//Registry Class
using System.IO; 						//StreamReader, StreamWriter class
using System.Net.NetworkInformation; 	//Network Interface class
using System.Collections;				//Array List class
using System.Management;				//Management object search
using System.Xml;						//Xml utilities  

namespace WindowsFormsApplication1
{
    public partial class Form1 : Form
    {
		///<summary>
		///Subroutine to fill appraise 2 base information
		///</summary>
		public void readappraise2settings()
		{
			// Everything that depends on the installation folder is skipped when this path is
			// empty. File names are appended to the path with no separator added, so the path is
			// expected to end in a backslash.
			if ( !empty(Appraise2_Installation_Path) )
            {
                // The access result for the installation folder is stored as a string through
                // conv_to_string before any file inside that folder is opened.
                Appraise2_Access_To_Installation_Path = conv_to_string(accesstopath("APPRAISE2", Appraise2_Installation_Path));
				try 
				{
					XmlDocument doc = new XmlDocument(); 
					// Setting XmlResolver to null keeps Load from fetching any external DTD or
					// entity that the file refers to.
					doc.XmlResolver = null;
					doc.Load(Appraise2_Installation_Path + @"CyveZo.Fuse.Config.dll.config");
					// Every "add" element in the document is scanned, wherever it sits. Each match
					// overwrites Appraise2_Market, so when several elements match, the last one in
					// document order wins.
					XmlNodeList nodeList = doc.GetElementsByTagName("add");
					for ( int i = 0; i < nodeList.Count; i++ )
					{
						// The key is upper-cased before comparing, so "market", "Market" and
						// "MARKET" all match. An "add" element without a key or value attribute
						// makes Attributes[...] return null, InnerText then throws, and the catch
						// below reports the whole file as unreadable even though it loaded.
						if ( nodeList[i].Attributes["key"].InnerText.ToString().ToUpper() == "MARKET" )
						{
							Appraise2_Market = nodeList[i].Attributes["value"].InnerText.ToString();
						}
					}
					doc = null;
				}
				catch
				{
					// A missing config file also lands here, because Load throws when the file is
					// absent and this file is not checked with File.Exists first.
					error ( "E", "APPRAISE2", "Can't read the file : " + Appraise2_Installation_Path + @"CyveZo.Fuse.Config.dll.config", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "APPRAISE2", "" );
				}
				if (File.Exists(Appraise2_Installation_Path + @"DATA\MARKET.PREF"))
				{
					try 
					{
						XmlDocument doc = new XmlDocument(); 
						doc.XmlResolver = null;
						doc.Load(Appraise2_Installation_Path + @"DATA\MARKET.PREF");
						// Each Pref element becomes one ID/value pair built from its ID and
						// DefaultValue attributes. If an element lacks either attribute, the loop
						// stops there, pairs already added stay in the list, and the error below
						// is reported.
						XmlNodeList nodeList = doc.GetElementsByTagName("Pref");
						for ( int i = 0; i < nodeList.Count; i++ )
						{
							Appraise2_Market_Pref.Add(new Appraise2_Market_Preferences() { ID = nodeList[i].Attributes["ID"].InnerText.ToString(), Value = nodeList[i].Attributes["DefaultValue"].InnerText.ToString() });
						}
					}
					catch
					{
						error ( "E", "APPRAISE2", "Can't read the file : " + Appraise2_Installation_Path + @"data\market.pref", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "APPRAISE2", "" );
					}
				}
			}
			// Access_To_Current_User_App_Data_Path and Current_User_App_Data_Path are set by
			// readOSproperties, so this branch only sees real values after that method has run.
			if ( Index(Access_To_Current_User_App_Data_Path, "TRUE") == 0 )
            {
				// The per-user preference file lives under a vendor folder in the roaming
				// application data path. If it is absent, nothing is loaded and no error is
				// reported.
				if (File.Exists(Current_User_App_Data_Path + @"FENVORA\APPRAISE\USER.PREF"))
				{
					try 
					{
						XmlDocument doc = new XmlDocument(); 
						doc.XmlResolver = null;
						doc.Load(Current_User_App_Data_Path + @"FENVORA\APPRAISE\USER.PREF");
						XmlNodeList nodeList = doc.GetElementsByTagName("Pref");
						for ( int i = 0; i < nodeList.Count; i++ )
						{
							Appraise2_User_Pref.Add(new Appraise2_User_Preferences() { ID = nodeList[i].Attributes["ID"].InnerText.ToString(), Value = nodeList[i].Attributes["DefaultValue"].InnerText.ToString() });
						}
					}
					catch
					{
						error ( "E", "APPRAISE2", "Can't read the file : " + Current_User_App_Data_Path + @"fenvora\appraise\user.pref", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "APPRAISE2", "" );
					}
				}
			}
			// This uses the same kind of gate as the per-user file, but with the all-users
			// application data path and its access flag, both set by readOSproperties.
			if ( Index(Access_To_All_Users_App_Data_Path, "TRUE") == 0 )
            {
				if (File.Exists(All_Users_App_Data_Path + @"FENVORA\APPRAISE\MACHINE.PREF"))
				{
					try 
					{
						XmlDocument doc = new XmlDocument(); 
						doc.XmlResolver = null;
						doc.Load(All_Users_App_Data_Path + @"FENVORA\APPRAISE\MACHINE.PREF");
						XmlNodeList nodeList = doc.GetElementsByTagName("Pref");
						for ( int i = 0; i < nodeList.Count; i++ )
						{
							// The ID is read once here because it decides which of the two lists
							// the entry goes into.
							string id = nodeList[i].Attributes["ID"].InnerText.ToString();
							//Private label codes are kept apart from the machine preferences
							if ( Index(id, "PLCODE") == 0 || Index(id, "PINCODE") == 0 || Index(id, "USEPLCODE") == 0 )
							{
								Appraise2_Priv_Label.Add(new Appraise2_Private_Label() { ID = id, Value = nodeList[i].Attributes["DefaultValue"].InnerText.ToString() });
							}
							else
							{
								// Any ID for which none of the three Index checks returns 0 is
								// stored as an ordinary machine preference.
								Appraise2_Machine_Pref.Add(new Appraise2_Machine_Preferences() { ID = id, Value = nodeList[i].Attributes["DefaultValue"].InnerText.ToString() });
							}
						}
					}
					catch
					{
						error ( "E", "APPRAISE2", "Can't read the file : " + All_Users_App_Data_Path + @"fenvora\appraise\machine.pref", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "APPRAISE2", "" );
					}
				}
			}
			// The window title field is a straight copy of the version field; nothing else is
			// added to it.
			Appraise2_Window_Title = Appraise2_Version;
			if ( ! empty(Temp_Folder) )
            {
				// The log is looked for only in Temp_Folder, under the fixed name
				// ApplicationLog_IN.txt. When Temp_Folder is empty, both log fields keep whatever
				// they already held.
				if (File.Exists(Temp_Folder + @"ApplicationLog_IN.txt"))
				{
					Appraise2_Log_File_Location = Temp_Folder + @"ApplicationLog_IN.txt";
					// The result of readfile is tested with empty, so a zero-length file and a
					// file readfile could not read are handled the same way.
					Appraise2_Log_File = readfile(Appraise2_Log_File_Location);
					if ( empty(Appraise2_Log_File) )
					{
						// Appraise2_Log_File_Location doubles as a status field: on failure it
						// holds a message instead of a path, so code that reads it can't assume it
						// is a file path.
						Appraise2_Log_File_Location = "ApplicationLog_IN.txt file is empty or not accessible.";
						error ( "W", "APPRAISE2", "Appraise 2 log file is empty or not accessible.", "Please close Appraise 2 if it's currently running and then run the Inventory Tool again to gather necessary information. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "APPRAISE2", "" );
					}
				}
				else
				{
					// Both log problems are passed to error with "W", whereas unreadable XML files
					// are reported with "E".
					Appraise2_Log_File_Location = "Appraise 2 log file doesn't exist";
					error ( "W", "APPRAISE2", "Appraise 2 log file doesn't exist", "Appraise 2 log file is not present. Please start Appraise 2, close it and then run the Inventory Tool again to gather necessary information. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "APPRAISE2", ""  );
				}
			}
			//Get the commercial and customized hearing instruments from the market file
			if (File.Exists(Appraise2_Installation_Path + @"DATA\MARKET.MKT"))
			{
				try 
				{
					XmlDocument doc = new XmlDocument(); 
					doc.XmlResolver = null;
					doc.Load(Appraise2_Installation_Path + @"DATA\MARKET.MKT");
					// Family elements are matched anywhere in the document. IsPL "0" sends a
					// family's products to the commercial list and "1" to the customized list, and
					// any other value is ignored. A Family with no IsPL attribute throws and ends
					// the whole scan through the catch. For example, a Family with Name "A", IsPL
					// "1" and products named "X" and "" adds one entry, with ID "A" and Value "X".
					XmlNodeList families = doc.GetElementsByTagName("Family");
					for ( int i = 0; i < families.Count; i++ )
					{
						if ( families[i].Attributes["IsPL"].InnerText.ToString() == "0" )
						{
							// This relative path selects only Product elements under this family's
							// direct Products child.
							XmlNodeList products = families[i].SelectNodes("Products/Product");
							for ( int j = 0; j < products.Count; j++ )
							{
								// Products with an empty Name are skipped, so a family whose
								// products all lack names adds nothing.
								if ( ! empty(products[j].Attributes["Name"].InnerText.ToString()) )
								{
									Appraise2_Comercial_HI.Add(new Appraise2_Comercial_Hearing_Instrument() { ID = families[i].Attributes["Name"].InnerText.ToString(), Value = products[j].Attributes["Name"].InnerText.ToString() });
								}
							}
						}
						if ( families[i].Attributes["IsPL"].InnerText.ToString() == "1" )
						{
							XmlNodeList products = families[i].SelectNodes("Products/Product");
							for ( int j = 0; j < products.Count; j++ )
							{
								if ( ! empty(products[j].Attributes["Name"].InnerText.ToString()) )
								{
									Appraise2_Customized_HI.Add(new Appraise2_Customized_Hearing_Instrument() { ID = families[i].Attributes["Name"].InnerText.ToString(), Value = products[j].Attributes["Name"].InnerText.ToString() });
								}
							}
						}
					}
				}
				catch
				{
					error ( "E", "APPRAISE2", "Can't read the file : " + Appraise2_Installation_Path + @"data\market.mkt", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "APPRAISE2", "" );
				}
			}
		}

		///<summary>
		///Subroutine to fill appraise 2 installed patches
		///</summary>
		public void readappraise2patches()
		{
			// The empty string means no patch key was found, which the empty check below relies
			// on.
			string patchesKey = "";
			// The product key is looked up first in the native registry view and then under
			// Wow6432Node. S-1-5-18 is the LocalSystem SID, under which Windows Installer records
			// per-machine installations.
			if ( LMregkeyexist(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\E247F3666D6FCB84583C6D3C694FC90B\Patches") )
			{
				patchesKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\E247F3666D6FCB84583C6D3C694FC90B\Patches";
			}
			else if ( LMregkeyexist(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\E247F3666D6FCB84583C6D3C694FC90B\Patches") )
			{
				patchesKey = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\E247F3666D6FCB84583C6D3C694FC90B\Patches";
			}
			if ( ! empty(patchesKey) )
			{
				RegistryKey localMachine = Registry.LocalMachine;
				try
				{
					// OpenSubKey returns null when the key can't be opened. The exception that
					// follows is swallowed by the outer catch, leaving Appraise2_Patch unchanged.
					string[] patchNames = localMachine.OpenSubKey(patchesKey).GetSubKeyNames();
					foreach ( string patchName in patchNames )
					{
						string patchKey = patchesKey + @"\" + patchName;
						// The per-patch try lets one unreadable patch subkey be skipped without
						// stopping the rest.
						try
						{
							object displayName = localMachine.OpenSubKey(patchKey).GetValue("DisplayName");
							if ( displayName != null )
							{
								// A patch is added only when both DisplayName and Installed exist.
								// Installed is stored as text through ToString, with no date
								// parsing.
								object installed = localMachine.OpenSubKey(patchKey).GetValue("Installed");
								if ( installed != null )
								{
									Appraise2_Patch.Add(new Appraise2_Patches() { Date = installed.ToString(), Name = displayName.ToString() });
								}
							}
						}
						catch
						{
						}
					}
				}
				catch
				{
				}
			}
		}

		///<summary>
		///Subroutine to fill bellera 1 base information
		///</summary>
		public void readbellera1settings()
		{
			// This method follows readappraise2settings step by step, using the BELLERA1 fields,
			// the ApplicationLog_DV.txt log and another vendor folder for the preference files. It
			// also reads the installation media type from the registry.
			if ( !empty(Bellera1_Installation_Path) )
            {
                Bellera1_Access_To_Installation_Path = conv_to_string(accesstopath("BELLERA1", Bellera1_Installation_Path));
				try 
				{
					XmlDocument doc = new XmlDocument(); 
					doc.XmlResolver = null;
					doc.Load(Bellera1_Installation_Path + @"CyveZo.Fuse.Config.dll.config");
					XmlNodeList nodeList = doc.GetElementsByTagName("add");
					for ( int i = 0; i < nodeList.Count; i++ )
					{
						// As for the other application, the last "add" element whose upper-cased
						// key is "MARKET" sets Bellera1_Market.
						if ( nodeList[i].Attributes["key"].InnerText.ToString().ToUpper() == "MARKET" )
						{
							Bellera1_Market = nodeList[i].Attributes["value"].InnerText.ToString();
						}
					}
					doc = null;
				}
				catch
				{
					error ( "E", "BELLERA1", "Can't read the file : " + Bellera1_Installation_Path + @"CyveZo.Fuse.Config.dll.config", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "BELLERA1", "" );
				}
				if (File.Exists(Bellera1_Installation_Path + @"DATA\MARKET.PREF"))
				{
					try 
					{
						XmlDocument doc = new XmlDocument(); 
						doc.XmlResolver = null;
						doc.Load(Bellera1_Installation_Path + @"DATA\MARKET.PREF");
						XmlNodeList nodeList = doc.GetElementsByTagName("Pref");
						for ( int i = 0; i < nodeList.Count; i++ )
						{
							// Each pair comes from the ID and DefaultValue attributes. A Pref
							// element missing either attribute ends the loop through the catch,
							// and earlier pairs are kept.
							Bellera1_Market_Pref.Add(new Bellera1_Market_Preferences() { ID = nodeList[i].Attributes["ID"].InnerText.ToString(), Value = nodeList[i].Attributes["DefaultValue"].InnerText.ToString() });
						}
					}
					catch
					{
						error ( "E", "BELLERA1", "Can't read the file : " + Bellera1_Installation_Path + @"data\market.pref", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "BELLERA1", "" );
					}
				}
			}
			// This relies on readOSproperties having already set the current-user path and its
			// access flag.
			if ( Index(Access_To_Current_User_App_Data_Path, "TRUE") == 0 )
            {
				if (File.Exists(Current_User_App_Data_Path + @"DANAVOX\BELLERA\USER.PREF"))
				{
					try 
					{
						XmlDocument doc = new XmlDocument(); 
						doc.XmlResolver = null;
						doc.Load(Current_User_App_Data_Path + @"DANAVOX\BELLERA\USER.PREF");
						XmlNodeList nodeList = doc.GetElementsByTagName("Pref");
						for ( int i = 0; i < nodeList.Count; i++ )
						{
							Bellera1_User_Pref.Add(new Bellera1_User_Preferences() { ID = nodeList[i].Attributes["ID"].InnerText.ToString(), Value = nodeList[i].Attributes["DefaultValue"].InnerText.ToString() });
						}
					}
					catch
					{
						error ( "E", "BELLERA1", "Can't read the file : " + Current_User_App_Data_Path + @"danavox\bellera\user.pref", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "BELLERA1", "" );
					}
				}
			}
			if ( Index(Access_To_All_Users_App_Data_Path, "TRUE") == 0 )
            {
				if (File.Exists(All_Users_App_Data_Path + @"DANAVOX\BELLERA\MACHINE.PREF"))
				{
					try 
					{
						XmlDocument doc = new XmlDocument(); 
						doc.XmlResolver = null;
						doc.Load(All_Users_App_Data_Path + @"DANAVOX\BELLERA\MACHINE.PREF");
						XmlNodeList nodeList = doc.GetElementsByTagName("Pref");
						for ( int i = 0; i < nodeList.Count; i++ )
						{
							// As in the other reader, the ID decides between the private label
							// list and the machine preference list.
							string id = nodeList[i].Attributes["ID"].InnerText.ToString();
							//Private label codes are kept apart from the machine preferences
							if ( Index(id, "PLCODE") == 0 || Index(id, "PINCODE") == 0 || Index(id, "USEPLCODE") == 0 )
							{
								Bellera1_Priv_Label.Add(new Bellera1_Private_Label() { ID = id, Value = nodeList[i].Attributes["DefaultValue"].InnerText.ToString() });
							}
							else
							{
								Bellera1_Machine_Pref.Add(new Bellera1_Machine_Preferences() { ID = id, Value = nodeList[i].Attributes["DefaultValue"].InnerText.ToString() });
							}
						}
					}
					catch
					{
						error ( "E", "BELLERA1", "Can't read the file : " + All_Users_App_Data_Path + @"danavox\bellera\machine.pref", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "BELLERA1", "" );
					}
				}
			}
			Bellera1_Window_Title = Bellera1_Version;
			//Get the installation media type, DVD when not set
			Bellera1_Media_Type = readLMregkey ( @"SOFTWARE\Danavox\Bellera1", "MediaType" );
			// Only an empty result is replaced; any other registry value is kept exactly as read.
			if ( empty(Bellera1_Media_Type) )
			{
				Bellera1_Media_Type = "DVD";
			}
			if ( ! empty(Temp_Folder) )
            {
				if (File.Exists(Temp_Folder + @"ApplicationLog_DV.txt"))
				{
					Bellera1_Log_File_Location = Temp_Folder + @"ApplicationLog_DV.txt";
					Bellera1_Log_File = readfile(Bellera1_Log_File_Location);
					if ( empty(Bellera1_Log_File) )
					{
						// On failure the location field holds a message rather than a path, the
						// same as for the other log.
						Bellera1_Log_File_Location = "ApplicationLog_DV.txt file is empty or not accessible.";
						error ( "W", "BELLERA1", "Bellera 1 log file is empty or not accessible.", "Please close Bellera 1 if it's currently running and then run the Inventory Tool again to gather necessary information. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "BELLERA1", "" );
					}
				}
				else
				{
					Bellera1_Log_File_Location = "Bellera 1 log file doesn't exist";
					error ( "W", "BELLERA1", "Bellera 1 log file doesn't exist", "Bellera 1 log file is not present. Please start Bellera 1, close it and then run the Inventory Tool again to gather necessary information. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "BELLERA1", ""  );
				}
			}
			//Get the commercial and customized hearing instruments from the market file
			if (File.Exists(Bellera1_Installation_Path + @"DATA\MARKET.MKT"))
			{
				try 
				{
					XmlDocument doc = new XmlDocument(); 
					doc.XmlResolver = null;
					doc.Load(Bellera1_Installation_Path + @"DATA\MARKET.MKT");
					// The family split is the same as in the other market file: IsPL "0" goes to
					// commercial, "1" goes to customized, other values are ignored and unnamed
					// products are skipped.
					XmlNodeList families = doc.GetElementsByTagName("Family");
					for ( int i = 0; i < families.Count; i++ )
					{
						if ( families[i].Attributes["IsPL"].InnerText.ToString() == "0" )
						{
							XmlNodeList products = families[i].SelectNodes("Products/Product");
							for ( int j = 0; j < products.Count; j++ )
							{
								if ( ! empty(products[j].Attributes["Name"].InnerText.ToString()) )
								{
									Bellera1_Comercial_HI.Add(new Bellera1_Comercial_Hearing_Instrument() { ID = families[i].Attributes["Name"].InnerText.ToString(), Value = products[j].Attributes["Name"].InnerText.ToString() });
								}
							}
						}
						if ( families[i].Attributes["IsPL"].InnerText.ToString() == "1" )
						{
							XmlNodeList products = families[i].SelectNodes("Products/Product");
							for ( int j = 0; j < products.Count; j++ )
							{
								if ( ! empty(products[j].Attributes["Name"].InnerText.ToString()) )
								{
									Bellera1_Customized_HI.Add(new Bellera1_Customized_Hearing_Instrument() { ID = families[i].Attributes["Name"].InnerText.ToString(), Value = products[j].Attributes["Name"].InnerText.ToString() });
								}
							}
						}
					}
				}
				catch
				{
					error ( "E", "BELLERA1", "Can't read the file : " + Bellera1_Installation_Path + @"data\market.mkt", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "BELLERA1", "" );
				}
			}
		}

		///<summary>
		///Subroutine to fill bellera 1 installed patches
		///</summary>
		public void readbellera1patches()
		{
			// This works the same way as readappraise2patches, but with a different Installer
			// product key, and it fills Bellera1_Patch.
			string patchesKey = "";
			if ( LMregkeyexist(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\D85A324E18567354EA4A977BA8AB65E3\Patches") )
			{
				patchesKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\D85A324E18567354EA4A977BA8AB65E3\Patches";
			}
			else if ( LMregkeyexist(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\D85A324E18567354EA4A977BA8AB65E3\Patches") )
			{
				patchesKey = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\D85A324E18567354EA4A977BA8AB65E3\Patches";
			}
			if ( ! empty(patchesKey) )
			{
				RegistryKey localMachine = Registry.LocalMachine;
				try
				{
					// A failure to open the Patches key is swallowed by the outer catch, and
					// Bellera1_Patch is left unchanged.
					string[] patchNames = localMachine.OpenSubKey(patchesKey).GetSubKeyNames();
					foreach ( string patchName in patchNames )
					{
						string patchKey = patchesKey + @"\" + patchName;
						try
						{
							object displayName = localMachine.OpenSubKey(patchKey).GetValue("DisplayName");
							if ( displayName != null )
							{
								object installed = localMachine.OpenSubKey(patchKey).GetValue("Installed");
								if ( installed != null )
								{
									Bellera1_Patch.Add(new Bellera1_Patches() { Date = installed.ToString(), Name = displayName.ToString() });
								}
							}
						}
						catch
						{
						}
					}
				}
				catch
				{
				}
			}
		}
                
		///<summary>
		///Subroutine to fill operating system properties
		///</summary>
		public void readOSproperties()
        {
			// Read the user account control settings
			readUACsettings();
			// Check if the user Is Administrator
            Is_Administrator = IsAnAdministrator();
			//Get the windows path from environment variables
			try
            {
				// Each of the four path lookups has its own try, so a failure in one still lets
				// the later paths be read. On failure, the path field holds a readable label
				// instead of a path, and the access field holds a red "Not found".
				Windows_Path = checkslash(Environment.GetEnvironmentVariable("windir"));
				//Is current user able to access Windows_Path
				Access_To_Windows_Path = conv_to_string(accesstopath("", Windows_Path));
			}
			catch
            {
				Windows_Path = "Windows directory";
				Access_To_Windows_Path = addredcolor("Not found");
				error ( "E", "SYSTEM", "Can't find : " + Windows_Path, "User has no rights to read environment variables. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "2", "ACCESSTOPATH", "" );
			}
			//Get the Program Files Path from environment variables
			try
            {
				// On 64-bit Windows, PROGRAMFILES(X86) names the 32-bit Program Files folder.
				// Where that variable is absent, GetEnvironmentVariable returns null and ?? falls
				// back to the ProgramFiles special folder.
				Program_Files_Path = checkslash(Environment.GetEnvironmentVariable("PROGRAMFILES(X86)") ?? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
				//Is current user able to access Program_Files_Path
				Access_To_Program_Files_Path = conv_to_string(accesstopath("", Program_Files_Path));
			}
			catch
            {
				Program_Files_Path = "Program Files directory";
				Access_To_Program_Files_Path = addredcolor("Not found");
    		    error ( "E", "SYSTEM", "Can't find : " + Program_Files_Path, "User has no rights to read environment variables. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "2", "ACCESSTOPATH", "" );				
			}
			//Get the User App Data Path from environment variables
			try
            {
				// ApplicationData is the roaming per-user folder, which the settings readers use
				// as the prefix for the per-user preference files.
				Current_User_App_Data_Path = checkslash(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
				//Is current user able to access Current_User_App_Data_Path
				Access_To_Current_User_App_Data_Path = conv_to_string(accesstopath("", Current_User_App_Data_Path));
			}
			catch
            {
				Current_User_App_Data_Path = "User profile directory";
				Access_To_Current_User_App_Data_Path = addredcolor("Not found");
    		    error ( "E", "SYSTEM", "Can't find : " + Current_User_App_Data_Path, "User has no rights to read environment variables. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "2", "ACCESSTOPATH", "" );				
			}
			//Get the All Users App Data Path from environment variables
			try
            {
				// CommonApplicationData is the machine-wide data folder shared by all users, and
				// it is the prefix for the machine preference files.
				All_Users_App_Data_Path = checkslash(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
				//Is current user able to access All_Users_App_Data_Path
				Access_To_All_Users_App_Data_Path = conv_to_string(accesstopath("", All_Users_App_Data_Path));
			}
			catch
            {
				All_Users_App_Data_Path = "Program Files directory";
				Access_To_All_Users_App_Data_Path = addredcolor("Not found");
				error ( "E", "SYSTEM", "Can't find : " + All_Users_App_Data_Path, "User has no rights to read environment variables. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "2", "ACCESSTOPATH", "" );				
			}
			//Get the operating system properties from WMI class objects
			WMIComputerSystem();
			WMIOperatingSystem();
			WMIProcessor();
			//Get the current user
			try
            {
				WindowsIdentity user = WindowsIdentity.GetCurrent();
				Current_User = user.Name;
			}
			catch
            {
				Current_User = "Uknown";
			}
			//Get the operating system language
			try
            {
				// CurrentCulture.ToString gives a culture name such as "en-US". This is the
				// thread's formatting culture, which is not necessarily the display language.
				OS_Language = System.Threading.Thread.CurrentThread.CurrentCulture.ToString();
			}
			catch
            {
				OS_Language = "Uknown";
			}
			//Get the operating system regional settings
			OS_Regional_Settings = readCUregkey ( @"Control Panel\International", "sCountry" );
			//Get the LOCAL MACHINE firewall status
			Local_Machine_Firewall = readLMregkey ( @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\StandardProfile", "EnableFirewall" );
			// The registry value is turned into ON or OFF: "1" gives ON, while any other value
			// such as "0", or a missing value, gives OFF.
			if ( ! empty(Local_Machine_Firewall) )
            {
				if ( Local_Machine_Firewall == "1" )
                {
					Local_Machine_Firewall = "ON";
                }
                else
                {
					Local_Machine_Firewall = "OFF";
                }
            }
            else
            {
				Local_Machine_Firewall = "OFF";
            }
			//Get the DOMAIN firewall status
			Domain_Firewall = readLMregkey ( @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\DomainProfile", "EnableFirewall" );
			// The domain profile value is turned into ON or OFF the same way.
			if ( ! empty(Domain_Firewall) )
            {
				if ( Domain_Firewall == "1" )
                {
					Domain_Firewall = "ON";
                }
                else
                {
					Domain_Firewall = "OFF";
                }
            }
            else
            {
				Domain_Firewall = "OFF";
            }
			//Get the DIRECTX version from registries
			DirectX_Version = readLMregkey ( @"SOFTWARE\Microsoft\DirectX", "Version" );
			// The raw registry string is mapped to a release label by exact string match. The
			// separate ifs can't fire twice because no label equals any of the raw strings, and a
			// string not listed is kept as read. For example, "4.09.00.0904" becomes "9.0c", while
			// "4.09.0000.0904" stays unchanged.
			if ( ! empty(DirectX_Version) )
            {
                if ( DirectX_Version == "4.02.0095" )
                {
                    DirectX_Version = "1.0";
                }
                if ( DirectX_Version == "4.03.00.1096" )
                {
                    DirectX_Version = "2.0";
                }
                if ( DirectX_Version == "4.04.0068" )
                {
                    DirectX_Version = "3.0";
                }
                if ( DirectX_Version == "4.04.0069" )
                {
                    DirectX_Version = "3.0a";
                }
                if ( DirectX_Version == "4.05.01.1721" )
                {
                    DirectX_Version = "5.0";
                }
                // Two different raw strings map to "5.0" here, and two more map to "8.0" below.
                if ( DirectX_Version == "4.05.01.1998" )
                {
                    DirectX_Version = "5.0";
                }    
                if ( DirectX_Version == "4.06.02.0436" )
                {
                    DirectX_Version = "6.0";
                }
                if ( DirectX_Version == "4.07.00.0700" )
                {
                    DirectX_Version = "7.0";
                }
                if ( DirectX_Version == "4.07.00.0716" )
                {
                    DirectX_Version = "7.0a";
                }
                if ( DirectX_Version == "4.08.00.0400" )
                {
                    DirectX_Version = "8.0";
                }
                if ( DirectX_Version == "4.08.01.0810" )
                {
                    DirectX_Version = "8.0";
                }
                if ( DirectX_Version == "4.08.01.0881" )
                {
                    DirectX_Version = "8.1";
                }
                if ( DirectX_Version == "4.09.0000.0900" )
                {
                    DirectX_Version = "9.0";
        		}
                if ( DirectX_Version == "4.09.0000.0901" )
                {
                    DirectX_Version = "9.0a";
                }
                if ( DirectX_Version == "4.09.0000.0902" )
                {
                    DirectX_Version = "9.0b";
                }
                if ( DirectX_Version == "4.09.00.0904" )
                {
                    DirectX_Version = "9.0c";
                }
			}
			//Get the microsoft .net framework version
			checkFramework();
			//Get the windows media player version
			try {
				// The version is read from wmp.dll in the system directory. A missing file throws
				// here, and a null FileVersion makes the Substring below throw; both end in the
				// catch.
				WMP_Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Environment.SystemDirectory + @"\wmp.dll").FileVersion;
				// Substring(0, n) keeps the first n characters, where n is what Index returns for
				// ".". If n is negative or larger than the length, Substring throws and the catch
				// reports the version as unreadable.
				WMP_Version = WMP_Version.Substring(0,Index(WMP_Version,"."));
			}
			catch
            {
				WMP_Version = addredcolor("Can't read");
				error ( "E", "SYSTEM", "Can't read Windows Media Player version", "User has no rights to read environment variables. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "2", "OSPROPERTIES", "" );
			}
			// Each of the three install logs is checked at a fixed path at the root of drive C.
			// When the file exists, checkfileaccess supplies the result; otherwise the field gets
			// a fixed text.
			if (File.Exists(@"c:\Talrelio2Install.log"))
				Talrelio2_Access_To_Install_Log = checkfileaccess(@"c:\Talrelio2Install.log");
			else
				Talrelio2_Access_To_Install_Log = "File doesn't exist";
			if (File.Exists(@"c:\Solusinstall.log"))
				Solus2_Access_To_Install_Log = checkfileaccess(@"c:\SolusInstall.log");
			else
				Solus2_Access_To_Install_Log = "File doesn't exist";
			if (File.Exists(@"c:\Appraiseinstall.log"))
				Appraise1_Access_To_Install_Log = checkfileaccess(@"c:\Appraiseinstall.log");
			else
				Appraise1_Access_To_Install_Log = "File doesn't exist";
		}
	}
} 
