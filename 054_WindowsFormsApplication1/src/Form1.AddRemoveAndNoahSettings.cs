/*
 * Scans the list of installed-program entries in add_rem and sorts them into per-product fields
 * and lists on the form: NOAH installs, patches and engine, office systems, several fitting
 * programs, antivirus and anti-malware tools, and NOAHLink and HI-PRO drivers. Missing paths and
 * versions are filled from registry values, executable file versions or version files. Folder
 * access is recorded as text through accesstopath and conv_to_string. readnoahsettings builds on
 * what the scan leaves behind (the NOAH list, NOAH_Window_Title, himsausesql and the engine
 * fields) to work out the NOAH version, database profile, installation type and server
 * reachability, so the scan must run first.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Management;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Microsoft.Win32;
using System.Security.Principal;

namespace WindowsFormsApplication1
{
		public partial class Form1 : System.Windows.Forms.Form
		{
		/// <summary>
		/// Every entry is tested against each product block in turn, with no else between them, so
		/// one entry can fill several products. For single-value products the last matching entry
		/// wins, while NOAH installs, patches, ZalriVio, Aurical, antivirus and anti-malware
		/// entries are appended to lists. The code treats Index returning 0 as the name starting
		/// with the term and a negative result as the term being absent.
		/// </summary>
		public void find_software_in_addremove()
		{
			// The antivirus and anti-malware blocks reuse this as a found flag: it is reset to
			// empty, set to "1" when a stored record matches, and a new record is appended only
			// while it stays empty.
			string software_category = "";
			for (int i = 0; (i <= add_rem.Count - 1); i++) {
				// Main NOAH installs must start with NOAH SYSTEM or NOAH 4, have an uninstall
				// string and not contain PATCH; patch entries go to the next block instead.
				if ((((Index(add_rem[i].Name, "NOAH SYSTEM") == 0) || (Index(add_rem[i].Name, "NOAH 4") == 0)) & ((add_rem[i].Uninstall_String.Length) > 0) & (Index(add_rem[i].Name, "PATCH") == -1))) {
					NOAH_Info x = new NOAH_Info();
					if (Index(add_rem[i].Name, "NOAH 4") == 0) {
						// Only the first NOAH 4 entry fills the title, from the V4 registry
						// VERSION value. readnoahsettings later skips its engine-based version
						// lookup when this title starts with "4.".
						if (empty((NOAH_Window_Title))) {
							NOAH_Window_Title = readLMregkey("SOFTWARE\\PRIVEVEX\\INSTALLATIONINFO\\NOAH\\V4", "VERSION");
						}
					}
					// Any qualifying NOAH entry whose name contains SERVER marks the machine as
					// having the NOAH server.
					if ((!(Index(add_rem[i].Name, "SERVER") < 0))) {
						noahserver = true;
					}
					x.Diplay_Name = add_rem[i].Name;
					// An empty version is stored back into add_rem as "-". That text contains none
					// of the checked numbers, so the SQL check below sets himsausesql for such an
					// entry.
					if (empty(add_rem[i].Version)) {
						add_rem[i].Version = "-";
					}
					x.Version = add_rem[i].Version;
					// himsausesql is set when the version contains none of 3.5, 3.1 or 3.0: "4.12"
					// sets it, while "3.50.2" does not. The flag is never cleared here, so one
					// such entry is enough.
					if (x.Version.Contains("3.5") == false) {
						if (x.Version.Contains("3.1") == false) {
							if (x.Version.Contains("3.0") == false) {
								himsausesql = true;
							}
						}
					}
					x.Install_Date = add_rem[i].Install_Date;
					x.Installation_Path = add_rem[i].Install_Location;
					// Falls back to the registry TargetDir when the uninstall entry has no
					// location.
					if (empty(x.Installation_Path)) {
						x.Installation_Path = checkslash(readLMregkey("SOFTWARE\\PRIVEVEX\\Noah System\\Version 3.0\\InstallationInfo", "TargetDir"));
					}
					x.Access_To_Installation_Path = conv_to_string(accesstopath("NOAH", x.Installation_Path));
					NOAH.Add(x);
				}
				// Patch entries must start with NOAH, have an uninstall string and contain PATCH.
				if (((Index(add_rem[i].Name, "NOAH") == 0) && (add_rem[i].Uninstall_String.Length > 0) && (Index(add_rem[i].Name, "PATCH") >= 0))) {
					NOAH_Patch_Info y = new NOAH_Patch_Info();
					y.Diplay_Name = add_rem[i].Name;
					y.Version = add_rem[i].Version;
					// Base versions 3.00.0000 and 2.00.0000 are shown with a Patch G suffix, for
					// example "3.00.0000 Patch G"; other versions are kept as listed.
					if (y.Version == "3.00.0000") {
						y.Version = y.Version + " Patch G";
					}
					if (y.Version == "2.00.0000") {
						y.Version = y.Version + " Patch G";
					}
					y.Installation_Path = add_rem[i].Install_Location;
					y.Install_Date = add_rem[i].Install_Date;
					NOAH_Patch.Add(y);
				}
				// Engine details are single fields, so a later NOAH ENGINE entry overwrites an
				// earlier one. readnoahsettings uses them to build a NOAH entry when no NOAH
				// install was listed.
				if ((Index(add_rem[i].Name, "NOAH ENGINE") == 0) && (add_rem[i].Uninstall_String.Length > 0)) {
					NOAH_Engine_Display_Name = add_rem[i].Name;
					NOAH_Engine_Version = add_rem[i].Version;
					NOAH_Engine_Install_Date = add_rem[i].Install_Date;
					NOAH_Engine_Installation_Path = checkslash(add_rem[i].Install_Location);
					NOAH_Engine_Access_To_Installation_Path = conv_to_string(accesstopath("NOAH", NOAH_Engine_Installation_Path));
				}
				// For office system products, most names must start with the term, while MIRAGE
				// SYSTEM may appear anywhere. All of them share the NOAH_Office_System fields, and
				// accesstopath is given an empty product tag here.
				if (((Index(add_rem[i].Name, "AUDITBASE") == 0) || (Index(add_rem[i].Name, "INFOTRACK") == 0) || (Index(add_rem[i].Name, "AKUWIN OFFICE NG") == 0) || (Index(add_rem[i].Name, "MIRAGE SYSTEM") >= 0) || (Index(add_rem[i].Name, "ASEGO.NET") == 0) || (Index(add_rem[i].Name, "MIDAS") == 0) || (Index(add_rem[i].Name, "EURONETPRO") == 0) || (Index(add_rem[i].Name, "IOM") == 0)) || ((Index(add_rem[i].Name, "PRACTICE NAVIGATOR") == 0))) {
					if ((Index(add_rem[i].Name, "AUDITBASE") == 0)) {
						// An AUDITBASE SYSTEM entry takes the fields unless they already hold an
						// AUDITBASE SYSTEM name, so the first such entry is kept.
						if (((Index(add_rem[i].Name, "AUDITBASE SYSTEM") == 0) && (Index(NOAH_Office_System_Display_Name, "AUDITBASE SYSTEM") == -1))) {
							NOAH_Office_System_Display_Name = add_rem[i].Name;
							NOAH_Office_System_Version = add_rem[i].Version;
							NOAH_Office_System_Install_Date = add_rem[i].Install_Date;
							NOAH_Office_System_Installation_Path = checkslash(add_rem[i].Install_Location);
							NOAH_Office_System_Access_To_Installation_Path = conv_to_string(accesstopath("", NOAH_Office_System_Installation_Path));
						}
						// Any AUDITBASE entry with a version also takes the fields while no
						// version is stored yet. Both checks can apply to the same entry, and this
						// one sees what the first just wrote.
						if (((empty(add_rem[i].Version)) == false && (empty(NOAH_Office_System_Version)))) {
							NOAH_Office_System_Display_Name = add_rem[i].Name;
							NOAH_Office_System_Version = add_rem[i].Version;
							NOAH_Office_System_Install_Date = add_rem[i].Install_Date;
							NOAH_Office_System_Installation_Path = checkslash(add_rem[i].Install_Location);
							NOAH_Office_System_Access_To_Installation_Path = conv_to_string(accesstopath("", NOAH_Office_System_Installation_Path));
						}
					} else {
						// Other office products overwrite the fields unconditionally, so the last
						// one listed wins.
						NOAH_Office_System_Display_Name = add_rem[i].Name;
						NOAH_Office_System_Version = add_rem[i].Version;
						NOAH_Office_System_Install_Date = add_rem[i].Install_Date;
						NOAH_Office_System_Installation_Path = checkslash(add_rem[i].Install_Location);
						NOAH_Office_System_Access_To_Installation_Path = conv_to_string(accesstopath("", NOAH_Office_System_Installation_Path));
					}
				}
				// Plain Solus needs SOLUS in the uppercased name but neither PRO nor MAX, which
				// the two blocks below handle.
				if (((Index(add_rem[i].Name.ToUpper(), "SOLUS") >= 0) && (Index(add_rem[i].Name, "PRO") == -1) && (Index(add_rem[i].Name, "MAX") == -1))) {
					Solus2_Display_Name = add_rem[i].Name;
					Solus2_Version = add_rem[i].Version;
					Solus2_Installation_Path = add_rem[i].Install_Location;
					if (empty(Solus2_Installation_Path)) {
						Solus2_Installation_Path = checkslash(readLMregkey("SOFTWARE\\Obrirex\\Solus", "ApplicationPath"));
					}
					Solus2_Install_Date = add_rem[i].Install_Date;
					Solus2_Access_To_Installation_Path = conv_to_string(accesstopath("SOLUS2", Solus2_Installation_Path));
				}
				// For Solus Pro, the listed version is replaced by the FileVersion of Solus.exe in
				// the install folder when that can be read; any failure keeps the listed version.
				if (Index(add_rem[i].Name, "SOLUS") >= 0) {
					if (Index(add_rem[i].Name.ToUpper(), "PRO") >= 0) {
						Solus_Pro_Display_Name = add_rem[i].Name;
						Solus_Pro_Version = add_rem[i].Version;
						Solus_Pro_Installation_Path = checkslash(add_rem[i].Install_Location);
						Solus_Pro_Install_Date = add_rem[i].Install_Date;
						if (empty(Solus_Pro_Installation_Path) == false) {
							try {
								Solus_Pro_Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Solus_Pro_Installation_Path + "Solus.exe").FileVersion;
							} catch {
							}
						}
					}
				}
				if (Index(add_rem[i].Name, "SOLUS") >= 0) {
					if (Index(add_rem[i].Name.ToUpper(), "MAX") >= 0) {
						Solus_Max_Display_Name = add_rem[i].Name;
						Solus_Max_Version = add_rem[i].Version;
						Solus_Max_Installation_Path = checkslash(add_rem[i].Install_Location);
						Solus_Max_Install_Date = add_rem[i].Install_Date;
					}
				}
				// For Selectafit, the path falls back to the App Paths entry for Fit035.exe.
				// Version and date are read from Fit035WM.exe only when the entry lacks them and
				// the file exists.
				if ((!(Index(add_rem[i].Name, "SELECTAFIT") < 0))) {
					Selectafit_Display_Name = add_rem[i].Name;
					Selectafit_Version = add_rem[i].Version;
					Selectafit_Installation_Path = add_rem[i].Install_Location;
					if (empty(Selectafit_Installation_Path)) {
						Selectafit_Installation_Path = checkslash(readLMregkey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\Fit035.exe", "Path"));
					}
					
					if ((empty(Selectafit_Installation_Path) == false)) {
						Selectafit_Access_To_Installation_Path = conv_to_string(accesstopath("SELECTAFIT", Selectafit_Installation_Path));
					}
					Selectafit_Install_Date = add_rem[i].Install_Date;
					if ((((empty(Selectafit_Installation_Path))) == false && ((empty(Selectafit_Version))) && (File.Exists(Selectafit_Installation_Path + "Fit035WM.exe")) == true)) {
						try {
							Selectafit_Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Selectafit_Installation_Path + "Fit035WM.exe").FileVersion;
							if (Selectafit_Version == "4.2.2.104") {
								Selectafit_Version = "4.2b (4.2.2.104)";
							}
						} catch {
							Selectafit_Version = "Uknown";
						}
					}
					// The install date falls back to the creation time of Fit035WM.exe, turned
					// into text by ToString with the current culture.
					if (((empty(Selectafit_Installation_Path))) == false && ((empty(Selectafit_Install_Date))) && (File.Exists(Selectafit_Installation_Path + "Fit035WM.exe")) == true) {
						try {
							Selectafit_Install_Date = File.GetCreationTime(Selectafit_Installation_Path + "Fit035WM.exe").ToString();
						} catch {
							Selectafit_Install_Date = "Uknown";
						}
					}
					// The window title prefers the version and uses the display name only when no
					// version was found.
					if ((!(empty(Selectafit_Version)))) {
						Selectafit_Window_Title = Selectafit_Version;
					} else {
						Selectafit_Window_Title = Selectafit_Display_Name;
					}
				}
				if (((!(Index(add_rem[i].Name, "APPRAISE") < 0)))) {
					// The release number is the text before the first dot of the version, so
					// "2.1.0" gives 2. A version with no dot leaves the buffer empty, int.Parse
					// throws and the release becomes 0.
					int appraise_release = 0;
					string appraise_buffer = "";
					try {
						if ((Index(add_rem[i].Version, ".") >= 0)) {
							appraise_buffer = add_rem[i].Version.Substring(0, Index(add_rem[i].Version, "."));
						}
						appraise_release = int.Parse(appraise_buffer);
					} catch {
						appraise_release = 0;
					}
					// Release 0 or 1, which includes versions that cannot be parsed, goes to
					// Appraise1 and release 2 goes to Appraise2. Release 3 or higher, such as
					// "10.0", fills neither.
					if (appraise_release < 2) {
						Appraise1_Display_Name = add_rem[i].Name;
						Appraise1_Version = add_rem[i].Version;
						Appraise1_Install_Date = add_rem[i].Install_Date;
						Appraise1_Installation_Path = add_rem[i].Install_Location;
						if (empty(Appraise1_Installation_Path)) {
							Appraise1_Installation_Path = checkslash(readLMregkey("SOFTWARE\\Fenvora\\Solus", "ApplicationPath"));
						}
						Appraise1_Access_To_Installation_Path = conv_to_string(accesstopath("APPRAISE1", Appraise1_Installation_Path));
					}
					if ((appraise_release >= 2) && (appraise_release < 3)) {
						Appraise2_Display_Name = add_rem[i].Name;
						// Appraise2_Version starts as the display name and is replaced by the
						// FileVersion of Appraise.exe when that file can be read.
						Appraise2_Version = add_rem[i].Name;
						Appraise2_Installation_Path = checkslash(add_rem[i].Install_Location);
						Appraise2_Install_Date = add_rem[i].Install_Date;
						if (empty(Appraise2_Installation_Path) == false) {
							try {
								Appraise2_Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Appraise2_Installation_Path + "Appraise.exe").FileVersion;
							} catch {
							}
						}
					}
				}
				if ((!(Index(add_rem[i].Name, "COMPUFIT") < 0))) {
					Compufit_Display_Name = add_rem[i].Name;
					Compufit_Version = add_rem[i].Version;
					Compufit_Installation_Path = checkslash(add_rem[i].Install_Location);
					if ((empty(Compufit_Installation_Path) == false)) {
						Compufit_Access_To_Installation_Path = conv_to_string(accesstopath("COMPUFIT", Compufit_Installation_Path));
					}
					Compufit_Install_Date = add_rem[i].Install_Date;
					// The version falls back to the trimmed first line of version.txt in the
					// install folder; a read failure stores "Uknown".
					if (((empty(Compufit_Installation_Path) == false) && (empty(Compufit_Version)) && (File.Exists(Compufit_Installation_Path + "version.txt")) == true)) {
						try {
							TextReader sr = File.OpenText(Compufit_Installation_Path + "version.txt");
							Compufit_Version = sr.ReadLine().Trim();
							sr.Close();
						} catch {
							Compufit_Version = "Uknown";
						}
					}
					// The install date falls back to the creation time of version.txt, with
					// "Uknown" on failure.
					if (((empty(Compufit_Installation_Path) == false) && (empty(Compufit_Install_Date)) && (File.Exists(Compufit_Installation_Path + "version.txt")) == true)) {
						try {
							Compufit_Install_Date = File.GetCreationTime(Compufit_Installation_Path + "version.txt").ToString();
						} catch {
							Compufit_Install_Date = "Uknown";
						}
					}
					if ((!(empty(Compufit_Version)))) {
						Compufit_Window_Title = Compufit_Version;
					} else {
						Compufit_Window_Title = Compufit_Display_Name;
					}
				}
				if (((!(Index(add_rem[i].Name, "TALRELIO") < 0)))) {
					// Release parsing is the same as for Appraise: the text before the first dot,
					// or 0 when there is no dot or no number.
					int talrelio_release = 0;
					string talrelio_buffer = "";
					try {
						if ((Index(add_rem[i].Version, ".") >= 0)) {
							talrelio_buffer = add_rem[i].Version.Substring(0, Index(add_rem[i].Version, "."));
						}
						talrelio_release = int.Parse(talrelio_buffer);
					} catch {
						talrelio_release = 0;
					}
					// Releases below 3 go to Talrelio2, with a registry fallback for the path.
					// Release 3 goes to Talrelio3, with its version read from Talrelio.exe.
					// Release 4 and up fill neither.
					if (talrelio_release < 3) {
						Talrelio2_Display_Name = add_rem[i].Name;
						Talrelio2_Version = add_rem[i].Version;
						Talrelio2_Install_Date = add_rem[i].Install_Date;
						Talrelio2_Installation_Path = add_rem[i].Install_Location;
						if (empty(Talrelio2_Installation_Path)) {
							Talrelio2_Installation_Path = checkslash(readLMregkey("SOFTWARE\\GN CyveZo\\Solus", "ApplicationPath"));
						}
						Talrelio2_Access_To_Installation_Path = conv_to_string(accesstopath("TALRELIO2", Talrelio2_Installation_Path));
					}
					if ((talrelio_release >= 3) && (talrelio_release < 4)) {
						Talrelio3_Display_Name = add_rem[i].Name;
						Talrelio3_Version = add_rem[i].Version;
						Talrelio3_Installation_Path = checkslash(add_rem[i].Install_Location);
						Talrelio3_Install_Date = add_rem[i].Install_Date;
						if (empty(Talrelio3_Installation_Path) == false) {
							try {
								Talrelio3_Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Talrelio3_Installation_Path + "Talrelio.exe").FileVersion;
							} catch {
							}
						}
					}
				}
				// Smart Fit needs SMART in the name and FIT in the uppercased name; only the
				// listed data is stored.
				if (Index(add_rem[i].Name, "SMART") >= 0) {
					if (Index(add_rem[i].Name.ToUpper(), "FIT") >= 0) {
						Smart_Fit_Display_Name = add_rem[i].Name;
						Smart_Fit_Version = add_rem[i].Version;
						Smart_Fit_Installation_Path = checkslash(add_rem[i].Install_Location);
						Smart_Fit_Install_Date = add_rem[i].Install_Date;
					}
				}
				if (((!(Index(add_rem[i].Name, "BELLERA 1") < 0)))) {
					Bellera1_Display_Name = add_rem[i].Name;
					Bellera1_Version = add_rem[i].Version;
					Bellera1_Installation_Path = checkslash(add_rem[i].Install_Location);
					Bellera1_Install_Date = add_rem[i].Install_Date;
					// Bellera 1 takes its version from the FileVersion of Talrelio.exe in its own
					// folder; a failed read keeps the listed version.
					if (empty(Bellera1_Installation_Path) == false) {
						try {
							Bellera1_Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Bellera1_Installation_Path + "Talrelio.exe").FileVersion;
						} catch {
						}
					}
				}
				// ZalriVio and Aurical keep one record per matching entry. Access is left unset
				// when the entry has no location.
				if (Index(add_rem[i].Name, "ZALRIVIO") >= 0) {
					ZalriVio_Info x = new ZalriVio_Info();
					x.Diplay_Name = add_rem[i].Name;
					x.Version = add_rem[i].Version;
					x.Installation_Path = add_rem[i].Install_Location;
					if (empty(x.Installation_Path) == false) {
						x.Access_To_Installation_Path = conv_to_string(accesstopath("ZALRIVIO", x.Installation_Path));
					}
					x.Install_Date = add_rem[i].Install_Date;
					ZalriVio.Add(x);
				}
				if (Index(add_rem[i].Name, "AURICAL") >= 0) {
					Aurical_Info x = new Aurical_Info();
					x.Diplay_Name = add_rem[i].Name;
					x.Version = add_rem[i].Version;
					x.Installation_Path = add_rem[i].Install_Location;
					if (empty(x.Installation_Path) == false) {
						x.Access_To_Installation_Path = conv_to_string(accesstopath("AURICAL", x.Installation_Path));
					}
					x.Install_Date = add_rem[i].Install_Date;
					Aurical.Add(x);
				}
				// Antivirus entries are those whose name contains any of the listed terms, or
				// KASPERSKY. Each one is merged into antivir rather than always appended.
				if (((!((Index(add_rem[i].Name, "VIRUS") < 0) && (Index(add_rem[i].Name, "TREND MICRO OFFICESCAN") < 0) && (Index(add_rem[i].Name, "AVIRA") < 0) && (Index(add_rem[i].Name, "AVAST") < 0) && (Index(add_rem[i].Name, "AVG") < 0) && (Index(add_rem[i].Name, "ANTIVIR") < 0) && (Index(add_rem[i].Name, "MCAFEE") < 0) && (Index(add_rem[i].Name, "PANDA") < 0))) || ((Index(add_rem[i].Name, "KASPERSKY") >= 0)))) {
					software_category = "";
					Anti_Virus x = new Anti_Virus();
					// A stored record matches when its name contains this entry's uppercased name,
					// and more than one stored record can match. A matching record is replaced
					// wholesale when it lacks a version or path that this entry has.
					for (int j = 0; (j <= antivir.Count - 1); j++) {
						if ((Index(antivir[j].Name, add_rem[i].Name.ToUpper()) >= 0)) {
							software_category = "1";
							if ((((empty(antivir[j].Version)) && ((empty(add_rem[i].Version))) == false) || (((empty(antivir[j].Installation_path))) && ((empty(add_rem[i].Install_Location)) == false)))) {
								antivir[j].Name = add_rem[i].Name;
								antivir[j].Version = add_rem[i].Version;
								antivir[j].Installation_path = add_rem[i].Install_Location;
								antivir[j].Installation_date = add_rem[i].Install_Date;
							}
						}
					}
					// Only entries that matched no stored record are appended, so a repeated name
					// does not add a second record.
					if ((empty(software_category))) {
						x.Name = add_rem[i].Name;
						x.Version = add_rem[i].Version;
						x.Installation_path = add_rem[i].Install_Location;
						x.Installation_date = add_rem[i].Install_Date;
						antivir.Add(x);
					}
				}
				// Anti-malware entries are merged into antimal with the same contains-based
				// matching and the same append-when-unmatched rule as antivirus.
				if ((Index(add_rem[i].Name, "MALWARE") >= 0)) {
					software_category = "";
					Anti_Malware x = new Anti_Malware();
					for (int j = 0; (j <= antimal.Count - 1); j++) {
						if ((Index(antimal[j].Name, add_rem[i].Name.ToUpper()) >= 0)) {
							software_category = "1";
							if (((empty(antimal[j].Version) && empty(add_rem[i].Version) == false) || (empty(antimal[j].Installation_date) && empty(add_rem[i].Install_Location) == false))) {
								antimal[j].Name = add_rem[i].Name;
								antimal[j].Version = add_rem[i].Version;
								antimal[j].Installation_path = add_rem[i].Install_Location;
								antimal[j].Installation_date = add_rem[i].Install_Date;
							}
						}
					}
					if ((empty(software_category))) {
						x.Name = add_rem[i].Name;
						x.Version = add_rem[i].Version;
						x.Installation_path = add_rem[i].Install_Location;
						x.Installation_date = add_rem[i].Install_Date;
						antimal.Add(x);
					}
				}
				// For NOAHLink, the driver version comes from version.ini in the install folder,
				// not from the entry's own version.
				if ((Index(add_rem[i].Name, "NOAHLINK") == 0)) {
					NOAHLink_Installation_Path = checkslash(add_rem[i].Install_Location);
					if (empty(NOAHLink_Installation_Path) == false) {
						if (File.Exists(NOAHLink_Installation_Path + "version.ini") == true) {
							try {
								string text;
								using(var sr = new StreamReader(NOAHLink_Installation_Path + "version.ini")) {
									while ((text = sr.ReadLine()) != null) {
										// A line starting with VERSION= yields the text after
										// those 8 characters, so "VERSION=2.0.1" gives "2.0.1". A
										// later such line overwrites an earlier one, and the title
										// changes only for a non-empty value.
										if ((Index(text, "VERSION=") == 0)) {
											NOAHLink_Driver_Version = text.Substring(8);
											if ((empty(NOAHLink_Driver_Version) == false)) {
												NOAHLink_Window_Title = NOAHLink_Driver_Version;
											}
										}
									}
									sr.Close();
								}
							} catch {
							}
						}
					}
				}
				// For HI-PRO, the greatest version seen across entries is kept; the first
				// non-empty version is taken as is.
				if ((Index(add_rem[i].Name, "HI-PRO") == 0)) {
					if ((empty(add_rem[i].Version) == false)) {
						if ((empty(HIPRO_Driver_Version) == false)) {
							if ((empty(add_rem[i].Version) == false)) {
								try {
									// CompareTo is a culture-aware string comparison, not a
									// numeric one: "10.0" sorts below "9.0", so "9.0" would be
									// kept.
									if ((add_rem[i].Version.CompareTo(HIPRO_Driver_Version) > 0)) {
										HIPRO_Driver_Version = add_rem[i].Version;
									}
								} catch {
								}
							}
						} else {
							HIPRO_Driver_Version = add_rem[i].Version;
						}
					}
				}
			}					
		}
		/// <summary>
		/// Records the Privevex registry key, looking in the native view first and then under
		/// Wow6432Node. It then takes one of two paths. When NOAH installs were listed and the
		/// title does not start with "4.", it works from registry values; otherwise it reads the
		/// server from the business system XML settings. Last, it builds a NOAH entry from the
		/// engine fields if no install was listed.
		/// </summary>
		public void readnoahsettings()
		{
			if ((LMregkeyexist("Software\\Privevex") == true)) {
				NOAH_Registry_Key_Title = "HKEY_LM\\SOFTWARE\\PRIVEVEX";
				NOAH_Registry_Key = enumerateLMKeys("Software\\Privevex");
			} else {
				if (LMregkeyexist("Software\\Wow6432Node\\Privevex") == true) {
					NOAH_Registry_Key_Title = "HKEY_LM\\SOFTWARE\\Wow6432Node\\PRIVEVEX";
					NOAH_Registry_Key = enumerateLMKeys("Software\\Wow6432Node\\Privevex");
				}
			}
			// The & evaluates both sides. An empty NOAH list or a title starting with "4." sends
			// control to the XML-based branch below.
			if (Index(NOAH_Window_Title, "4.") != 0 & NOAH.Count > 0) {
				// The version is assembled from Major, Minor, Revision and Patchlvl, so 3, 7, 0
				// and 2 give "3.7.0 Patch 2". An empty part is skipped, so a missing Major with
				// Minor 7 gives ".7".
				string NOAH_Version = "";
				try {
					string NOAH_Major = readLMregkey("SOFTWARE\\PRIVEVEX\\INSTALLATIONINFO\\NOAH Engine", "Major");
					if (empty(NOAH_Major)) {
						NOAH_Major = "";
					} else {
						NOAH_Version = NOAH_Major;
					}
					string NOAH_Minor = readLMregkey("SOFTWARE\\PRIVEVEX\\INSTALLATIONINFO\\NOAH Engine", "Minor");
					if (empty(NOAH_Minor)) {
						NOAH_Minor = "";
					} else {
						NOAH_Version = NOAH_Version + "." + NOAH_Minor;
					}
					string NOAH_Revision = readLMregkey("SOFTWARE\\PRIVEVEX\\INSTALLATIONINFO\\NOAH Engine", "Revision");
					if (empty(NOAH_Revision)) {
						NOAH_Revision = "";
					} else {
						NOAH_Version = NOAH_Version + "." + NOAH_Revision;
					}
					string NOAH_Patch = readLMregkey("SOFTWARE\\PRIVEVEX\\INSTALLATIONINFO\\NOAH Engine", "Patchlvl");
					if (empty(NOAH_Patch)) {
						NOAH_Patch = "";
					} else {
						NOAH_Version = NOAH_Version + " " + "Patch" + " " + NOAH_Patch;
					}
				} catch {
				}
				// A built version replaces the title; if there is neither a title nor a built
				// version, the title becomes "-".
				if ((empty(NOAH_Version) == false)) {
					NOAH_Window_Title = NOAH_Version;
				}
				if ((empty(NOAH_Window_Title)) && (empty(NOAH_Version))) {
					NOAH_Window_Title = "-";
				}
				// The last-used profile name is matched against the ProfileName values to find its
				// number, and that number selects the ServerName and Path values.
				string NOAH_Profile_Name = readLMregkey("SOFTWARE\\PRIVEVEX\\Noah System\\Version 3.0\\Database", "LastUsedProfileName");
				if ((empty(NOAH_Profile_Name) == false)) {
					RegistryKey rk = Registry.LocalMachine;
					string NOAH_Registry_Database_Key = "";
					// The database key is looked for in the native view first and then under
					// Wow6432Node. If neither exists, an error is reported and no profile paths
					// are read.
					if (LMregkeyexist("SOFTWARE\\PRIVEVEX\\Noah System\\Version 3.0\\Database") == true) {
						NOAH_Registry_Database_Key = "SOFTWARE\\PRIVEVEX\\Noah System\\Version 3.0\\Database";
					} else {
						if (LMregkeyexist("SOFTWARE\\Wow6432Node\\PRIVEVEX\\Noah System\\Version 3.0\\Database") == true) {
							NOAH_Registry_Database_Key = "SOFTWARE\\Wow6432Node\\PRIVEVEX\\Noah System\\Version 3.0\\Database";
						}
					}
					if ((empty(NOAH_Registry_Database_Key) == false)) {
						string NOAH_Profile_Number = "";
						try {
							RegistryKey rk_hkculmsac = rk.OpenSubKey(NOAH_Registry_Database_Key);
							var keys = rk_hkculmsac.GetValueNames();
							foreach (var key in keys) {
								var test = key.ToString();
								var type_key = rk_hkculmsac.GetValueKind(key).ToString();
								var value = rk_hkculmsac.GetValue(key).ToString();
								// The value must equal the profile name, ignoring case, and its
								// name must start with PROFILENAME. The number is the text after
								// those 11 characters, so ProfileName2 gives "2", which reads
								// ServerName2 and Path2.
								if ((value.ToUpper() == NOAH_Profile_Name.ToUpper() && Index(test, "PROFILENAME") == 0)) {
									try {
										NOAH_Profile_Number = test.Substring(11, test.Length - 11);
									} catch {
										error("E", "NOAH", "Noah profile doesn't exist", "Please check your user account permission. If user account belongs to Administrators, registry might be corrupted.", "0", "NOAH", "");
									}
									if (empty(NOAH_Profile_Number) == false) {
										noahserverpath = readLMregkey("SOFTWARE\\PRIVEVEX\\Noah System\\Version 3.0\\Database", "ServerName" + NOAH_Profile_Number).Trim();
										noahprofiledbpath = readLMregkey("SOFTWARE\\PRIVEVEX\\Noah System\\Version 3.0\\Database", "Path" + NOAH_Profile_Number).Trim();
									}
								}
							}
						} catch {
							// Any exception while opening the key or reading its values ends the
							// loop and reports the key as missing.
							error("E", "SYSTEM", NOAH_Registry_Database_Key + " doesn't exist", "Please check your user account permission. If the current user account belongs to Administrators, registry might be corrupted.", "2", "OSPROPERTIES", "");
						}
					} else {
						error("E", "SYSTEM", "SOFTWARE\\PRIVEVEX\\Noah System\\Version 3.0\\Database & SOFTWARE\\Wow6432Node\\PRIVEVEX\\Noah System\\Version 3.0\\Database doesn't exist", "Please check your user account permission. If the current user account belongs to Administrators, registry might be corrupted.", "2", "OSPROPERTIES", "");
					}
				}
				// The install is NETWORK when a server name was found or the profile database path
				// starts with a backslash, as a UNC path does; otherwise it is NON NETWORK.
				if (empty(noahserverpath) == false || Index(noahprofiledbpath, "\\") == 0) {
					noahinstallationtype = "NETWORK";
				} else {
					noahinstallationtype = "NON NETWORK";
				}
				// For SQL-based versions without a profile path, the database path falls back to
				// the SQLPath setup value.
				if ((himsausesql == true && empty(noahprofiledbpath))) {
					noahdbpath = checkslash(readLMregkey("SOFTWARE\\Microsoft\\Microsoft SQL Server\\PRIVEVEX\\Setup", "SQLPath"));
				}
				if ((empty(noahdbpath) == false)) {
					accesstonoahdbpath = conv_to_string(accesstopath("NOAH", noahdbpath));
				}
				// The server is pinged only for network installs that have a server name.
				if ((empty(noahserverpath) == false && noahinstallationtype == "NETWORK")) {
					accesstonoahserver = ping(noahserverpath);
				}
			} else {
				// Each Profile element's ServerName is pinged in turn, and the last one sets
				// noahserverpath and the installation type. A server name containing the
				// uppercased computer name counts as local. A Profile without ServerName throws
				// and is reported as an unreadable file.
				if (empty(Program_Files_Path) == false) {
					if (File.Exists(Program_Files_Path + "PRIVEVEX\\NOAH\\BUSINESSSYSTEMSETTINGS.XML") == true) {
						try {
							XmlDocument doc = new XmlDocument();
							doc.Load(Program_Files_Path + "PRIVEVEX\\NOAH\\BUSINESSSYSTEMSETTINGS.XML");
							XmlNodeList nodes = doc.GetElementsByTagName("Profile");
							for (int i = 0; (i <= nodes.Count - 1); i++) {
								noahserverpath = nodes[i].Attributes["ServerName"].InnerText.ToString();
								if ((empty(noahserverpath) == false)) {
									accesstonoahserver = ping(noahserverpath);
									if ((!(Index(noahserverpath, Computer_Name.ToUpper()) < 0))) {
										noahinstallationtype = "NON NETWORK";
									} else {
										noahinstallationtype = "NETWORK";
									}
								}
							}
						} catch {
							error("E", "SYSTEM", "Can't read the file : " + Program_Files_Path + "PRIVEVEX\\NOAH\\BUSINESSSYSTEMSETTINGS.XML", "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "2", "OSPROPERTIES", "");
						}
					}
				}
			}
			// When the scan found only the engine, a NOAH entry is built from the engine fields,
			// with the same SQL check and TargetDir fallback as the scan. The office system is
			// then marked installed, and its display name becomes the window title.
			if ((NOAH.Count == 0 & empty(NOAH_Engine_Display_Name) == false)) {
				NOAH_Info x = new NOAH_Info();
				x.Diplay_Name = NOAH_Engine_Display_Name;
				x.Version = NOAH_Engine_Version;
				if (x.Version.Contains("3.5") == false) {
					if (x.Version.Contains("3.1") == false) {
						if (x.Version.Contains("3.0") == false) {
							himsausesql = true;
						}
					}
				}
				x.Install_Date = NOAH_Engine_Install_Date;
				x.Installation_Path = NOAH_Engine_Installation_Path;
				if (empty(x.Installation_Path)) {
					x.Installation_Path = checkslash(readLMregkey("SOFTWARE\\PRIVEVEX\\Noah System\\Version 3.0\\InstallationInfo", "TargetDir"));
				}
				// With no path at all, access is stored as the text "False" instead of checking an
				// empty path.
				if (empty(x.Installation_Path)) {
					x.Installation_Path = "";
					x.Access_To_Installation_Path = System.Convert.ToString(false);
				} else {
					x.Access_To_Installation_Path = conv_to_string(accesstopath("NOAH", x.Installation_Path));
				}
				noahofficesysteminstalled = true;
				NOAH_Window_Title = NOAH_Office_System_Display_Name;
				NOAH.Add(x);
			}
		}
		}
}
