/*
 * Gathers Solus Pro installation data into Form1's fields and lists through readsolusprosettings.
 * It reads the market from the installation's Fuse config file, market preferences from the
 * installation folder, user and machine preferences from the OBRIREX\\SOLUSPRO app data folders,
 * the Solus Pro log from the temp folder, and product families from MARKET.MKT. Unlike the other
 * product readers, it has no patch scan and no MediaType registry read. Each problem is reported
 * through error with the "SOLUSPRO" tag, and the installation, app data and temp paths and their
 * access flags must be set before the call.
 */
using System;
using Microsoft.Win32;
using Microsoft.VisualBasic.CompilerServices;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Security;
using System.Management;
using System.Runtime.CompilerServices;

namespace WindowsFormsApplication1
{
	public partial class Form1 : Form
	{
		
		#region Solus Pro Functions
		
		/// <summary>
		/// Runs independent blocks in a fixed order, each file read in its own try, so one failure
		/// is reported with severity "E" while the later blocks still run; list entries are
		/// appended on every call.
		/// </summary>
		public void readsolusprosettings()
		{
			if (!this.empty(this.Solus_Pro_Installation_Path))
			{
				this.Solus_Pro_Access_To_Installation_Path = Conversions.ToString(this.accesstopath("SOLUSPRO", this.Solus_Pro_Installation_Path));
				
				try
				{
					XmlDocument doc = new XmlDocument();
					// Uses the same config file name as Talrelio 3 but under the Solus Pro
					// installation path, which must end with a separator.
					doc.Load(this.Solus_Pro_Installation_Path + "CyveZo.Fuse.Config.dll.config");
					XmlNodeList nodes = doc.GetElementsByTagName("add");
					for (int i = 0; i <= nodes.Count - 1; i++)
					{
						// Case-insensitive key match where the last MARKET entry wins; an add
						// element without key or value throws and ends the scan, keeping any
						// market already set.
						if ((nodes[i].Attributes["key"].InnerText.ToString().ToUpper() == "MARKET"))
						{
							this.Solus_Pro_Market = nodes[i].Attributes["value"].InnerText.ToString();
						}
					}
					doc = null;
				}
				catch
				{
					this.error("E", "SOLUSPRO", "Can't read the file : " + this.Solus_Pro_Installation_Path + "CyveZo.Fuse.Config.dll.config", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SOLUSPRO");
				}
				
				// A missing MARKET.PREF is skipped silently; only an existing but unreadable file
				// is reported.
				if (System.IO.File.Exists(this.Solus_Pro_Installation_Path + "DATA\\MARKET.PREF"))
				{
					
					try
					{
						XmlDocument doc = new XmlDocument();
						doc.Load(this.Solus_Pro_Installation_Path + "DATA\\MARKET.PREF");
						XmlNodeList nodes = doc.GetElementsByTagName("Pref");
						for (int i = 0; i <= nodes.Count - 1; i++)
						{
							// Pairs added before a Pref element that lacks ID or DefaultValue stay
							// in the list after the catch.
							this.Solus_Pro_Market_Pref.Add(new Solus_Pro_Market_Preferences() {ID = nodes[i].Attributes["ID"].InnerText.ToString(), Value = nodes[i].Attributes["DefaultValue"].InnerText.ToString()});
						}
					}
					catch
					{
						this.error("E", "SOLUSPRO", "Can't read the file : " + this.Solus_Pro_Installation_Path + "data\\market.pref", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SOLUSPRO");
					}
				}
			}
			// Runs only when Index returns 0 for the current-user access flag compared with
			// "TRUE".
			if (this.Index(this.Access_To_Current_User_App_Data_Path, "TRUE") == 0)
			{
				// Solus Pro keeps its user and machine preferences under OBRIREX\\SOLUSPRO rather
				// than CYVEZO.
				if (System.IO.File.Exists(this.Current_User_App_Data_Path + "OBRIREX\\SOLUSPRO\\USER.PREF"))
				{
					
					try
					{
						XmlDocument doc = new XmlDocument();
						doc.Load(this.Current_User_App_Data_Path + "OBRIREX\\SOLUSPRO\\USER.PREF");
						XmlNodeList nodes = doc.GetElementsByTagName("Pref");
						for (int i = 0; i <= nodes.Count - 1; i++)
						{
							this.Solus_Pro_User_Pref.Add(new Solus_Pro_User_Preferences() {ID = nodes[i].Attributes["ID"].InnerText.ToString(), Value = nodes[i].Attributes["DefaultValue"].InnerText.ToString()});
						}
					}
					catch
					{
						this.error("E", "SOLUSPRO", "Can't read the file : " + this.Current_User_App_Data_Path + "obrirex\\soluspro\\user.pref", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SOLUSPRO");
					}
				}
			}
			if (this.Index(this.Access_To_All_Users_App_Data_Path, "TRUE") == 0)
			{
				if (System.IO.File.Exists(this.All_Users_App_Data_Path + "OBRIREX\\SOLUSPRO\\MACHINE.PREF"))
				{
					
					try
					{
						XmlDocument doc = new XmlDocument();
						doc.Load(this.All_Users_App_Data_Path + "OBRIREX\\SOLUSPRO\\MACHINE.PREF");
						XmlNodeList nodes = doc.GetElementsByTagName("Pref");
						for (int i = 0; i <= nodes.Count - 1; i++)
						{
							// True when Index gives 0 for the ID against "PLCODE", "PINCODE" or
							// "USEPLCODE"; such IDs go to Solus_Pro_Priv_Label, and all others go
							// to Solus_Pro_Machine_Pref.
							if (!(this.Index(nodes[i].Attributes["ID"].InnerText.ToString(), "PLCODE") != 0 && this.Index(nodes[i].Attributes["ID"].InnerText.ToString(), "PINCODE") != 0) || this.Index(nodes[i].Attributes["ID"].InnerText.ToString(), "USEPLCODE") == 0)
							{
								this.Solus_Pro_Priv_Label.Add(new Solus_Pro_Private_Label() {ID = nodes[i].Attributes["ID"].InnerText.ToString(), Value = nodes[i].Attributes["DefaultValue"].InnerText.ToString()});
							}
							else
							{
								this.Solus_Pro_Machine_Pref.Add(new Solus_Pro_Machine_Preferences() {ID = nodes[i].Attributes["ID"].InnerText.ToString(), Value = nodes[i].Attributes["DefaultValue"].InnerText.ToString()});
							}
						}
					}
					catch
					{
						this.error("E", "SOLUSPRO", "Can't read the file : " + this.All_Users_App_Data_Path + "obrirex\\soluspro\\machine.pref", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SOLUSPRO");
					}
				}
			}
			// The window title is the version string, so Solus_Pro_Version must be set first.
			this.Solus_Pro_Window_Title = this.Solus_Pro_Version;
			
			// With no temp folder, the log step is skipped and the log fields keep earlier values.
			if (!this.empty(this.Temp_Folder))
			{
				if (System.IO.File.Exists(this.Temp_Folder + "ApplicationLog_BT.txt"))
				{
					// The location field holds the path on success and a status text when the log
					// is empty or missing.
					this.Solus_Pro_Log_File_Location = this.Temp_Folder + "ApplicationLog_BT.txt";
					this.Solus_Pro_Log_File = this.readfile(this.Solus_Pro_Log_File_Location);
					if (this.empty(this.Solus_Pro_Log_File))
					{
						this.Solus_Pro_Log_File_Location = "ApplicationLog_BT.txt file is empty or not accessible.";
						this.error("W", "SOLUSPRO", "Solus Pro log file is empty or not accessible.", "Please close Solus Pro if it's currently running and then run the Inventory Tool again to gather necessary information. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SOLUSPRO");
					}
				}
				else
				{
					this.Solus_Pro_Log_File_Location = "Solus Pro log file doesn't exist";
					this.error("W", "SOLUSPRO", "Solus Pro log file doesn't exist", "Solus Pro log file is not present. Please start Solus Pro, close it and then run the Inventory Tool again to gather necessary information. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SOLUSPRO");
				}
			}
			
			// Checked even when the installation path is empty, in which case the name is relative
			// to the current directory.
			if (System.IO.File.Exists(this.Solus_Pro_Installation_Path + "DATA\\MARKET.MKT"))
			{
				
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(this.Solus_Pro_Installation_Path + "DATA\\MARKET.MKT");
					XmlNodeList nodes = doc.GetElementsByTagName("Family");
					for (int i = 0; i <= nodes.Count - 1; i++)
					{
						// IsPL "0" feeds the commercial list and "1" the customized list; other
						// values are ignored, and each product takes its family's Name as ID.
						if (nodes[i].Attributes["IsPL"].InnerText.ToString() == "0")
						{
							XmlNodeList product_nodes = nodes[i].SelectNodes("Products/Product");
							for (int j = 0; j <= product_nodes.Count - 1; j++)
							{
								if (!this.empty(product_nodes[j].Attributes["Name"].InnerText.ToString()))
								{
									this.Solus_Pro_Comercial_HI.Add(new Solus_Pro_Comercial_Hearing_Instrument() {ID = nodes[i].Attributes["Name"].InnerText.ToString(), Value = product_nodes[j].Attributes["Name"].InnerText.ToString()});
								}
							}
						}
						if (nodes[i].Attributes["IsPL"].InnerText.ToString() == "1")
						{
							XmlNodeList product_nodes = nodes[i].SelectNodes("Products/Product");
							for (int k = 0; k <= product_nodes.Count - 1; k++)
							{
								// Products whose Name is empty are not added.
								if (!this.empty(product_nodes[k].Attributes["Name"].InnerText.ToString()))
								{
									this.Solus_Pro_Customized_HI.Add(new Solus_Pro_Customized_Hearing_Instrument() {ID = nodes[i].Attributes["Name"].InnerText.ToString(), Value = product_nodes[k].Attributes["Name"].InnerText.ToString()});
								}
							}
						}
					}
				}
				catch
				{
					this.error("E", "SOLUSPRO", "Can't read the file : " + this.Solus_Pro_Installation_Path + "data\\market.mkt", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "0", "SOLUSPRO");
				}
			}
		}
		
		#endregion
	}
}
