/*
 * Gathers Smart Fit and FSNotify installation data into Form1's fields and lists.
 * readSmartFitpatches lists installed patches from the Windows Installer registry.
 * readSmartFitsettings reads the market from the Fuse2 config file, the market, user and machine
 * preference XML files, the MediaType registry value, the Smart Fit and FSNotify logs from the
 * temp folder and product families from MARKET.MKT. readFSNotifysettings reads only the FSNotify
 * log. Results go into shared lists or fields, and problems are reported through error rather than
 * thrown. The settings reader expects the installation, app data and temp paths and the access
 * flags to be set beforehand, with paths ending in a separator.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Windows.Forms;
using System.Xml;

namespace WindowsFormsApplication1
{
	public partial class Form1 : Form
	{
		#region Smart Fit Functions
		
		/// <summary>
		/// Fills Smart_Fit_Patch with one entry for each patch subkey that has both a DisplayName
		/// and an Installed value; entries are appended, so repeated calls add duplicates.
		/// </summary>
		public void readSmartFitpatches()
		{
			string root_path = "";
			// Existence is tested on the product key itself, while root_path adds \\Patches. If
			// the product key exists but has no Patches subkey, OpenSubKey returns null and the
			// outer catch ends the method quietly with nothing added.
			if (this.LMregkeyexist("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData\\S-1-5-18\\Products\\8DBFEA1BC2445184A9E268948C9945D0"))
			{
				root_path = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData\\S-1-5-18\\Products\\8DBFEA1BC2445184A9E268948C9945D0\\Patches";
			}
			else if (this.LMregkeyexist("SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData\\S-1-5-18\\Products\\8DBFEA1BC2445184A9E268948C9945D0"))
			{
				root_path = "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData\\S-1-5-18\\Products\\8DBFEA1BC2445184A9E268948C9945D0\\Patches";
			}
			if (!this.empty(root_path))
			{
				Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine;
				try
				{
					string[] installedProps = regKey.OpenSubKey(root_path).GetSubKeyNames();
					foreach (var s in installedProps)
					{
						string full_path = root_path + "\\" + s;
						// The inner try lets one unreadable patch subkey be skipped while the scan
						// continues with the next.
						try
						{
							// installDate holds the DisplayName value and propDN the Installed
							// value; they are stored as Name and Date respectively.
							var installDate = regKey.OpenSubKey(full_path).GetValue("DisplayName");
							if (installDate != null)
							{
								var propDN = regKey.OpenSubKey(full_path).GetValue("Installed");
								if (propDN != null)
								{
									this.Smart_Fit_Patch.Add(new Smart_Fit_Patches() {Date = propDN.ToString(), Name = installDate.ToString()});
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
		
		/// <summary>
		/// Runs independent blocks in a fixed order, each file read in its own try, so a failure is
		/// reported with severity "E" and the tag "SMARTFIT" and the later blocks still run.
		/// </summary>
		public void readSmartFitsettings()
		{
			if (!this.empty(this.Smart_Fit_Installation_Path))
			{
				// Conversions.ToString turns the object returned by accesstopath into the stored
				// string; the "SMARTFIT" tag keeps this product's results apart from the others.
				this.Smart_Fit_Access_To_Installation_Path = Conversions.ToString(this.accesstopath("SMARTFIT", this.Smart_Fit_Installation_Path));
				
				try
				{
					XmlDocument doc = new XmlDocument();
					// Smart Fit reads the Fuse2 config file name; the installation path is
					// concatenated directly and must end with a separator.
					doc.Load(this.Smart_Fit_Installation_Path + "CyveZo.Fuse2.Config.dll.config");
					XmlNodeList nodes = doc.GetElementsByTagName("add");
					for (int i = 0; i <= nodes.Count - 1; i++)
					{
						// The key match is case-insensitive and the last MARKET entry wins; an add
						// element lacking a key or value attribute throws and ends the scan,
						// keeping any market already found.
						if ((nodes[i].Attributes["key"].InnerText.ToString().ToUpper() == "MARKET"))
						{
							this.Smart_Fit_Market = nodes[i].Attributes["value"].InnerText.ToString();
						}
					}
					doc = null;
				}
				catch
				{
					this.error("E", "SMARTFIT", "Can't read the file : " + this.Smart_Fit_Installation_Path + "CyveZo.Fuse2.Config.dll.config", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SMARTFIT");
				}
				
				// A missing MARKET.PREF is skipped without a message; only a file that exists but
				// cannot be read is reported.
				if (System.IO.File.Exists(this.Smart_Fit_Installation_Path + "DATA\\MARKET.PREF"))
				{
					
					try
					{
						XmlDocument doc = new XmlDocument();
						doc.Load(this.Smart_Fit_Installation_Path + "DATA\\MARKET.PREF");
						XmlNodeList nodes = doc.GetElementsByTagName("Pref");
						for (int i = 0; i <= nodes.Count - 1; i++)
						{
							// Entries added before an element that lacks ID or DefaultValue remain
							// in the list when the catch runs.
							this.Smart_Fit_Market_Pref.Add(new Smart_Fit_Market_Preferences() {ID = nodes[i].Attributes["ID"].InnerText.ToString(), Value = nodes[i].Attributes["DefaultValue"].InnerText.ToString()});
						}
					}
					catch
					{
						this.error("E", "SMARTFIT", "Can't read the file : " + this.Smart_Fit_Installation_Path + "data\\market.pref", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SMARTFIT");
					}
				}
			}
			// Runs only when Index returns 0 for the current-user access flag compared with
			// "TRUE".
			if (this.Index(this.Access_To_Current_User_App_Data_Path, "TRUE") == 0)
			{
				// Smart Fit's user and machine preferences live under CYVEZO\\SMARTFIT in the app
				// data folders.
				if (System.IO.File.Exists(this.Current_User_App_Data_Path + "CYVEZO\\SMARTFIT\\USER.PREF"))
				{
					
					try
					{
						XmlDocument doc = new XmlDocument();
						doc.Load(this.Current_User_App_Data_Path + "CYVEZO\\SMARTFIT\\USER.PREF");
						XmlNodeList nodes = doc.GetElementsByTagName("Pref");
						for (int i = 0; i <= nodes.Count - 1; i++)
						{
							this.Smart_Fit_User_Pref.Add(new Smart_Fit_User_Preferences() {ID = nodes[i].Attributes["ID"].InnerText.ToString(), Value = nodes[i].Attributes["DefaultValue"].InnerText.ToString()});
						}
					}
					catch
					{
						this.error("E", "SMARTFIT", "Can't read the file : " + this.Current_User_App_Data_Path + "cyvezo\\smartfit\\user.pref", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SMARTFIT");
					}
				}
			}
			if (this.Index(this.Access_To_All_Users_App_Data_Path, "TRUE") == 0)
			{
				if (System.IO.File.Exists(this.All_Users_App_Data_Path + "CYVEZO\\SMARTFIT\\MACHINE.PREF"))
				{
					
					try
					{
						XmlDocument doc = new XmlDocument();
						doc.Load(this.All_Users_App_Data_Path + "CYVEZO\\SMARTFIT\\MACHINE.PREF");
						XmlNodeList nodes = doc.GetElementsByTagName("Pref");
						for (int i = 0; i <= nodes.Count - 1; i++)
						{
							// Equivalent to Index giving 0 for the ID against "PLCODE", "PINCODE"
							// or "USEPLCODE". For example, an ID that gives 0 against "USEPLCODE"
							// goes to Smart_Fit_Priv_Label; an ID for which all three are nonzero
							// goes to Smart_Fit_Machine_Pref.
							if (!(this.Index(nodes[i].Attributes["ID"].InnerText.ToString(), "PLCODE") != 0 && this.Index(nodes[i].Attributes["ID"].InnerText.ToString(), "PINCODE") != 0) || this.Index(nodes[i].Attributes["ID"].InnerText.ToString(), "USEPLCODE") == 0)
							{
								this.Smart_Fit_Priv_Label.Add(new Smart_Fit_Private_Label() {ID = nodes[i].Attributes["ID"].InnerText.ToString(), Value = nodes[i].Attributes["DefaultValue"].InnerText.ToString()});
							}
							else
							{
								this.Smart_Fit_Machine_Pref.Add(new Smart_Fit_Machine_Preferences() {ID = nodes[i].Attributes["ID"].InnerText.ToString(), Value = nodes[i].Attributes["DefaultValue"].InnerText.ToString()});
							}
						}
					}
					catch
					{
						this.error("E", "SMARTFIT", "Can't read the file : " + this.All_Users_App_Data_Path + "cyvezo\\smartfit\\machine.pref", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SMARTFIT");
					}
				}
			}
			// The window title is taken straight from Smart_Fit_Version, which must be set first.
			this.Smart_Fit_Window_Title = this.Smart_Fit_Version;
			this.Smart_Fit_Media_Type = this.readLMregkey("SOFTWARE\\CyveZo\\SmartFit", "MediaType");
			// An empty MediaType registry result falls back to "CD".
			if (this.empty(this.Smart_Fit_Media_Type))
			{
				this.Smart_Fit_Media_Type = "CD";
			}
			// With no temp folder, both the Smart Fit and the FSNotify log reads are skipped and
			// their fields keep earlier values.
			if (!this.empty(this.Temp_Folder))
			{
				if (System.IO.File.Exists(this.Temp_Folder + "JALLERIX_RS.log"))
				{
					// Smart_Fit_Log_File_Location holds the path on success and is replaced by a
					// status text when the log is empty or missing.
					this.Smart_Fit_Log_File_Location = this.Temp_Folder + "JALLERIX_RS.log";
					this.Smart_Fit_Log_File = this.readfile(this.Smart_Fit_Log_File_Location);
					if (this.empty(this.Smart_Fit_Log_File))
					{
						this.Smart_Fit_Log_File_Location = "JALLERIX_RS.log file is empty or not accessible.";
						this.error("W", "SMARTFIT", "Smart Fit log file is empty or not accessible.", "Please close Smart Fit if it's currently running and then run the Inventory Tool again to gather necessary information. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SMARTFIT");
					}
				}
				else
				{
					this.Smart_Fit_Log_File_Location = "Smart_Fit log file doesn't exist";
					this.error("W", "SMARTFIT", "Smart_Fit log file doesn't exist", "Smart_Fit log file is not present. Please start Smart_Fit, close it and then run the Inventory Tool again to gather necessary information. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SMARTFIT");
				}
				// Reads the FSNotify log with the same steps as readFSNotifysettings, so calling
				// both methods reads the file twice and repeats any warning.
				if (System.IO.File.Exists(this.Temp_Folder + "JALLERIX_GN.log"))
				{
					this.FSNotify_Log_File_Location = this.Temp_Folder + "JALLERIX_GN.log";
					this.FSNotify_Log_File = this.readfile(this.FSNotify_Log_File_Location);
					if (this.empty(this.FSNotify_Log_File))
					{
						this.FSNotify_Log_File_Location = "JALLERIX_GN.log file is empty or not accessible.";
						// FSNotify warnings carry the tag "FSNOITFY" rather than "SMARTFIT", so
						// they are grouped apart from the Smart Fit messages.
						this.error("W", "FSNOITFY", "FSNotify log file is empty or not accessible.", "Please close FSNotify if it's currently running and then run the Inventory Tool again to gather necessary information. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "FSNOITFY");
					}
				}
				else
				{
					this.FSNotify_Log_File_Location = "FSNotify log file doesn't exist";
					this.error("W", "FSNOITFY", "FSNotify log file doesn't exist", "FSNotify log file is not present. Please start FSNotify, close it and then run the Inventory Tool again to gather necessary information. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "FSNOITFY");
				}
			}
			// This check is outside the installation path test; with an empty path the name
			// resolves relative to the current directory.
			if (System.IO.File.Exists(this.Smart_Fit_Installation_Path + "DATA\\MARKET.MKT"))
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(this.Smart_Fit_Installation_Path + "DATA\\MARKET.MKT");
					XmlNodeList nodes = doc.GetElementsByTagName("Family");
					for (int i = 0; i <= nodes.Count - 1; i++)
					{
						// IsPL "0" families go to the commercial list and "1" families to the
						// customized list; other values are ignored, and each product takes its
						// family's Name as ID.
						if (nodes[i].Attributes["IsPL"].InnerText.ToString() == "0")
						{
							XmlNodeList product_nodes = nodes[i].SelectNodes("Products/Product");
							for (int j = 0; j <= product_nodes.Count - 1; j++)
							{
								// Products with an empty Name are not added.
								if (!this.empty(product_nodes[j].Attributes["Name"].InnerText.ToString()))
								{
									this.Smart_Fit_Comercial_HI.Add(new Smart_Fit_Comercial_Hearing_Instrument() {ID = nodes[i].Attributes["Name"].InnerText.ToString(), Value = product_nodes[j].Attributes["Name"].InnerText.ToString()});
								}
							}
						}
						if (nodes[i].Attributes["IsPL"].InnerText.ToString() == "1")
						{
							XmlNodeList product_nodes = nodes[i].SelectNodes("Products/Product");
							for (int k = 0; k <= product_nodes.Count - 1; k++)
							{
								if (!this.empty(product_nodes[k].Attributes["Name"].InnerText.ToString()))
								{
									this.Smart_Fit_Customized_HI.Add(new Smart_Fit_Customized_Hearing_Instrument() {ID = nodes[i].Attributes["Name"].InnerText.ToString(), Value = product_nodes[k].Attributes["Name"].InnerText.ToString()});
								}
							}
						}
					}
				}
				catch
				{
					this.error("E", "SMARTFIT", "Can't read the file : " + this.Smart_Fit_Installation_Path + "data\\market.mkt", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SMARTFIT");
				}
			}
		}
		
		/// <summary>
		/// Reads only the FSNotify log from the temp folder, setting FSNotify_Log_File_Location to
		/// the path or to a status text; it does nothing when Temp_Folder is empty and leaves the
		/// Smart Fit fields alone.
		/// </summary>
		public void readFSNotifysettings()
		{
			if (!this.empty(this.Temp_Folder))
			{
				if (System.IO.File.Exists(this.Temp_Folder + "JALLERIX_GN.log"))
				{
					this.FSNotify_Log_File_Location = this.Temp_Folder + "JALLERIX_GN.log";
					this.FSNotify_Log_File = this.readfile(this.FSNotify_Log_File_Location);
					// An empty result from readfile is treated the same as an unreadable file: a
					// "W" warning and a status text in place of the path.
					if (this.empty(this.FSNotify_Log_File))
					{
						this.FSNotify_Log_File_Location = "JALLERIX_GN.log file is empty or not accessible.";
						this.error("W", "FSNOITFY", "FSNotify log file is empty or not accessible.", "Please close FSNotify if it's currently running and then run the Inventory Tool again to gather necessary information. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "FSNOITFY");
					}
				}
				else
				{
					this.FSNotify_Log_File_Location = "FSNotify log file doesn't exist";
					this.error("W", "FSNOITFY", "FSNotify log file doesn't exist", "FSNotify log file is not present. Please start FSNotify, close it and then run the Inventory Tool again to gather necessary information. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "FSNOITFY");
				}
			}
		}
		
		#endregion
	}
}
