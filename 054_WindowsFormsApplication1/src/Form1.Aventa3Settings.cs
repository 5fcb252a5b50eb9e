/*
 * Gathers Talrelio 3 installation data into Form1's fields and lists for the inventory.
 * readaventa3patches lists installed patches from the Windows Installer registry.
 * readaventa3settings reads several sources in turn: the market from the installation's config
 * file, preference XML files from the installation folder and from the per-user and all-users
 * application data folders, the media type from the registry, the log from the temp folder and
 * product families from MARKET.MKT. Both methods append to shared lists and report problems
 * through error instead of throwing. readaventa3settings expects the installation, app data and
 * temp paths and their access flags to be set first, with each path ending in a separator because
 * file names are appended directly.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.ComponentModel;
using Microsoft.Win32;
using Microsoft.VisualBasic.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Security;
using System.Management;
using System.Runtime.CompilerServices;

namespace WindowsFormsApplication1
{
	public partial class Form1 : Form
	{
		#region Talrelio 3 Functions
		
		/// <summary>
		/// Fills Talrelio3_Patch with one entry for each patch subkey that has both a DisplayName
		/// and an Installed value; subkeys missing either are skipped. Entries are appended and
		/// nothing clears the list here, so a second call adds them again.
		/// </summary>
		public void readaventa3patches()
		{
			string root_path = "";
			// The native registry view is tried first, then the Wow6432Node view; if neither
			// Patches key exists, root_path stays empty and nothing is read.
			if (this.LMregkeyexist("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData\\S-1-5-18\\Products\\110EBC4CB57546A4DA183BB1564B0909\\Patches"))
			{
				root_path = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData\\S-1-5-18\\Products\\110EBC4CB57546A4DA183BB1564B0909\\Patches";
			}
			else if (this.LMregkeyexist("SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData\\S-1-5-18\\Products\\110EBC4CB57546A4DA183BB1564B0909\\Patches"))
			{
				root_path = "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData\\S-1-5-18\\Products\\110EBC4CB57546A4DA183BB1564B0909\\Patches";
			}
			if (!this.empty(root_path))
			{
				Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine;
				try
				{
					// A failure opening the root key or listing its subkeys drops into the outer
					// empty catch, leaving the list as it was.
					string[] installedProps = regKey.OpenSubKey(root_path).GetSubKeyNames();
					foreach (var s in installedProps)
					{
						string full_path = root_path + "\\" + s;
						// The inner try lets one unreadable patch subkey be skipped without ending
						// the scan of the others.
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
									this.Talrelio3_Patch.Add(new Talrelio3_Patches() {Date = propDN.ToString(), Name = installDate.ToString()});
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
		/// Runs a fixed series of independent blocks; each file read has its own try, so a file
		/// that fails is reported through error with severity "E" and the remaining blocks still
		/// run.
		/// </summary>
		public void readaventa3settings()
		{
			if (!this.empty(this.Talrelio3_Installation_Path))
			{
				// The "TALRELIO3" tag is what accesstopath and error receive to tell the product
				// apart from the others.
				this.Talrelio3_Access_To_Installation_Path = Conversions.ToString(this.accesstopath("TALRELIO3", this.Talrelio3_Installation_Path));
				
				try
				{
					XmlDocument doc = new XmlDocument();
					// The installation path is concatenated directly, so it must end with a path
					// separator for this name to resolve.
					doc.Load(this.Talrelio3_Installation_Path + "CyveZo.Fuse.Config.dll.config");
					XmlNodeList nodes = doc.GetElementsByTagName("add");
					// The key match is case-insensitive through ToUpper, and if several add
					// elements have key MARKET the last one wins. An add element without a key or
					// value attribute throws, which ends the scan in the catch while any market
					// already found is kept.
					for (int i = 0; i <= nodes.Count - 1; i++)
					{
						if ((nodes[i].Attributes["key"].InnerText.ToString().ToUpper() == "MARKET"))
						{
							this.Talrelio3_Market = nodes[i].Attributes["value"].InnerText.ToString();
						}
					}
					doc = null;
				}
				catch
				{
					this.error("E", "TALRELIO3", "Can't read the file : " + this.Talrelio3_Installation_Path + "CyveZo.Fuse.Config.dll.config", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "TALRELIO3");
				}
				
				// MARKET.PREF is optional: a missing file is skipped without a message, while a
				// file that exists but cannot be read is reported.
				if (System.IO.File.Exists(this.Talrelio3_Installation_Path + "DATA\\MARKET.PREF"))
				{
					
					try
					{
						XmlDocument doc = new XmlDocument();
						doc.Load(this.Talrelio3_Installation_Path + "DATA\\MARKET.PREF");
						XmlNodeList nodes = doc.GetElementsByTagName("Pref");
						for (int i = 0; i <= nodes.Count - 1; i++)
						{
							// Each Pref element becomes an ID/DefaultValue pair; entries added
							// before an element that lacks either attribute stay in the list when
							// the catch runs.
							this.Talrelio3_Market_Pref.Add(new Talrelio3_Market_Preferences() {ID = nodes[i].Attributes["ID"].InnerText.ToString(), Value = nodes[i].Attributes["DefaultValue"].InnerText.ToString()});
						}
					}
					catch
					{
						this.error("E", "TALRELIO3", "Can't read the file : " + this.Talrelio3_Installation_Path + "data\\market.pref", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "TALRELIO3");
					}
				}
			}
			// Runs only when Index returns 0 for the access flag compared with "TRUE"; any other
			// result skips the user preferences without a message.
			if (this.Index(this.Access_To_Current_User_App_Data_Path, "TRUE") == 0)
			{
				// The user and machine preferences use the "TALRELIO" folder, not "TALRELIO3".
				if (System.IO.File.Exists(this.Current_User_App_Data_Path + "CYVEZO\\TALRELIO\\USER.PREF"))
				{
					
					try
					{
						XmlDocument doc = new XmlDocument();
						doc.Load(this.Current_User_App_Data_Path + "CYVEZO\\TALRELIO\\USER.PREF");
						XmlNodeList nodes = doc.GetElementsByTagName("Pref");
						for (int i = 0; i <= nodes.Count - 1; i++)
						{
							this.Talrelio3_User_Pref.Add(new Talrelio3_User_Preferences() {ID = nodes[i].Attributes["ID"].InnerText.ToString(), Value = nodes[i].Attributes["DefaultValue"].InnerText.ToString()});
						}
					}
					catch
					{
						this.error("E", "TALRELIO3", "Can't read the file : " + this.Current_User_App_Data_Path + "cyvezo\\talrelio\\user.pref", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "TALRELIO3");
					}
				}
			}
			// Same gate as above, but on the all-users access flag, for the machine preferences.
			if (this.Index(this.Access_To_All_Users_App_Data_Path, "TRUE") == 0)
			{
				if (System.IO.File.Exists(this.All_Users_App_Data_Path + "CYVEZO\\TALRELIO\\MACHINE.PREF"))
				{
					
					try
					{
						XmlDocument doc = new XmlDocument();
						doc.Load(this.All_Users_App_Data_Path + "CYVEZO\\TALRELIO\\MACHINE.PREF");
						XmlNodeList nodes = doc.GetElementsByTagName("Pref");
						for (int i = 0; i <= nodes.Count - 1; i++)
						{
							// The condition reduces to: Index gives 0 for the ID against "PLCODE",
							// "PINCODE" or "USEPLCODE". For example, an ID that gives 0 against
							// "PINCODE" goes to Talrelio3_Priv_Label, while an ID for which all
							// three checks are nonzero goes to Talrelio3_Machine_Pref.
							if (!(this.Index(nodes[i].Attributes["ID"].InnerText.ToString(), "PLCODE") != 0 && this.Index(nodes[i].Attributes["ID"].InnerText.ToString(), "PINCODE") != 0) || this.Index(nodes[i].Attributes["ID"].InnerText.ToString(), "USEPLCODE") == 0)
							{
								this.Talrelio3_Priv_Label.Add(new Talrelio3_Private_Label() {ID = nodes[i].Attributes["ID"].InnerText.ToString(), Value = nodes[i].Attributes["DefaultValue"].InnerText.ToString()});
							}
							else
							{
								this.Talrelio3_Machine_Pref.Add(new Talrelio3_Machine_Preferences() {ID = nodes[i].Attributes["ID"].InnerText.ToString(), Value = nodes[i].Attributes["DefaultValue"].InnerText.ToString()});
							}
						}
					}
					catch
					{
						this.error("E", "TALRELIO3", "Can't read the file : " + this.All_Users_App_Data_Path + "cyvezo\\talrelio\\machine.pref", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "TALRELIO3");
					}
				}
			}
			// The window title is just the version string, so Talrelio3_Version must already hold
			// its value when this runs.
			this.Talrelio3_Window_Title = this.Talrelio3_Version;
			
			this.Talrelio3_Media_Type = this.readLMregkey("SOFTWARE\\CyveZo\\Talrelio3", "MediaType");
			// A missing or empty MediaType registry value falls back to "CD".
			if (this.empty(this.Talrelio3_Media_Type))
			{
				this.Talrelio3_Media_Type = "CD";
			}
			// With no temp folder the log step is skipped entirely and the log fields keep their
			// earlier values.
			if (!this.empty(this.Temp_Folder))
			{
				if (System.IO.File.Exists(this.Temp_Folder + "ApplicationLog_RS.txt"))
				{
					// Talrelio3_Log_File_Location doubles as a status: it holds the path on
					// success and is overwritten with a description when the log is empty or
					// missing.
					this.Talrelio3_Log_File_Location = this.Temp_Folder + "ApplicationLog_RS.txt";
					this.Talrelio3_Log_File = this.readfile(this.Talrelio3_Log_File_Location);
					if (this.empty(this.Talrelio3_Log_File))
					{
						this.Talrelio3_Log_File_Location = "ApplicationLog_RS.txt file is empty or not accessible.";
						// Log problems are reported with severity "W", unlike the "E" used for
						// unreadable settings files.
						this.error("W", "TALRELIO3", "Talrelio 3 log file is empty or not accessible.", "Please close Talrelio 3 if it's currently running and then run the Inventory Tool again to gather necessary information. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "TALRELIO3");
					}
				}
				else
				{
					this.Talrelio3_Log_File_Location = "Talrelio 3 log file doesn't exist";
					this.error("W", "TALRELIO3", "Talrelio 3 log file doesn't exist", "Talrelio 3 log file is not present. Please start Talrelio 3, close it and then run the Inventory Tool again to gather necessary information. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "TALRELIO3");
				}
			}
			
			// This check sits outside the installation path test, so with an empty path the name
			// is resolved relative to the current directory.
			if (System.IO.File.Exists(this.Talrelio3_Installation_Path + "DATA\\MARKET.MKT"))
			{
				
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(this.Talrelio3_Installation_Path + "DATA\\MARKET.MKT");
					XmlNodeList nodes = doc.GetElementsByTagName("Family");
					for (int i = 0; i <= nodes.Count - 1; i++)
					{
						// Families with IsPL "0" feed the commercial list and those with "1" the
						// customized list; any other value is ignored. Each product is stored with
						// its family's Name as ID.
						if (nodes[i].Attributes["IsPL"].InnerText.ToString() == "0")
						{
							XmlNodeList product_nodes = nodes[i].SelectNodes("Products/Product");
							for (int j = 0; j <= product_nodes.Count - 1; j++)
							{
								// Products with an empty Name are skipped.
								if (!this.empty(product_nodes[j].Attributes["Name"].InnerText.ToString()))
								{
									this.Talrelio3_Comercial_HI.Add(new Talrelio3_Comercial_Hearing_Instrument() {ID = nodes[i].Attributes["Name"].InnerText.ToString(), Value = product_nodes[j].Attributes["Name"].InnerText.ToString()});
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
									this.Talrelio3_Customized_HI.Add(new Talrelio3_Customized_Hearing_Instrument() {ID = nodes[i].Attributes["Name"].InnerText.ToString(), Value = product_nodes[k].Attributes["Name"].InnerText.ToString()});
								}
							}
						}
					}
				}
				catch
				{
					this.error("E", "TALRELIO3", "Can't read the file : " + this.Talrelio3_Installation_Path + "data\\market.mkt", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "TALRELIO3");
				}
			}
		}
		#endregion
	}
}
