/*
 * Builds the HTML text of a system-report page, one section per product, device driver or hardware
 * area. Each section method passes writewindowtitle a heading, a label, a summary value, an
 * upper-case section id and a body built by a matching content method. Content methods join
 * sub-sections made by writesmalltitle or writesmalltitlewithbuttons. Most skip their sub-sections
 * when the section's title field is empty. The innermost writers join line_2col rows or literal
 * table markup built from Form1 fields and lists that are read at call time, so those fields must
 * already hold their values. One method, writeProcessorMonitorcontent, also changes shared state
 * by padding Proc_busy.
 */
#region "usings and init"
using System;
using System.Management;
using System.IO;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Linq;
using System.Management.Instrumentation;
#endregion

namespace WindowsFormsApplication1
{
    public partial class Form1 : Form
    {

    #region "Inventory tables"

        /// <summary>
        /// Adds one line_2col row for each entry of Solus_Pro_Market_Pref, in list order, with ID
        /// as the first column and Value as the second. An empty list returns the empty string; the
        /// Count check only skips a loop that would run zero times anyway.
        /// </summary>
        private string writeSPROMarketpref()
        {
            string ctrl = "";  
            if(Solus_Pro_Market_Pref.Count>0)
            {
                for(int i=0;i<Solus_Pro_Market_Pref.Count;i++)
                {
                    ctrl = ctrl + line_2col(Solus_Pro_Market_Pref[i].ID,Solus_Pro_Market_Pref[i].Value);    
                }
            }
            
            return ctrl;
        }
        // SOLUS MAX window
        private string writeSolusMaxtable()
        {
            
                // The content is built first and passed as the last argument, so writewindowtitle
                // always receives a string, possibly an empty one. Solus_Max_Window_Title is used
                // as the value shown after the "Installed version:" label.
                string ctrl = writewindowtitle("Obrirex Solus Max", "Installed version:",
                Solus_Max_Window_Title, "SOLUSMAX", "", writeSolusMaxtablecontent());

                return ctrl;
            
        }
        /// <summary>
        /// Builds the section body as a chain of sub-sections in a fixed order: general
        /// information, patches, user, machine and market preferences, PIN code, then the log file,
        /// whose heading is the log location text. Each heading except the first and the last two
        /// shows its list's Count in brackets, for example "Patches [3]" for three entries.
        /// </summary>
        private string writeSolusMaxtablecontent()
        {
            string ctrl = "";

            // When empty(Solus_Max_Window_Title) is true, none of the sub-sections is built and
            // the caller gets the empty string.
            if (!empty(Solus_Max_Window_Title))
            {
                // GENERAL INFORMATION
                ctrl = ctrl + writesmalltitle("General Information", writeSolusMaxgeneralinfo());

                // PATCH INFORMATION
                ctrl = ctrl + writesmalltitle("Patches [" + Solus_Max_Patch.Count + "]",
                        writeSolusMaxpatches());

                // USER PREFERENCES INFORMATION
                ctrl = ctrl +
                       writesmalltitlewithbuttons("", "User Preferences [" + Solus_Max_User_Pref.Count.ToString() + "]",
                            "SMAXUSERPREF", "", writeSMAXUserpref());


                 // MACHINE PREFERENCES INFORMATION
                ctrl = ctrl +
                       writesmalltitlewithbuttons("", "Machine Preferences [" + Solus_Max_Machine_Pref.Count.ToString() + "]",
                            "SMAXMACHINEPREF", "", writeSMAXMachinepref());

                 // MARKET PREFERENCES INFORMATION
                ctrl = ctrl +
                       writesmalltitlewithbuttons("", "Market Preferences [" + Solus_Max_Market_Pref.Count.ToString() + "]",
                            "SMAXMARKETPREF", "", writeSMAXMarketpref());
                            
                // PRIVATE LABEL CODES
                ctrl = ctrl +
                        writesmalltitlewithbuttons("", "PIN Code", "SMAXPINCODE", "CPH", writeSMAXprivatelabel());

                // LOG FILE
                ctrl = ctrl + writesmalltitlewithbuttons("", Solus_Max_Log_File_Location, "SMAXLOGFILE", "",
                        Solus_Max_Log_File);


            }

            // Every step only appends, so the result is either empty or the whole chain, never
            // part of it.
            return ctrl;
        }

        // GENERAL INFORMATION
        private string writeSolusMaxgeneralinfo()
        {
            // The first row replaces the empty start value instead of appending to it. Six
            // label/value rows follow, each value copied from its field with no check for empty
            // text.
            string ctrl = "";

            // Display Name
            ctrl = line_2col("Display name :", Solus_Max_Display_Name);
            // Version
            ctrl = ctrl + line_2col("Version :", Solus_Max_Version);
            // Installation Path
            ctrl = ctrl + line_2col("Installation Path :", Solus_Max_Installation_Path);
            // Access to Installation Path
            ctrl = ctrl + line_2col("Access to Installation Path :", Solus_Max_Access_To_Installation_Path);
            // Install Date
            ctrl = ctrl + line_2col("Install Date :", Solus_Max_Install_Date);
            // Market
            ctrl = ctrl + line_2col("Market :", Solus_Max_Market);

            return ctrl;
        }

        // PATCHES INFORMATION
        private string writeSolusMaxpatches()
        {
            // Each patch gives two rows, its date and then its name, so n patches give 2n rows;
            // two patches give date, name, date, name.
            string ctrl = "";

            for (int i = 0; i < Solus_Max_Patch.Count; i++)
            {
                ctrl = ctrl + line_2col("Install date:", Solus_Max_Patch[i].Date) +
                              line_2col("Patch name: ", Solus_Max_Patch[i].Name);
            }
            return ctrl;
        }



        /// <summary>
        /// Writes a header row with "Family" and "Model" column titles, followed by e, and then one
        /// line_2col row per Solus_Max_Comercial_HI entry.
        /// </summary>
        private string writeSMAXcomercialHI()
        {
            string ctrl = "";
            // This Count check does matter, unlike in the plain preference writers, because it
            // also removes the header row; an empty list returns "" rather than a lone header.
            if (Solus_Max_Comercial_HI.Count > 0)
            {
                ctrl = "<tr class=h_l>" +
                              "<td class=l_l>Family</td>" +
                              "<td class=l_r>Model</td>" +
                              "</tr>" + e;
                for (int i = 0; i < Solus_Max_Comercial_HI.Count; i++)
                {
                    ctrl = ctrl + line_2col(Solus_Max_Comercial_HI[i].ID,
                                  Solus_Max_Comercial_HI[i].Value);
                }
            }
            return ctrl;
        }

        /// <summary>
        /// Same layout as writeSMAXcomercialHI but reads Solus_Max_Customized_HI: a Family/Model
        /// header plus one row per entry, or "" when the list is empty.
        /// </summary>
        private string writeSMAXcustomizedHI()
        {
            string ctrl = "";
            if (Solus_Max_Customized_HI.Count > 0)
            {
                ctrl = "<tr class=h_l>" +
                              "<td class=l_l>Family</td>" +
                              "<td class=l_r>Model</td>" +
                              "</tr>" + e;
                for (int i = 0; i < Solus_Max_Customized_HI.Count; i++)
                {
                    ctrl = ctrl + line_2col(Solus_Max_Customized_HI[i].ID,
                                  Solus_Max_Customized_HI[i].Value);
                }
            }
            return ctrl;
        }

        /// <summary>
        /// Gives the rows shown under the "PIN Code" sub-section of writeSolusMaxtablecontent, one
        /// ID/Value pair per Solus_Max_Priv_Label entry; there is no count in that heading.
        /// </summary>
        private string writeSMAXprivatelabel()
        {
            string ctrl = "";
            
            if (Solus_Max_Priv_Label.Count > 0)
            {
                for (int i = 0; i < Solus_Max_Priv_Label.Count; i++)
                {
                   ctrl = ctrl + line_2col(Solus_Max_Priv_Label[i].ID,
                              Solus_Max_Priv_Label[i].Value);
                }
            }

            return ctrl;
        }

        /// <summary>
        /// Gives the rows under "User Preferences [n]", where n is the Count of the same
        /// Solus_Max_User_Pref list walked here, so the heading and the row count agree.
        /// </summary>
        private string writeSMAXUserpref()
        {
            string ctrl = "";
            if (Solus_Max_User_Pref.Count > 0)
            {
                for (int i = 0; i < Solus_Max_User_Pref.Count; i++)
                {
                    ctrl = ctrl + line_2col(Solus_Max_User_Pref[i].ID, Solus_Max_User_Pref[i].Value);
                }
            }
            return ctrl;
        }

        /// <summary>
        /// Gives the "Machine Preferences [n]" rows, one line_2col row per Solus_Max_Machine_Pref
        /// entry; an empty list returns "".
        /// </summary>
        private string writeSMAXMachinepref()
        {
            string ctrl = "";
            if (Solus_Max_Machine_Pref.Count > 0)
            {
                for (int i = 0; i < Solus_Max_Machine_Pref.Count; i++)
                {
                    ctrl = ctrl + line_2col(Solus_Max_Machine_Pref[i].ID, Solus_Max_Machine_Pref[i].Value);
                }
            }
            return ctrl;
        }
        
        /// <summary>
        /// Gives the "Market Preferences [n]" rows from Solus_Max_Market_Pref, in list order.
        /// </summary>
        private string writeSMAXMarketpref()
        {
            string ctrl = "";  
            if(Solus_Max_Market_Pref.Count>0)
            {
                for(int i=0;i<Solus_Max_Market_Pref.Count;i++)
                {
                    ctrl = ctrl + line_2col(Solus_Max_Market_Pref[i].ID,Solus_Max_Market_Pref[i].Value);    
                }
            }
            
            return ctrl;
        }
        
        // CompuFit window
        private string writeCompuFittable()
        {
            // Same pattern as the other product sections, with Compufit_Window_Title as the
            // summary value and the id "COMPUFIT".
            string ctrl = writewindowtitle("Fenvora CompuFit", "Installed version:",
                Compufit_Window_Title, "COMPUFIT", "", writeCompuFittablecontent());

            return ctrl;
        }
        /// <summary>
        /// This body has a single sub-section, general information, which is left out when
        /// Compufit_Window_Title is empty.
        /// </summary>
        private string writeCompuFittablecontent()
        {
            string ctrl = "";

            if (!empty(Compufit_Window_Title))
            {
                // GENERAL INFORMATION
                ctrl = ctrl + writesmalltitle("General Information", writeCompuFitgeneralinfo());
            }

            return ctrl;
        }
        // GENERAL INFORMATION
        private string writeCompuFitgeneralinfo()
        {
            // Five rows: display name, version, installation path, access result and install date.
            // This block has no market row.
            string ctrl = "";

            // Display Name
            ctrl = line_2col("Display name :", Compufit_Display_Name);
            // Version
            ctrl = ctrl + line_2col("Version :", Compufit_Version);
            // Installation Path
            ctrl = ctrl + line_2col("Installation Path :", Compufit_Installation_Path);
            // Access to Installation Path
            ctrl = ctrl + line_2col("Access to Installation Path :", Compufit_Access_To_Installation_Path);
            // Install Date
            ctrl = ctrl + line_2col("Install Date :", Compufit_Install_Date);
            return ctrl;
        }

        // APPRAISE window
        private string writeappraise1table()
        {
            // Uses Appraise1_Window_Title as the summary and "APPRAISE1" as the id; the body comes
            // from writeappraise1tablecontent.
            string ctrl = writewindowtitle("Fenvora Appraise 1", "Installed version:",
                Appraise1_Window_Title, "APPRAISE1", "", writeappraise1tablecontent());

            return ctrl;
        }
        /// <summary>
        /// This is the one product body whose guard is inverted, so it has content in both cases.
        /// </summary>
        private string writeappraise1tablecontent()
        {
            string ctrl = "";

            // With an empty title the body is not empty: one sub-section reports
            // Appraise1_Access_To_Install_Log, so that result still shows. A non-empty title
            // instead gives the full chain of general information, preferences, patches, PIN code,
            // log file and registry keys.
            if (empty(Appraise1_Window_Title))
            {
                // The doubled backslash in the C# literal gives a single backslash in the label
                // text.
                ctrl = ctrl + writesmalltitle("Access to Installation Log File", line_2col("Access to c:\\AppraiseInstall.log :",
                                               Appraise1_Access_To_Install_Log));
                
            }
            else
            {
                // GENERAL INFORMATION
                ctrl = ctrl + writesmalltitle("General Information", writeappraise1generalinfo());

                // PREFERENCES INFORMATION
                ctrl = ctrl + writesmalltitle("Preferences", writeappraise1preferences());

                // PATCH INFORMATION
                ctrl = ctrl + writesmalltitle("Patches [" + Appraise1_Patch.Count + "]",
                        writeappraise1patches());

                // PIN CODES
                ctrl = ctrl + writesmalltitlewithbuttons("", "PIN Code", "AP1PINCODE", "CPH", Appraise1_PIN_Code);

                // LOG FILE
                ctrl = ctrl + writesmalltitlewithbuttons("", Appraise1_Log_File_Location, "AP1LOGFILE", "", Appraise1_Log_File);
                
                // REGISTRY KEYS
                ctrl = ctrl + writesmalltitlewithbuttons("import 'SOFTWARE\\FENVORA\\SOLUS'", "Registry " + Appraise1_Registry_Keys_Title, "AP1REGISTRY", "", Appraise1_Registry_Keys);

                
            }
            // Both branches append to the same empty string, so exactly one branch's output is
            // returned.
            return ctrl;
        }

        // GENERAL INFORMATION
        private string writeappraise1generalinfo()
        {
            // Ten rows in display order. Besides the usual identity and path rows, this block adds
            // the release date, a key value, the standalone database path with its access result,
            // and the install-log access result.
            string ctrl = "";

            // Display Name
            ctrl = line_2col("Display name :", Appraise1_Display_Name);
            // Version
            ctrl = ctrl + line_2col("Version :", Appraise1_Version);
            // Release date
            ctrl = ctrl + line_2col("Release date :", Appraise1_Release_Date);
            // Install Date
            ctrl = ctrl + line_2col("Install Date :", Appraise1_Install_Date);
            // Installation Path
            ctrl = ctrl + line_2col("Installation Path :", Appraise1_Installation_Path);
            // Access to Installation Path
            ctrl = ctrl + line_2col("Access to Installation Path :", Appraise1_Access_To_Installation_Path);
            // Sleipner Key
            ctrl = ctrl + line_2col("Sleipner key :", Appraise1_Sleipner_Key);
            // Market
            ctrl = ctrl + line_2col("Market :", Appraise1_Market);


            // Standalone DataBase Path
            ctrl = ctrl + line_2col("Standalone Database Path :", Appraise1_Standalone_Database_Path);
            // Access to Standalone Database Path
            ctrl = ctrl + line_2col("Access to Standalone Database :", Access_To_Appraise1_Standalone_Database_Path);

            // Access to Install Log
            ctrl = ctrl + line_2col("Access to c:\\SolusInstall.log :", Appraise1_Access_To_Install_Log);


            return ctrl;
        }

        // PREFERENCES INFORMATION

        private string writeappraise1preferences()
        {
            string ctrl = "";

            // Adds the Appraise1_Pref entries first, in list order.
            for (int i = 0; i < Appraise1_Pref.Count; i++)
            {
                ctrl = ctrl + line_2col(Appraise1_Pref[i].ID, Appraise1_Pref[i].Value );
            }
            
            // Programming Interface
            ctrl = ctrl + line_2col("Programming Interface :", Appraise1_Programming_Interface);
            return ctrl;
        }


        // PATCHES INFORMATION
        private string writeappraise1patches()
        {
            string ctrl = "";

            // One row per patch, with a fixed label and only the entry's Value. This differs from
            // the other patch writers, which read Date and Name and give two rows per patch.
            for (int i = 0; i < Appraise1_Patch.Count; i++)
            {
                ctrl = ctrl + line_2col("Patch Name :", Appraise1_Patch[i].Value);
            }
            return ctrl;
        }


        
        // Appraise window 2
        private string writeAppraise2table()
        {
            // Same structure as the writeSolusMaxtable section, using the Appraise2 fields and the
            // id "APPRAISE2".
            string ctrl = writewindowtitle("Fenvora Appraise 2", "Installed version:",
                Appraise2_Window_Title, "APPRAISE2", "", writeAppraise2tablecontent());

            return ctrl;
        }
        private string writeAppraise2tablecontent()
        {
            string ctrl = "";

            // An empty Appraise2_Window_Title skips every sub-section. Otherwise the order is
            // general information, patches, user, machine and market preferences, PIN code and log
            // file, with each preference heading showing its list's Count.
            if (!empty(Appraise2_Window_Title))
            {

                // GENERAL INFORMATION
                ctrl = ctrl + writesmalltitle("General Information", writeappraise2generalinfo());



                // PATCH INFORMATION
                ctrl = ctrl + writesmalltitle("Patches [" + Appraise2_Patch.Count + "]",
                        writeappraise2patches());

                // USER PREFERENCES INFORMATION
                ctrl = ctrl +
                       writesmalltitlewithbuttons("", "User Preferences [" + Appraise2_User_Pref.Count.ToString() + "]",
                            "AP2USERPREF", "", writeAP2Userpref());


                // MACHINE PREFERENCES INFORMATION
                ctrl = ctrl +
                       writesmalltitlewithbuttons("", "Machine Preferences [" + Appraise2_Machine_Pref.Count.ToString() + "]",
                            "AP2MACHINEPREF", "", writeAP2Machinepref());

                 // MARKET PREFERENCES INFORMATION
                ctrl = ctrl +
                       writesmalltitlewithbuttons("", "Market Preferences [" + Appraise2_Market_Pref.Count.ToString() + "]",
                            "AP2MARKETPREF", "", writeAP2Marketpref());
                            
                
                // PRIVATE LABEL CODES
                ctrl = ctrl +
                        writesmalltitlewithbuttons("", "PIN Code", "AP2PINCODE", "CPH", writeAP2privatelabel());

                // LOG FILE
                ctrl = ctrl + writesmalltitlewithbuttons("", Appraise2_Log_File_Location, "AP2LOGFILE", "",
                        Appraise2_Log_File);


            }

            return ctrl;
        }

        // GENERAL INFORMATION
        private string writeappraise2generalinfo()
        {
            // Six rows copied directly from the Appraise2 fields; the first assignment replaces
            // the empty start value.
            string ctrl = "";

            // Display Name
            ctrl = line_2col("Display name :", Appraise2_Display_Name);
            // Version
            ctrl = ctrl + line_2col("Version :", Appraise2_Version);
            // Installation Path
            ctrl = ctrl + line_2col("Installation Path :", Appraise2_Installation_Path);
            // Access to Installation Path
            ctrl = ctrl + line_2col("Access to Installation Path :", Appraise2_Access_To_Installation_Path);
            // Install Date
            ctrl = ctrl + line_2col("Install Date :", Appraise2_Install_Date);
            // Market
            ctrl = ctrl + line_2col("Market :", Appraise2_Market);

            return ctrl;
        }

        // PATCHES INFORMATION
        private string writeappraise2patches()
        {
            string ctrl = "";

            // Two rows per patch, date before name; an empty Appraise2_Patch list returns "".
            for (int i = 0; i < Appraise2_Patch.Count; i++)
            {
                ctrl = ctrl + line_2col("Install date:", Appraise2_Patch[i].Date) +
                              line_2col("Patch name: ", Appraise2_Patch[i].Name);
            }
            return ctrl;
        }



        /// <summary>
        /// A header row with "Family" and "Model" plus one row per Appraise2_Comercial_HI entry; no
        /// header is written for an empty list.
        /// </summary>
        private string writeAP2comercialHI()
        {
            string ctrl = "";
            if (Appraise2_Comercial_HI.Count > 0)
            {
                ctrl = "<tr class=h_l>" +
                              "<td class=l_l>Family</td>" +
                              "<td class=l_r>Model</td>" +
                              "</tr>" + e;
                for (int i = 0; i < Appraise2_Comercial_HI.Count; i++)
                {
                    ctrl = ctrl + line_2col(Appraise2_Comercial_HI[i].ID,
                                  Appraise2_Comercial_HI[i].Value);
                }
            }
            return ctrl;
        }

        /// <summary>
        /// Unlike its siblings, this appends the header to ctrl instead of assigning it. Because
        /// ctrl is still "" at that point, the result is the same.
        /// </summary>
        private string writeAP2customizedHI()
        {
            string ctrl = "";
            if (Appraise2_Customized_HI.Count > 0)
            {
                ctrl = ctrl + "<tr class=h_l>" +
                              "<td class=l_l>Family</td>" +
                              "<td class=l_r>Model</td>" +
                              "</tr>" + e;
                for (int i = 0; i < Appraise2_Customized_HI.Count; i++)
                {
                    ctrl = ctrl + line_2col(Appraise2_Customized_HI[i].ID,
                                  Appraise2_Customized_HI[i].Value);
                }
            }
            return ctrl;
        }

        /// <summary>
        /// Rows for the "PIN Code" sub-section, one ID/Value pair per Appraise2_Priv_Label entry.
        /// </summary>
        private string writeAP2privatelabel()
        {
            string ctrl = "";
            
            if (Appraise2_Priv_Label.Count > 0)
            {
                for (int i = 0; i < Appraise2_Priv_Label.Count; i++)
                {
                   ctrl = ctrl + line_2col(Appraise2_Priv_Label[i].ID,
                              Appraise2_Priv_Label[i].Value);
                }
            }

            return ctrl;
        }

        /// <summary>
        /// Rows behind "User Preferences [n]", where n is Appraise2_User_Pref.Count.
        /// </summary>
        private string writeAP2Userpref()
        {
            string ctrl = "";
            if (Appraise2_User_Pref.Count > 0)
            {
                for (int i = 0; i < Appraise2_User_Pref.Count; i++)
                {
                    ctrl = ctrl + line_2col(Appraise2_User_Pref[i].ID, Appraise2_User_Pref[i].Value);
                }
            }
            return ctrl;
        }

        /// <summary>
        /// Rows behind "Machine Preferences [n]", one per Appraise2_Machine_Pref entry.
        /// </summary>
        private string writeAP2Machinepref()
        {
            string ctrl = "";
            if (Appraise2_Machine_Pref.Count > 0)
            {
                for (int i = 0; i < Appraise2_Machine_Pref.Count; i++)
                {
                    ctrl = ctrl + line_2col(Appraise2_Machine_Pref[i].ID, Appraise2_Machine_Pref[i].Value);
                }
            }
            return ctrl;
        }
        
        /// <summary>
        /// Rows behind "Market Preferences [n]", one per Appraise2_Market_Pref entry, in list
        /// order.
        /// </summary>
        private string writeAP2Marketpref()
        {
            string ctrl = "";  
            if(Appraise2_Market_Pref.Count>0)
            {
                for(int i=0;i<Appraise2_Market_Pref.Count;i++)
                {
                    ctrl = ctrl + line_2col(Appraise2_Market_Pref[i].ID,Appraise2_Market_Pref[i].Value);    
                }
            }
            
            return ctrl;
        }

        // Bellera 1 window
        private string writeBellera1table()
        {
            // Same pattern as the other product sections, with Bellera1_Window_Title as the
            // summary and "BELLERA1" as the id.
            string ctrl = writewindowtitle("Danavox Bellera 1", "Installed version:",
                Bellera1_Window_Title, "BELLERA1", "", writeBellera1tablecontent());

            return ctrl;
        }
        private string writeBellera1tablecontent()
        {
            string ctrl = "";

            // Builds nothing when Bellera1_Window_Title is empty. Otherwise the sub-sections
            // follow the same order as the Appraise2 body, each one fed by its own Bellera1 list
            // or field.
            if (!empty(Bellera1_Window_Title))
            {

                // GENERAL INFORMATION
                ctrl = ctrl + writesmalltitle("General Information", writeBellera1generalinfo());



                // PATCH INFORMATION
                ctrl = ctrl + writesmalltitle("Patches [" + Bellera1_Patch.Count + "]",
                        writeBellera1patches());

                // USER PREFERENCES INFORMATION
                ctrl = ctrl +
                       writesmalltitlewithbuttons("", "User Preferences [" + Bellera1_User_Pref.Count.ToString() + "]",
                            "BELLERA1USERPREF", "", writeBellera1Userpref());


                // MACHINE PREFERENCES INFORMATION
                ctrl = ctrl +
                       writesmalltitlewithbuttons("", "Machine Preferences [" + Bellera1_Machine_Pref.Count.ToString() + "]",
                            "BELLERA1MACHINEPREF", "", writeBellera1Machinepref());

                 // MARKET PREFERENCES INFORMATION
                ctrl = ctrl +
                       writesmalltitlewithbuttons("", "Market Preferences [" + Bellera1_Market_Pref.Count.ToString() + "]",
                            "BELLERA1MARKETPREF", "", writeBellera1Marketpref());
                            
                
                // PRIVATE LABEL CODES
                ctrl = ctrl +
                        writesmalltitlewithbuttons("", "PIN Code", "A3PINCODE", "CPH", writeBellera1privatelabel());

                // LOG FILE
                ctrl = ctrl + writesmalltitlewithbuttons("", Bellera1_Log_File_Location, "BELLERA1LOGFILE", "",
                        Bellera1_Log_File);


            }

            return ctrl;
        }

        // GENERAL INFORMATION
        private string writeBellera1generalinfo()
        {
            // Seven rows: the six shared by the other product blocks plus a media type row at the
            // end.
            string ctrl = "";

            // Display Name
            ctrl = line_2col("Display name :", Bellera1_Display_Name);
            // Version
            ctrl = ctrl + line_2col("Version :", Bellera1_Version);
            // Installation Path
            ctrl = ctrl + line_2col("Installation Path :", Bellera1_Installation_Path);
            // Access to Installation Path
            ctrl = ctrl + line_2col("Access to Installation Path :", Bellera1_Access_To_Installation_Path);
            // Install Date
            ctrl = ctrl + line_2col("Install Date :", Bellera1_Install_Date);
            // Market
            ctrl = ctrl + line_2col("Market :", Bellera1_Market);
            // Media Type
            ctrl = ctrl + line_2col("Media Type :", Bellera1_Media_Type);

            return ctrl;
        }

        // PATCHES INFORMATION
        private string writeBellera1patches()
        {
            string ctrl = "";

            // Two rows per patch, install date then name.
            for (int i = 0; i < Bellera1_Patch.Count; i++)
            {
                ctrl = ctrl + line_2col("Install date:", Bellera1_Patch[i].Date) +
                              line_2col("Patch name: ", Bellera1_Patch[i].Name);
            }
            return ctrl;
        }



        /// <summary>
        /// A Family/Model header plus one row per Bellera1_Comercial_HI entry, or "" when there are
        /// none.
        /// </summary>
        private string writeBellera1comercialHI()
        {
            string ctrl = "";
            if (Bellera1_Comercial_HI.Count > 0)
            {
                ctrl = "<tr class=h_l>" +
                              "<td class=l_l>Family</td>" +
                              "<td class=l_r>Model</td>" +
                              "</tr>" + e;
                for (int i = 0; i < Bellera1_Comercial_HI.Count; i++)
                {
                    ctrl = ctrl + line_2col(Bellera1_Comercial_HI[i].ID,
                                  Bellera1_Comercial_HI[i].Value);
                }
            }
            return ctrl;
        }

        /// <summary>
        /// The same layout for Bellera1_Customized_HI; the header appears only when at least one
        /// entry exists.
        /// </summary>
        private string writeBellera1customizedHI()
        {
            string ctrl = "";
            if (Bellera1_Customized_HI.Count > 0)
            {
                ctrl = "<tr class=h_l>" +
                              "<td class=l_l>Family</td>" +
                              "<td class=l_r>Model</td>" +
                              "</tr>" + e;
                for (int i = 0; i < Bellera1_Customized_HI.Count; i++)
                {
                    ctrl = ctrl + line_2col(Bellera1_Customized_HI[i].ID,
                                  Bellera1_Customized_HI[i].Value);
                }
            }
            return ctrl;
        }

        /// <summary>
        /// Rows for the Bellera1 "PIN Code" sub-section, one per Bellera1_Priv_Label entry.
        /// </summary>
        private string writeBellera1privatelabel()
        {
            string ctrl = "";
            
            if (Bellera1_Priv_Label.Count > 0)
            {
                for (int i = 0; i < Bellera1_Priv_Label.Count; i++)
                {
                   ctrl = ctrl + line_2col(Bellera1_Priv_Label[i].ID,
                              Bellera1_Priv_Label[i].Value);
                }
            }

            return ctrl;
        }

        /// <summary>
        /// Rows behind "User Preferences [n]", n being Bellera1_User_Pref.Count.
        /// </summary>
        private string writeBellera1Userpref()
        {
            string ctrl = "";
            if (Bellera1_User_Pref.Count > 0)
            {
                for (int i = 0; i < Bellera1_User_Pref.Count; i++)
                {
                    ctrl = ctrl + line_2col(Bellera1_User_Pref[i].ID, Bellera1_User_Pref[i].Value);
                }
            }
            return ctrl;
        }

        /// <summary>
        /// Rows behind "Machine Preferences [n]", one per Bellera1_Machine_Pref entry.
        /// </summary>
        private string writeBellera1Machinepref()
        {
            string ctrl = "";
            if (Bellera1_Machine_Pref.Count > 0)
            {
                for (int i = 0; i < Bellera1_Machine_Pref.Count; i++)
                {
                    ctrl = ctrl + line_2col(Bellera1_Machine_Pref[i].ID, Bellera1_Machine_Pref[i].Value);
                }
            }
            return ctrl;
        }
        
        /// <summary>
        /// Rows behind "Market Preferences [n]", one per Bellera1_Market_Pref entry.
        /// </summary>
        private string writeBellera1Marketpref()
        {
            string ctrl = "";  
            if(Bellera1_Market_Pref.Count>0)
            {
                for(int i=0;i<Bellera1_Market_Pref.Count;i++)
                {
                    ctrl = ctrl + line_2col(Bellera1_Market_Pref[i].ID,Bellera1_Market_Pref[i].Value);    
                }
            }
            
            return ctrl;
        }



        // Speedlink window
        private string writeSpeedlinktable()
        {
            // The driver sections use the label "Installed driver :" in place of a version label,
            // with the driver's title field as the summary value.
            string ctrl = writewindowtitle("Speedlink", "Installed driver :",
                           Speedlink_Window_Title, "SPEEDLINK_SETTINGS", "", writeSpeedlinktablecontent());

            return ctrl;
        }
        private string writeSpeedlinktablecontent()
        {
            string ctrl = "";

            // The whole body is one sub-section whose heading and content are both taken from
            // fields, Speedlink_Test_Result_Title and Speedlink_Test_Result, with no further
            // formatting here.
            if (!empty(Speedlink_Window_Title))
            {
                ctrl = ctrl + writesmalltitle(Speedlink_Test_Result_Title, Speedlink_Test_Result);
            }
             

            return ctrl;
        }



        // Airlink window
        private string writeAirlinktable()
        {
            // Same shape as the Speedlink section, reading the Airlink fields and using the id
            // "AIRLINK_SETTINGS".
            string ctrl = writewindowtitle("Airlink", "Installed driver :",
                           Airlink_Window_Title, "AIRLINK_SETTINGS", "", writeAirlinktablecontent());

            return ctrl;
        }
        private string writeAirlinktablecontent()
        {
            string ctrl = "";

            // An empty Airlink_Window_Title gives an empty body; otherwise the stored test result
            // is shown under its stored heading.
            if (!empty(Airlink_Window_Title))
            {
                ctrl = ctrl + writesmalltitle(Airlink_Test_Result_Title, Airlink_Test_Result);
            }

            return ctrl;
        }
        
        // Noahlink Wireless window
        private string writeNoahlink_Wirelesstable()
        {
            // Same shape again for the wireless link, id "NOAHLINK_WIRELESS_SETTINGS".
            string ctrl = writewindowtitle("Noahlink Wireless", "Installed driver :",
                           Noahlink_Wireless_Window_Title, "NOAHLINK_WIRELESS_SETTINGS", "", writeNoahlink_Wirelesstablecontent());

            return ctrl;
        }
        private string writeNoahlink_Wirelesstablecontent()
        {
            string ctrl = "";

            // The test result sub-section appears only when Noahlink_Wireless_Window_Title is
            // non-empty.
            if (!empty(Noahlink_Wireless_Window_Title))
            {
                ctrl = ctrl + writesmalltitle(Noahlink_Wireless_Test_Result_Title, Noahlink_Wireless_Test_Result);
            }

            return ctrl;
        }


        



        // HI-PRO window
        private string writeHIPROtable()
        {
            // Section for the HI-PRO driver; its body holds two file sub-sections rather than a
            // test result.
            string ctrl = writewindowtitle("HI-PRO", "Installed driver :",
                           HIPRO_Window_Title, "HIPRO_SETTINGS", "", writeHIPROtablecontent());

            return ctrl;
        }
        private string writeHIPROtablecontent()
        {
            string ctrl = "";

            if (!empty(HIPRO_Window_Title))
            {
                // Two button sub-sections, each with its own id, show the two ini file texts. The
                // headings come from the *_Title fields, so they can differ between runs.
                ctrl = ctrl + writesmalltitlewithbuttons("", HIPRO_ini_File_Title,"HIPROINIFILE","", HIPRO_ini_File);
                ctrl = ctrl + writesmalltitlewithbuttons("", HIPRO_Meswbox_ini_File_Title, "HIPROMESWBOXINIFILE", "", HIPRO_Meswbox_ini_File);
            }

            return ctrl;
        }


        // Noahlink window
        private string writeNoahlinktable()
        {
            // Builds the body inline: empty(NOAHLink_Window_Title) chooses "" over the test result
            // sub-section. This gives the same result as the separate content methods of the other
            // driver sections.
            string ctrl = writewindowtitle("Noahlink", "Installed driver :",
                           NOAHLink_Window_Title, "NOAHLINK_SETTINGS", "", empty(NOAHLink_Window_Title) ? "" : writesmalltitle(NOAHLink_Test_Result_Title, NOAHLink_Test_Result));

            return ctrl;
        }

        
        
        // PC/OS information window
        private string writeOSpropertiestable()
        {
            // Computer_Name is the summary value, shown after the "Name:" label.
            string ctrl = writewindowtitle("Computer Specification", "Name:",
                Computer_Name, "OSPROPERTIES", "", writeOSProptablecontent());

            return ctrl;
        }
        private string writeOSProptablecontent()
        {
            // Hardware comes before Software. Neither sub-section has an emptiness guard, so both
            // are always present even when their fields are empty.
            string ctrl = writesmalltitle("Hardware", writeOSProphardware()) +
                           writesmalltitle("Software", writeOSPropsoftware());

            return ctrl;
        }

        private string writeOSProphardware()
        {
            string ctrl = "";
            // Three processor rows, each value copied from its field as stored.
            ctrl = ctrl + line_2col("Processor Name :", Processor_Name);
            ctrl = ctrl + line_2col("Number of Cores :", Processor_Number_Of_Cores);
            ctrl = ctrl + line_2col("Current Processor Speed :", Current_processor_Speed);
            return ctrl;
        }

        private string writeOSPropsoftware()
        {
            string ctrl = "";
            // Seventeen rows covering the user, UAC, domain, OS, firewall, runtime and date
            // fields, in display order.
            ctrl = ctrl + line_2col("Current User :", Current_User);
            ctrl = ctrl + line_2col("Is Administrator :", Is_Administrator);
            ctrl = ctrl + line_2col("UAC :", UAC);
            ctrl = ctrl + line_2col("UAC Notification :", UAC_Notification);
            ctrl = ctrl + line_2col("Current Domain :", Current_Domain);
            ctrl = ctrl + line_2col("OS Version :", OS_Version);
            ctrl = ctrl + line_2col("Service Pack :", Service_Pack);
            ctrl = ctrl + line_2col("OS Type :", OS_Type);
            ctrl = ctrl + line_2col("OS Language :", OS_Language);
            ctrl = ctrl + line_2col("OS Regional Settings :", OS_Regional_Settings);
            ctrl = ctrl + line_2col("Local Machine Firewall :", Local_Machine_Firewall);
            ctrl = ctrl + line_2col("Domain Firewall :", Domain_Firewall);
            ctrl = ctrl + line_2col("DirectX version :", DirectX_Version);
            // Joins two fields with " SP "; version "4.0" and pack "1" give "4.0 SP 1". The " SP "
            // text stays even when NET_Service_Pack is empty.
            ctrl = ctrl + line_2col(".NET version :", NET_Version + " SP " + NET_Service_Pack);
            ctrl = ctrl + line_2col("Windows Media Player version :", WMP_Version);
            ctrl = ctrl + line_2col("System Boot Date :", System_Boot_Date);
            ctrl = ctrl + line_2col("System Installation Date :", System_Installation_Date);
            return ctrl;
        }


        // Access to path window
        private string writeAccesstopathtable()
        {
            // The label is empty, and the summary is the fixed text "User permissions" rather than
            // a field value.
            string ctrl = writewindowtitle("Environment paths", "", "User permissions", 
                "ACCESSTOPATH", "", writeAccesstopathtablecontent());

            return ctrl;
        }
        private string writeAccesstopathtablecontent()
        {
            string ctrl = "";

            // Uses literal table markup instead of line_2col, so the path column has a fixed width
            // of 440.
            ctrl = ctrl + "<table class=log>" + e;

	        // Four rows in a fixed order (Windows, Program Files, current-user and all-users app
	        // data), each pairing a path with its access result.
	        ctrl = ctrl + "<tr><td width=" + '"'+ "440" + '"' + ">" + 
			            Windows_Path + "</td><td>" + 
			            Access_To_Windows_Path + "</td></tr>" + e;
	        ctrl = ctrl + "<tr><td width=" + '"'+ "440" + '"' + ">" + 
			            Program_Files_Path + "</td><td>" + 
			            Access_To_Program_Files_Path + "</td></tr>" + e;
	        ctrl = ctrl + "<tr><td width=" + '"'+ "440" + '"' + ">" + 
			            Current_User_App_Data_Path + "</td><td>" + 
			            Access_To_Current_User_App_Data_Path + "</td></tr>" + e;
	        ctrl = ctrl + "<tr><td width=" + '"'+ "440" + '"' + ">" + 
			            All_Users_App_Data_Path + "</td><td>" + 
			            Access_To_All_Users_App_Data_Path + "</td></tr>" + e;

            // Closes the table opened before the rows; the e after each tag is appended just as in
            // the rest of this file.
            ctrl = ctrl + "</table>" + e;
            return ctrl;
        }




        // AntiVirus information window
        private string writeAntiVirustable()
        {
            // The summary is the count of antivir entries, for example "2" for two programs; an
            // empty list shows "0" and an empty body.
            string ctrl = writewindowtitle("Anti Virus Software", 
                                           "Total Installed:",
                                           antivir.Count.ToString(), 
                                           "ANTIVIRUS", "", 
                                           writeAntiVirustablecontent());
            return ctrl;
        }

        private string writeAntiVirustablecontent()
        {
            string ctrl = "";

            // Sub-sections are numbered from 1, so index 0 appears as "Software 1".
            for(int i=0;i<antivir.Count;i++)
            {
                ctrl = ctrl + writesmalltitle("Software " + (i+1).ToString(), 
                                               writeAntiVirusspecific(i));
            }

            return ctrl;
        }
        /// <summary>
        /// n must be a valid index into antivir; the only caller shown passes 0 to Count−1.
        /// </summary>
        private string writeAntiVirusspecific(int n)
        {
           string ctrl ="";
           ctrl = ctrl + line_2col("Display name :", antivir[n].Name );
           ctrl = ctrl + line_2col("Version :", antivir[n].Version );
           ctrl = ctrl + line_2col("Installation date :", antivir[n].Installation_date );
           ctrl = ctrl + line_2col("Installation path :", antivir[n].Installation_path);

            return ctrl;
        }

        // Anti Malware information window
        private string writeAntiMalwaretable()
        {
            // Same layout as the anti-virus section but reads antimal, with the id "ANTIMALWARE".
            string ctrl = writewindowtitle("Anti Malware Software", 
                                           "Total Installed:", 
                                           antimal.Count.ToString(), 
                                           "ANTIMALWARE", "", 
                                           writeAntiMalwaretablecontent());
            return ctrl;
        }

        private string writeAntiMalwaretablecontent()
        {
            string ctrl = "";

            // One numbered sub-section per antimal entry, starting at "Software 1".
            for(int i=0;i<antimal.Count;i++)
            {
                ctrl = ctrl + writesmalltitle("Software " + (i + 1).ToString(), 
                                               writeAntiMalwarespecific(i));
            }

            return ctrl;
        }
        /// <summary>
        /// Four rows taken from antimal[n]; n comes from the loop in writeAntiMalwaretablecontent.
        /// </summary>
        private string writeAntiMalwarespecific(int n)
        {
           string ctrl ="";
           ctrl = ctrl + line_2col("Display name :", antimal[n].Name );
           ctrl = ctrl + line_2col("Version :", antimal[n].Version );
           ctrl = ctrl + line_2col("Installation date :", antimal[n].Installation_date );
           ctrl = ctrl + line_2col("Installation path :", antimal[n].Installation_path);

            return ctrl;
        }



        // Hard Drive information window
        private string writeHardDisktable()
        {
            // The summary joins every drive's Free value in list order, with " ;" between them and
            // none after the last. For example, "10 GB" and "20 GB" give "10 GB ;20 GB"; an empty
            // HDD_info gives "".
            string ctrl = "";
            string tmp = "";
            for (int i = 0; i < HDD_info.Count; i++)
            {
                tmp = tmp + HDD_info[i].Free;
                if (i < HDD_info.Count-1)
                {
                    tmp = tmp + " ;";        
                }
            }
            ctrl = ctrl + writewindowtitle("Hard Disk", "Free :",
            tmp , "HARDDRIVE", "", writeHardDisktablecontent());

            return ctrl;
        }
        /// <summary>
        /// Writes a header table, then for each drive a data table and a bar table. Column widths
        /// 60/120/120/120/70 are repeated in every row so the separate tables line up.
        /// </summary>
        private string writeHardDisktablecontent()
        {
            string ctrl = "";
            string classname = "";

            ctrl = ctrl + "<table class=h_l>" + e;
	        ctrl = ctrl + " <tr><td width=" + '"' + "60" + '"' + 
	           ">Drive</td><td width=" + '"' + "120" + '"' + 
	           ">Size</td><td width=" + '"' + "120" + '"' + 
	           ">Used</td><td width=" + '"' + "120" + '"' + 
	           ">Free</td><td width=" + '"' + "70" + '"' + 
	           ">Free%</td></tr>" + e;
            ctrl = ctrl + "</table>" + e;
	        // ***** Script Loop *****
	        for (int i = 0; i < HDD_info.Count;i++)
	        {
		        // Each drive gets its own one-row table holding its name, size, used, free and
		        // free-percent values.
		        ctrl = ctrl + "<table class=l><td " + 
				        "width=" + '"' + "60" + '"' + ">" + 
				        HDD_info[i].Drive_Name + "</td><td width=" + '"' + "120" + '"' + ">" + 
				        HDD_info[i].Size + "</td><td width=" + '"' + "120" + '"' + ">" + 
				        HDD_info[i].Used + "</td><td width=" + '"' + "120" + '"' + ">" + 
				        HDD_info[i].Free + "</td><td width=" + '"' + "70" + '"' + ">" + 
				        HDD_info[i].Free_Proc + "</td></table>" + e;
		        // The bar's track is a 12-pixel-high table with a light fill; the coloured cell
		        // inside it sets the used share.
		        ctrl = ctrl + "<table class=l style=" + '"' + 
				        "margin-bottom:2px; background-color: #DFEAF7; height: 12px;" + 
				        '"' + ">" + e;
		        // The bar class turns red when Index finds the text #FF0000 inside Free_Proc at
		        // position 0 or later, and stays blue otherwise.
		        if (Index(HDD_info[i].Free_Proc,@"#FF0000") >= 0) 
                    classname ="barredhorizontal";
		        else classname="barbluehorizontal";

		        // The bar width is Used_Proc followed by "%", so a Used_Proc of "35" gives
		        // width="35%". The empty cell after it fills the rest of the track.
		        ctrl = ctrl + " <td class=" + classname + 
				        " width=" + '"' + HDD_info[i].Used_Proc + "%" + '"' + ">" + 
				        "</td><td></td>" + e;
		        ctrl = ctrl + "</table>" + e;
	        }
 	        return ctrl;
        }

        // Physical info window
        private string writePhysicalMemorytable()
        {
            
            // With an empty Memory_Size the section is still written, but with a fixed placeholder
            // summary and no body.
            if(!empty(Memory_Size))
            {
                string ctrl = writewindowtitle("Physical Memory", 
                                               "Free :", 
                                                Memory_Free, 
                                                "PHYSICALMEMORY", "", 
                                                writePhysicalMemorytablecontent());

                return ctrl;
            }
                string dtr = writewindowtitle("Physical Memory", 
                                               "Free :", 
                                                "Uknown", 
                                                "PHYSICALMEMORY", "", 
                                                "");

                return dtr;
        }

        /// <summary>
        /// A fixed four-column header, one data row from the Memory_* fields, then a bar drawn the
        /// same way as the disk bars.
        /// </summary>
        private string writePhysicalMemorytablecontent()
        {
            string ctrl = "";
            string classname="";

            ctrl = ctrl + "<table class=h_l>" + e;
	        ctrl = ctrl + " <tr><td width=" + '"' + "150" + '"' + 
			        ">Size</td><td width=" + '"' + "135" + '"' + 
			        ">Used</td><td width=" + '"' + "135" + '"' + 
			        ">Free</td><td width=" + '"' + "70" + '"' + 
			        ">Free %</td></tr>" + e;
	        ctrl = ctrl + " <tr class=l><td>" + Memory_Size + 
			        "</td><td>" + Memory_Used + 
			        "</td><td>" + Memory_Free + 
			        "</td><td>" + Memory_Free_Proc + "</td></tr>" + e;
	        ctrl = ctrl + "</table>" + e;
	        ctrl = ctrl + "<table class=l style=" + 
			        '"' + "margin-bottom:2px; background-color: " + 
			        "#DFEAF7; height: 12px;" + '"' + ">" + e;

	        // Red or blue is chosen by whether Index finds #FF0000 in Memory_Free_Proc, and the
	        // width is Memory_Used_Proc plus "%".
	        if (Index(Memory_Free_Proc,@"#FF0000") >= 0) classname="barredhorizontal";
	        else classname="barbluehorizontal";
	        ctrl = ctrl + " <td class=" + classname + 
			        " width=" + '"' + Memory_Used_Proc + "%" + 
			        '"' + ">" + "</td><td></td>" + e;

	        ctrl = ctrl + "</table>" + e;
            return ctrl;

        }


        // Processor monitor window
        private string writeProcessorMonitor()
        {
            // The summary shows processormonitortitle after the "Avg. Capacity Usage :" label.
            string ctrl = writewindowtitle("Processor Monitor", 
                                           "Avg. Capacity Usage :", 
                                           processormonitortitle,
                                           "PROCESSORMONITOR", "", 
                                           writeProcessorMonitorcontent());

            return ctrl;
        }

        private string writeProcessorMonitorcontent()
        {
        string ctrl = "";
        string classname ="";
        int procheight = 0;
	        ctrl = ctrl + "<table width=" + '"' + "100%" + '"' + 
			              " bgcolor=" + '"' + "#DFEAF7" + '"' + ">" + e;
	        ctrl = ctrl + "<tr class=proc_td>" + e;
	        // Pads Proc_busy with zero-valued entries up to 20. This changes the shared list
	        // itself, and the padding is needed so the 20-column loop below can index positions 0
	        // to 19.
	        if (Proc_busy.Count < 20) 
	        {
		        for (int i = Proc_busy.Count; i < 20; i++) 
		        {
			        Proc_busy.Add(new Processor_occupancy()
                      {Value = 0});
		        }

	        }
	        // Draws twenty vertical bars from the first twenty entries; a value above 70 gets the
	        // red class, and 70 or less gets blue.
	        for(int i=0;i<20;i++)
	        {
		        if (Proc_busy[i].Value>70) classname="barredvertical";
		        else classname="barbluevertical";
		        // Integer arithmetic scales a percentage to a height of at most 125: a value of 50
		        // gives 125*50/100 = 62, and 100 gives 125. Values of zero or below give 0.
		        if (Proc_busy[i].Value > 0) procheight = 125 * Proc_busy[i].Value / 100;
		        else procheight = 0;

		        ctrl = ctrl + " <td><table class=" + classname + " height=" + 
			            '"' + procheight.ToString() + '"' + "><td></td></table></td>" + e;
	        }
	        ctrl = ctrl + "</tr>" + e;
	        ctrl = ctrl + "<tr class=proc_td_text>" + e;
	        // The text row walks the whole list and writes one cell per entry holding the raw
	        // value.
	        for (int i = 0; i < Proc_busy.Count; i++) 
	        {
		        ctrl = ctrl + "<td>" + Proc_busy[i].Value + "</td>" + e;
	        }
	        ctrl = ctrl + "</tr>" + e;
	        ctrl = ctrl + "</table>" + e;

	        return ctrl;
        }

        // Video Card information window
        private string writeVideoCARD()
        {
            string ctrl="";
            string tmp = "";
            // Joins "X x Y" for each entry whose X is not empty, putting " ; " before each such
            // entry past index 0. For example, 1920/1080 and 1280/1024 give "1920 x 1080 ; 1280 x
            // 1024".
            for (int i = 0; i < screen_res.Count; i++) 
            {
			    if (!empty(screen_res[i].X))
			    {
                    if (i > 0 && i < screen_res.Count) tmp = tmp + " ; ";
                    tmp = tmp + screen_res[i].X + " x " + screen_res[i].Y;
			    }
            }
            ctrl = ctrl + writewindowtitle("Video Card", "Screen Resolution :",
                          tmp, "VIDEOCARD", "", writeVideoCARDcontent());


            return ctrl;
        }
        private string writeVideoCARDcontent()
        {
            string ctrl ="";
            // Two fixed rows for the acceleration settings come first, then three rows per
            // video_card entry: name, driver version and driver date. Only the first fixed row
            // sets the 194 width of the label column.
            ctrl = ctrl + "<table class=log bgcolor=" + '"' + "#DFEAF7" + 
                         '"' + ">" + e;
	        ctrl = ctrl + "\t<tr><td width=" + '"' + "194" + '"' + 
			        "><b>Hardware Acceleration for O.S.</b></td><td>" + OSHA + 
			        "</td></tr>" + e;
	        ctrl = ctrl + "\t<tr><td><b>Hardware Acceleration for WPF</b></td><td>" + WPFHA + 
			        "</td></tr>" + e;
	        for (int i = 0; i < video_card.Count; i++) 
	        {
		        ctrl = ctrl + "\t<tr><td><b>Video Card Name</b></td><td>" + 
				        video_card[i].Name + "</td></tr>" + e;
		        ctrl = ctrl + "\t<tr><td><b> - Driver Version</b></td><td>" + 
				        video_card[i].Driver_Version  + "</td></tr>" + e;
		        ctrl = ctrl + "\t<tr><td><b> - Driver Date</b></td><td>" + 
				        video_card[i].Driver_Date + "</td></tr>" + e;
	        }
	        ctrl = ctrl + "</table>" + e;


            return ctrl;
        }





    #endregion
    
    }
}
