/*
 * Assembles report text from product details already held in Form1 fields. One method emits a
 * fixed series of apostrophe-prefixed wshell.Environment.Item assignments, one per slot key. The
 * rest emit HTML table sections, one top-level table per product: NOAH, FSNotify, Talrelio 2 and
 * 3, Smart Fit, SelectaFit, Solus 2 and Solus Pro. Each top-level method first builds its body
 * through a matching tablecontent method, then passes it with a title, a version string and an
 * identifier to writewindowtitle or writewindowtitleFSNotify. Content methods test whether the
 * product's window title field is empty and stack sections through writesmalltitle or
 * writesmalltitlewithbuttons, whose bodies come from helpers that append one line_2col row per
 * value or list entry; the fields must therefore hold their values before any of these methods
 * runs.
 */
using System;
using System.Management;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    public partial class Form1 : Form
    {
        // ---------------

        private string preapreheaderforMST()
        {

            // headerText gathers every entry in a fixed key order. Each entry has the same shape:
            // an apostrophe and spaces, then wshell.Environment.Item with the key between copies
            // of c, an equals sign, the value between copies of c, and e at the end.
            string headerText = "";
            // tempvalue is shared by all slots. Every branch below gives it a complete new value
            // before it is appended, either a reset to empty or an assignment that starts fresh.
            string tempvalue = "";
            
            // The RS, BT, IT and DV slots are filled the same way. An empty window title gives an
            // empty value. A window title containing "STANDALONE" adds the prefix "STA ". The
            // product name and version come next, or a default label when the version is empty.
            // For example, a title with "STANDALONE" and version "2.1" gives "STA Talrelio 2.1".
            if (!empty(Talrelio2_Window_Title)) {
		      // Any result of 0 or more counts as a match, so STANDALONE found at the very start
		      // of the title also sets the prefix.
		      if (Index(Talrelio2_Window_Title, "STANDALONE") >= 0) {
			    tempvalue = "STA ";
		      } else {
			    tempvalue = "";
		      }
		      if (!empty(Talrelio2_Version)) {
			     // With a version the product number is not added, so no STANDALONE and version
			     // "3.0" give "Talrelio 3.0", not "Talrelio 2 3.0".
			     tempvalue = tempvalue + "Talrelio " + Talrelio2_Version;
		      } else {
			     // With no version, the product name stands on its own, so the value is "Talrelio 2"
			     // or "STA Talrelio 2".
			     tempvalue += "Talrelio 2";
		      }
	        } else {
		      tempvalue = "";
	        }
          // RS1 is written whether or not Talrelio 2 was detected, with nothing between the
          // delimiters when it was not. The number and order of entries therefore never depend on
          // what is installed.
          headerText += "'     wshell.Environment.Item(" + c + "RS1" + c + ")=" + c + tempvalue + c+e;


	        // Talrelio3

	        if (!empty(Talrelio3_Window_Title)) {
		      // Same rules as RS1, but with the Talrelio 3 title and version fields.
		      if (Index(Talrelio3_Window_Title, "STANDALONE") >= 0) {
			    tempvalue = "STA ";
		      } else {
			    tempvalue = "";
		      }
		      if (!empty(Talrelio3_Version)) {
			    tempvalue = tempvalue + "Talrelio " + Talrelio3_Version;
		      } else {
			    // Default when the version is empty: "Talrelio 3", or "STA Talrelio 3" for a
			    // STANDALONE title.
			    tempvalue += "Talrelio 3";
		      }
	        } else {
		      // Clears the Talrelio 2 value left over from above, so RS2 is not given the wrong
		      // product.
		      tempvalue = "";
	        }
          headerText += "'     wshell.Environment.Item(" + c + "RS2" + c + ")=" + c + tempvalue + c+e;


	        // No field feeds RS3, so its value is always empty.
	        headerText += "'     wshell.Environment.Item(" + c + "RS3" + c + ")=" + c + c+e;

	       
	        // RS4 is likewise always empty.
	        headerText += "'     wshell.Environment.Item(" + c + "RS4" + c + ")=" + c + c+e;

	        // Solus2

	        if (!empty(Solus2_Window_Title)) {
		      // Solus 2 fills BT1 the same way. For example, a STANDALONE title with an empty
		      // version gives "STA Solus 2".
		      if (Index(Solus2_Window_Title, "STANDALONE") >= 0) {
			      tempvalue = "STA ";
		      } else {
			      tempvalue = "";
		      }
		      if (!empty(Solus2_Version)) {
			      tempvalue = tempvalue + "Solus " + Solus2_Version;
		      } else {
			      tempvalue += "Solus 2";
		      }
	        } else {
		      tempvalue = "";
	        }
          headerText += "'     wshell.Environment.Item(" + c + "BT1" + c + ")=" + c + tempvalue + c+e;


	        // Solus Pro

	        if (!empty(Solus_Pro_Window_Title)) {
		      if (Index(Solus_Pro_Window_Title, "STANDALONE") >= 0) {
			    tempvalue = "STA ";
		      } else {
			    tempvalue = "";
		      }
		      if (!empty(Solus_Pro_Version)) {
			    // With a version the label is "Solus Pro " plus the version, for example "Solus
			    // Pro 1.5". Without one it is just "Solus Pro", with no number, unlike the other
			    // products' defaults.
			    tempvalue = tempvalue + "Solus Pro " + Solus_Pro_Version;
		      } else {
			    tempvalue += "Solus Pro";
		      }
	        } else {
		      tempvalue = "";
	        }
          headerText += "'     wshell.Environment.Item(" + c + "BT2" + c + ")=" + c + tempvalue + c+e;

	         //SelectaFit

	        if (!empty(Selectafit_Window_Title)) {
		      // SelectaFit has no STANDALONE test, so its BT3 value never starts with "STA ". A
		      // title with no version gives plain "SelectaFit".
		      if (!empty(Selectafit_Version)) {
			    tempvalue = "SelectaFit " + Selectafit_Version;
		      } else {
			     tempvalue = "SelectaFit";
		      }
	        } else {
		      tempvalue = "";
	        }

          headerText += "'     wshell.Environment.Item(" + c + "BT3" + c + ")=" + c + tempvalue + c+e;

          // BT4 has no source and is always empty.
          headerText += "'     wshell.Environment.Item(" + c + "BT4" + c + ")=" + c + c+e;

	        // Appraise 1
	        if (!empty(Appraise1_Window_Title)) {
		      // Appraise 1 fills IT1 by the same rules as the Talrelio slots.
		      if (Index(Appraise1_Window_Title, "STANDALONE") >= 0) {
			      tempvalue = "STA ";
		      } else {
			      tempvalue = "";
		      }
		      if (!empty(Appraise1_Version)) {
			      tempvalue = tempvalue + "Appraise " + Appraise1_Version;
		      } else {
			      tempvalue += "Appraise 1";
		      }
	        } else {
		      tempvalue = "";
	        }
          headerText += "'     wshell.Environment.Item(" + c + "IT1" + c + ")=" + c + tempvalue + c+e;

	        // Appraise 2

	        if (!empty(Appraise2_Window_Title)) {
		      if (Index(Appraise2_Window_Title, "STANDALONE") >= 0) {
			      tempvalue = "STA ";
		      } else {
			      tempvalue = "";
		      }
		      if (!empty(Appraise2_Version)) {
			      // Appraise 2 uses the same "Appraise " prefix as Appraise 1. When both have
			      // versions, only the key, IT1 or IT2, tells the two apart.
			      tempvalue = tempvalue + "Appraise " + Appraise2_Version;
		      } else {
			      tempvalue += "Appraise 2";
		      }
	        } else {
		      tempvalue = "";
	        }
          headerText += "'     wshell.Environment.Item(" + c + "IT2" + c + ")=" + c + tempvalue + c+e;


	        //Compufit

	        if (!empty(Compufit_Window_Title)) {
		      // Like SelectaFit, CompuFit skips the STANDALONE test. It gives "CompuFit" plus the
		      // version, or plain "CompuFit".
		      if (!empty(Compufit_Version)) {
			     tempvalue = "CompuFit " + Compufit_Version;
		      } else {
			     tempvalue = "CompuFit";
		      }
	        } else {
		      tempvalue = "";
	        }
          headerText += "'     wshell.Environment.Item(" + c + "IT3" + c + ")=" + c + tempvalue + c+e;

          // IT4 has no source and is always empty.
          headerText += "'     wshell.Environment.Item(" + c + "IT4" + c + ")=" + c + c+e;

	        //Bellera1

	        if (!empty(Bellera1_Window_Title)) {
		      // Bellera 1 feeds DV1, which is the only DV key written.
		      if (Index(Bellera1_Window_Title, "STANDALONE") >= 0) {
			      tempvalue = "STA ";
		      } else {
			      tempvalue = "";
		      }
		      if (!empty(Bellera1_Version)) {
			      tempvalue = tempvalue + "Bellera " + Bellera1_Version;
		      } else {
			      tempvalue += "Bellera 1";
		      }
	        } else {
		      tempvalue = "";
	        }
          headerText += "'     wshell.Environment.Item(" + c + "DV1" + c + ")=" + c + tempvalue + c+e;

	        // NOAH

	        if (!empty(NOAH_Window_Title)) {
		      // NOAHV carries the whole NOAH window title, with no prefix, product label or
		      // version field added.
		      tempvalue = NOAH_Window_Title;
	        } else {
		      tempvalue = "";
	        }
          headerText += "'     wshell.Environment.Item(" + c + "NOAHV" + c + ")=" + c + tempvalue + c+e;

	        if (!empty(noahinstallationtype)) {
		      // NOAHN copies noahinstallationtype as it stands. It does not check the NOAH title,
		      // so NOAHN can hold a value while NOAHV is empty.
		      tempvalue = noahinstallationtype;
	        } else {
		      tempvalue = "";
	        }
          headerText += "'     wshell.Environment.Item(" + c + "NOAHN" + c + ")=" + c + tempvalue + c+e;

	        // ---> API Programing type for Hi Systems.

	        if (!(empty(Talrelio2_Programming_Interface) && empty(Solus2_Programming_Interface)) ||
		     !empty(Appraise1_Programming_Interface)) {
		      // Reaching here means at least one of the Talrelio 2, Solus 2 or Appraise 1
		      // interface fields has a value, because !(A && B) || C, with A, B and C as the empty
		      // tests, holds exactly then. The tags are always joined in the order A2, S2, AP.
		      if (!empty(Talrelio2_Programming_Interface)) {
			      tempvalue = "A2:" + Talrelio2_Programming_Interface;
		      } else {
			      tempvalue = "";
		      }
		      if (!empty(Solus2_Programming_Interface)) {
			      // A space goes in only when something is already present, so the value never
			      // starts with a space. For example, Talrelio 2 empty, Solus 2 "P" and Appraise 1
			      // "Q" give "S2:P AP:Q".
			      if (!empty(tempvalue)) {
				     tempvalue += " ";
			      }
			      tempvalue = tempvalue + "S2:" + Solus2_Programming_Interface;
		      }
		      if (!empty(Appraise1_Programming_Interface)) {
			      if (!empty(tempvalue)) {
				     tempvalue += " ";
			      }
			      tempvalue = tempvalue + "AP:" + Appraise1_Programming_Interface;
		      }
	        } else {
		      // With all three interface fields empty, PROINT is still written, with an empty
		      // value.
		      tempvalue = "";
	        }
          headerText += "'     wshell.Environment.Item(" + c + "PROINT" + c + ")=" + c + tempvalue + c+e;

	        // ---> NOAHLink

	        if (!empty(NOAHLink_Window_Title)) {
		      // NOAHL carries the NOAHLink window title itself.
		      tempvalue = NOAHLink_Window_Title;
	        } else {
		      tempvalue = "";
	        }
          headerText += "'     wshell.Environment.Item(" + c + "NOAHL" + c + ")=" + c + tempvalue + c +e;
	        // ---> Hardware Specific Information

	        if (!empty(Computer_Model)) {
		      // The hardware and system slots copy Computer_Model, OS_Version and Service_Pack
		      // unchanged. An empty field gives an empty value.
		      tempvalue = Computer_Model;
	        } else {
		      tempvalue = "";
	        }
          headerText += "'     wshell.Environment.Item(" + c + "PCMODEL" + c + ")=" + c + tempvalue + c + e;

	        if (!empty(OS_Version)) {
		      tempvalue = OS_Version;
	        } else {
		      tempvalue = "";
	        }
          headerText += "'     wshell.Environment.Item(" + c + "OSVER" + c + ")=" + c + tempvalue + c+e;

	        if (!empty(Service_Pack)) {
		      tempvalue = Service_Pack;
	        } else {
		      tempvalue = "";
	        }
          headerText += "'     wshell.Environment.Item(" + c + "SPVER" + c + ")=" + c + tempvalue + c+e;

          // HTAVALSET is always the final entry and always holds "1", whatever was detected.
          headerText += "'     wshell.Environment.Item(" + c + "HTAVALSET" + c+ ")=" + c + "1" + c+e;
          
          // The result always holds 21 entries: RS1 to RS4, BT1 to BT4, IT1 to IT4, DV1, NOAHV,
          // NOAHN, PROINT, NOAHL, PCMODEL, OSVER, SPVER and HTAVALSET.
          return headerText;
        }


        // ---------------
        // Write tables for NOAH installation
        // ---------------

        private string writenoahtable()
        {
            string html = "";
            string displayname = "NOAH";
            // The NOAH window title serves as the installed-version text shown in the table
            // header.
            string version = NOAH_Window_Title;
            // When the office system flag is set, the header label changes to "NOAH Engine /
            // Office System", whether or not its display name is known.
            if (noahofficesysteminstalled)
            {
                displayname = "NOAH Engine / Office System";
            }
            if (!empty(version))
            {
                // The installation type is appended only after a non-empty title, so an undetected
                // NOAH never shows a type on its own. For example, title "4" and type "T" give "4
                // T".
                if (!empty(noahinstallationtype))
                {
                    version = version + " " + noahinstallationtype;
                }
            }
            // The body is built first, as an argument, and is empty when NOAH is not detected. The
            // header is produced either way.
            html = writewindowtitle(displayname, "Installed version:", version, "NOAH", "", writenoahtablecontent());
            return html;
        }

        /// <summary>
        /// Only the NOAH title decides whether any section appears. The office system, database and
        /// server helpers apply their own tests and may hand writesmalltitle an empty body.
        /// </summary>
        private string writenoahtablecontent() {
            string html = "";

            if (!empty(NOAH_Window_Title)) {

                // ---> Basic Information

                html += writesmalltitle("General Information", writenoahgeneralinfo());

                html += writesmalltitle("Office System", writenoahofficesystem());

                // ---> Patches

                html += writesmalltitle("Patches [" + NOAH_Patch.Count.ToString()+"]", writenoahpatches());

                // ---> Database

                html += writesmalltitle("Database", writenoahdatabase());

                // ---> Server

                html += writesmalltitle("Server", writenoahnetworkdatabase());

                // ---> Registry

                html += writesmalltitlewithbuttons("", "Registry &quot;" + NOAH_Registry_Key_Title + "&quot", "NOAHREGISTRY", "", NOAH_Registry_Key);

            }

            return html;

        }

        private string writenoahgeneralinfo()
        {
            string html = "";
            // Each entry in NOAH adds a block of five rows, one block after another. An empty list
            // gives an empty string.
            for (int i = 0; i < NOAH.Count; i++)
            {
                html += line_2col("Display name :", NOAH[i].Diplay_Name);
                html += line_2col("Version :", NOAH[i].Version);
                html += line_2col("Install Date :", NOAH[i].Install_Date);
                html += line_2col("Installation Path :", NOAH[i].Installation_Path);
                html += line_2col("Access to Installation Path :", NOAH[i].Access_To_Installation_Path);
            }

            return html;
        }

        private string writenoahofficesystem()
        {
            string html = "";
            // Both the office system flag and a non-empty display name are needed. Otherwise the
            // body is empty, even though writenoahtablecontent still adds the Office System
            // section.
            if (noahofficesysteminstalled) {
                if (!empty(NOAH_Office_System_Display_Name))
                {
                    html += line_2col("Display name :", NOAH_Office_System_Display_Name);
                    html += line_2col("Version :", NOAH_Office_System_Version);
                    html += line_2col("Install Date :", NOAH_Office_System_Install_Date);
                    html += line_2col("Installation Path :", NOAH_Office_System_Installation_Path);
                    html += line_2col("Access to Installation Path :", NOAH_Office_System_Access_To_Installation_Path);
                }
             }
            return html;
        }

        private string writenoahpatches()
        {
            string html = "";
            // Each patch adds four rows. Here the path comes before the install date, the reverse
            // of the order in the general information block.
            for (int i = 0; i < NOAH_Patch.Count; i++)
            {
                html += line_2col("Display name :", NOAH_Patch[i].Diplay_Name);
                html += line_2col("Version :", NOAH_Patch[i].Version);
                html += line_2col("Installation Path :", NOAH_Patch[i].Installation_Path);
                html += line_2col("Install Date :", NOAH_Patch[i].Install_Date);
            }

            return html;
        }
        private string writenoahdatabase()
        {
            string html = "";
            // The access row is written only together with a non-empty path, so an empty path
            // gives an empty body.
            if (!empty(noahdbpath))
            {
                html += line_2col("Database path :", noahdbpath);
                html += line_2col("Access to Database Path :", accesstonoahdbpath);
            }

            return html;
        }
        private string writenoahnetworkdatabase()
        {
            string html = "";
            // Same rule for the server: no name, no rows.
            if (!empty(noahserverpath))
            {
                html += line_2col("Server Name :", noahserverpath);
                html += line_2col("Access to Server :", accesstonoahserver);
            }

            return html;
        }


        // ---------------
        // Write tables for FSNotify
        // ---------------

        private string writeFSNotifytable() {
            string html = "";
            // FSNotify uses its own header helper and passes its window title in the fourth
            // argument, not the third as the other products do.
            html = writewindowtitleFSNotify("FSNotify", "FSNotify", "Log", FSNotify_Window_Title, "", writeFSNotifytablecontent());
            return html;
        }

        private string writeFSNotifytablecontent() {

            string html = "";
            // There is no detection test here. The log section is always written, with the log
            // location as its title and the log file text as its body.
            html += writesmalltitlewithbuttons("", FSNotify_Log_File_Location, "FSNOTIFYLOGFILE", "", FSNotify_Log_File);
            return html;
        }

        // ---------------
        // Write tables for Talrelio2
        // ---------------

        private string writeaventa2table() {
          string html;
          // The header always receives the Talrelio 2 window title as the installed version, even
          // when it is empty. Content then follows the branch chosen in writeaventa2tablecontent.
          html = writewindowtitle( "CyveZo Talrelio 2", "Installed version:", Talrelio2_Window_Title, "TALRELIO2", "", writeaventa2tablecontent());
          return html;
        }



        private string writeaventa2tablecontent() {

          string html ="";

          // This check is the reverse of most products. When Talrelio 2 is not detected, only the
          // access result for its installation log is reported. When it is detected, the full
          // section is written.
          if (empty(Talrelio2_Window_Title)) {

            // ---> Access to Error Log file

            html = writesmalltitle("Access to Installation Log File", line_2col("Access to c:\\Talrelio2Install.log :", Talrelio2_Access_To_Install_Log));

		      } else {

            // ---> Basic Information

            html += writesmalltitle("General Information", writeaventa2generalinfo());

            // ---> Preferences

            html += writesmalltitle("Preferences", writeaventa2preferences());

            // ---> Patches

            html += writesmalltitle("Patches [" + Talrelio2_Patch.Count.ToString()+"]", writeaventa2patches());

            // ---> PIN Code

            html += writesmalltitlewithbuttons("", "PIN Code", "A2PINCODE", "CPH", Talrelio2_PIN_Code );

            // ---> Log File

            html += writesmalltitlewithbuttons("", Talrelio2_Log_File_Location, "A2LOGFILE", "", Talrelio2_Log_File );

            // ---> Registry

            html += writesmalltitlewithbuttons("import 'SOFTWARE\\GN CYVEZO\\SOLUS'", "Registry " + Talrelio2_Registry_Keys_Title, "A2REGISTRY",
                       "",  Talrelio2_Registry_Keys);

	        }

          return html;
          
        }

        private string writeaventa2generalinfo() {
          string html = "";

    		  // The first row is assigned rather than appended, so the body starts fresh. All
    		  // eleven rows are always written, even for empty fields. The last row repeats the
    		  // install log access result that the undetected branch shows.
    		  html =  line_2col("Display name :", Talrelio2_Display_Name);
		      html += line_2col("Version :", Talrelio2_Version);
		      html += line_2col("Release date :", Talrelio2_Release_Date);
    		  html += line_2col("Install Date :", Talrelio2_Install_Date);
    		  html += line_2col("Installation Path :", Talrelio2_Installation_Path);
		      html += line_2col("Access to Installation Path :", Talrelio2_Access_To_Installation_Path);
    		  html += line_2col("Sleipner key :", Talrelio2_Sleipner_Key);
    		  html += line_2col("Market :", Talrelio2_Market);
    		  html += line_2col("Standalone Database Path :", Talrelio2_Standalone_Database_Path);
    		  html += line_2col("Access to Standalone Database :", Access_To_Talrelio2_Standalone_Database_Path);
    		  html += line_2col("Access to c:\\Talrelio2Install.log :", Talrelio2_Access_To_Install_Log);
          return html;
        }

        private string writeaventa2preferences() {
          string html="";
          // Each preference gives one row, with ID as the label and Value beside it, in list
          // order.
          for (int i = 0; i < Talrelio2_Pref.Count; i++) {
               html += line_2col(Talrelio2_Pref[i].ID, Talrelio2_Pref[i].Value);
          }
          // The Programming Interface row is appended after the loop even when there are no
          // preferences. It is the same field that feeds the A2 part of PROINT in the header.
          html += line_2col("Programming Interface :", Talrelio2_Programming_Interface);
          return html;
        }


        private string writeaventa2patches() {
          string html="";
          // Each patch gives a single row from its Value. The count in the section title comes
          // from the same list, so the two agree.
          for (int i = 0; i < Talrelio2_Patch.Count; i++) {
              html += line_2col("Patch Name :", Talrelio2_Patch[i].Value);
          }
          return html;
        }



        // ---------------
        // Write tables for Talrelio3
        // ---------------

        private string writeTalrelio3table() {
          string html;
          // The header always receives the Talrelio 3 title as the installed version. The body is
          // empty when that title is empty.
          html = writewindowtitle( "CyveZo Talrelio 3" , "Installed version:", Talrelio3_Window_Title, "TALRELIO3", "", writeTalrelio3tablecontent());
          return html;
        }

        private string writeTalrelio3tablecontent() {

          string html="";

          // Unlike Talrelio 2, Talrelio 3 writes nothing at all when it is not detected.
          if (!empty(Talrelio3_Window_Title)) {

            // ---> Basic Information
            html += writesmalltitle("General Information", writeA3generalinfo());

            // ---> Patches
            html += writesmalltitle("Patches [" + Talrelio3_Patch.Count.ToString()+"]", writeA3patches());

            // --> Preferences (user, machine, market)



            html += writesmalltitlewithbuttons("", "User Preferences [" + Talrelio3_User_Pref.Count.ToString()+"]", "A3USERPREF", "",  writeA3Userpref());

            html += writesmalltitlewithbuttons("", "Machine Preferences [" + Talrelio3_Machine_Pref.Count.ToString() + "]", "A3MACHINEPREF", "",  writeA3Machinepref());

            html += writesmalltitlewithbuttons("", "Market Preferences [" + Talrelio3_Market_Pref.Count.ToString() + "]", "A3MARKETPREF", "", writeA3Marketpref());

		        // ---> Privat Label
		        html += writesmalltitlewithbuttons("" ,"PIN Code", "A3PINCODE", "CPH",  writeA3privatelabel());

		        // ---> Log File
            html += writesmalltitlewithbuttons("", Talrelio3_Log_File_Location, "A3LOGFILE", "",  Talrelio3_Log_File );

          }

          return html;

        }

        private string writeA3generalinfo() {
          string html="";
		      // Seven rows, with Install Date after the access result and Market and Media Type
		      // last.
		      html = line_2col("Display name :", Talrelio3_Display_Name);
		      html +=line_2col("Version :", Talrelio3_Version);
		      html +=line_2col("Installation Path :", Talrelio3_Installation_Path);
		      html +=line_2col("Access to Installation Path :", Talrelio3_Access_To_Installation_Path);
		      html +=line_2col("Install Date :", Talrelio3_Install_Date);
		      html +=line_2col("Market :", Talrelio3_Market);
          html +=line_2col("Media Type :", Talrelio3_Media_Type);

          return html;
        }

        private string writeA3patches() {
          string html="";

          for (int i = 0; i < Talrelio3_Patch.Count; i++) {
              // Each patch adds a pair of rows, install date first and then name. The body
              // therefore has twice as many rows as the count in the section title; for example, 3
              // patches give 6 rows.
              html +=line_2col("Install date:",Talrelio3_Patch[i].Date ) +
			           line_2col("Patch name: ", Talrelio3_Patch[i].Name);
          }

          return html;
        }

        private string writeA3comercialHI() {
          string html="";

          if (Talrelio3_Comercial_HI.Count > 0) {
            // The Family and Model header row is added only when there is at least one entry, so
            // an empty list gives an empty string with no header. Each entry then puts its ID
            // under Family and its Value under Model.
            html = "<tr class=h_l><td class=l_l>Family</td><td class=l_r>Model</td></tr>" + e;
            for (int i = 0; i < Talrelio3_Comercial_HI.Count; i++) {
                html += line_2col(Talrelio3_Comercial_HI[i].ID, Talrelio3_Comercial_HI[i].Value);
            }
         }

         return html;

        }

        private string writeA3customizedHI() {
          string html="";

          if (Talrelio3_Customized_HI.Count > 0) {
            // Same layout and empty rule as the commercial list, drawn from
            // Talrelio3_Customized_HI instead.
            html = "<tr class=h_l><td class=l_l>Family</td><td class=l_r>Model</td></tr>" + e;
            for (int i = 0; i < Talrelio3_Customized_HI.Count; i++) {
                html += line_2col(Talrelio3_Customized_HI[i].ID, Talrelio3_Customized_HI[i].Value);
            }
         }

         return html;

        }

        private string writeA3privatelabel() {
          string html="";

          // Each private label entry becomes one ID and Value row. The caller shows this body
          // under the title "PIN Code".
          if (Talrelio3_Priv_Label.Count > 0) {
            for (int i = 0; i < Talrelio3_Priv_Label.Count; i++) {
                html += line_2col(Talrelio3_Priv_Label[i].ID,Talrelio3_Priv_Label[i].Value);
            }
         }

         return html;

        }



        private string writeA3Userpref() {
          string html="";

          // Rows follow list order. The count in the caller's section title comes from the same
          // list, so it equals the number of rows.
          if (Talrelio3_User_Pref.Count > 0) {
            for (int i = 0; i < Talrelio3_User_Pref.Count; i++) {
                html += line_2col(Talrelio3_User_Pref[i].ID,Talrelio3_User_Pref[i].Value);
            }
          }

          return html;

        }

        private string writeA3Machinepref() {
            string html = "";

            // Machine preferences are listed the same way, one row per entry, with an empty string
            // when there are none.
            if (Talrelio3_Machine_Pref.Count > 0) {
                for (int i = 0; i < Talrelio3_Machine_Pref.Count; i++) {
                    html += line_2col(Talrelio3_Machine_Pref[i].ID, Talrelio3_Machine_Pref[i].Value);
                }
            }

            return html;

        }

        private string writeA3Marketpref() {
          string html="";

          // Market preferences follow the same rule as user and machine preferences.
          if (Talrelio3_Market_Pref.Count > 0) {
            for (int i = 0; i < Talrelio3_Market_Pref.Count; i++) {
                html += line_2col(Talrelio3_Market_Pref[i].ID, Talrelio3_Market_Pref[i].Value);
            }
          }

          return html;

        }

        // ---------------
        // Write tables for Smart_Fit
        // ---------------

        private string writeSmart_Fittable()
        {
            string html;
            // Smart Fit follows the Talrelio 3 layout: nothing is written when it is not detected,
            // and user, machine and market preferences each get their own section.
            html = writewindowtitle("CyveZo Smart Fit", "Installed version:", Smart_Fit_Window_Title, "SMARTFIT", "", writeSmart_Fittablecontent());
            return html;
        }

        private string writeSmart_Fittablecontent()
        {

            string html = "";

            if (!empty(Smart_Fit_Window_Title))
            {

                // ---> Basic Information
                html += writesmalltitle("General Information", writeSmart_Fitgeneralinfo());

                // writeSmart_Fitpatches writes date and name pairs, so the body has twice as many
                // rows as the count shown.
                html += writesmalltitle("Patches [" + Smart_Fit_Patch.Count.ToString() + "]", writeSmart_Fitpatches());

                // --> Preferences (user, machine, market)



                html += writesmalltitlewithbuttons("", "User Preferences [" + Smart_Fit_User_Pref.Count.ToString() + "]", "SMARTFITUSERPREF", "", writeSmart_FitUserpref());

                html += writesmalltitlewithbuttons("", "Machine Preferences [" + Smart_Fit_Machine_Pref.Count.ToString() + "]", "SMARTFITMACHINEPREF", "", writeSmart_FitMachinepref());

                html += writesmalltitlewithbuttons("", "Market Preferences [" + Smart_Fit_Market_Pref.Count.ToString() + "]", "SMARTFITMARKETPREF", "", writeSmart_FitMarketpref());

                // ---> Privat Label
                html += writesmalltitlewithbuttons("", "PIN Code", "SMARTFITPINCODE", "CPH", writeSmart_Fitprivatelabel());

                // ---> Log File
                html += writesmalltitlewithbuttons("", Smart_Fit_Log_File_Location, "SMARTFITLOGFILE", "", Smart_Fit_Log_File);

            }

            return html;

        }

        private string writeSmart_Fitgeneralinfo()
        {
            string html = "";
            // The same seven rows as Talrelio 3 in the same order, read from the Smart_Fit fields.
            html = line_2col("Display name :", Smart_Fit_Display_Name);
            html += line_2col("Version :", Smart_Fit_Version);
            html += line_2col("Installation Path :", Smart_Fit_Installation_Path);
            html += line_2col("Access to Installation Path :", Smart_Fit_Access_To_Installation_Path);
            html += line_2col("Install Date :", Smart_Fit_Install_Date);
            html += line_2col("Market :", Smart_Fit_Market);
            html += line_2col("Media Type :", Smart_Fit_Media_Type);

            return html;
        }

        private string writeSmart_Fitpatches()
        {
            string html = "";

            for (int i = 0; i < Smart_Fit_Patch.Count; i++)
            {
                // Two rows per patch, install date then name. For example, 2 patches give 4 rows.
                html += line_2col("Install date:", Smart_Fit_Patch[i].Date) +
                         line_2col("Patch name: ", Smart_Fit_Patch[i].Name);
            }

            return html;
        }

        private string writeSmart_FitcomercialHI()
        {
            string html = "";

            if (Smart_Fit_Comercial_HI.Count > 0)
            {
                // Same rule as the Talrelio 3 version: the header row appears only when there is at
                // least one entry.
                html = "<tr class=h_l><td class=l_l>Family</td><td class=l_r>Model</td></tr>" + e;
                // One row per entry, ID under Family and Value under Model.
                for (int i = 0; i < Smart_Fit_Comercial_HI.Count; i++)
                {
                    html += line_2col(Smart_Fit_Comercial_HI[i].ID, Smart_Fit_Comercial_HI[i].Value);
                }
            }

            return html;

        }

        private string writeSmart_FitcustomizedHI()
        {
            string html = "";

            if (Smart_Fit_Customized_HI.Count > 0)
            {
                // Same rule for customized entries: the header row appears only when the list is
                // not empty.
                html = "<tr class=h_l><td class=l_l>Family</td><td class=l_r>Model</td></tr>" + e;
                for (int i = 0; i < Smart_Fit_Customized_HI.Count; i++)
                {
                    html += line_2col(Smart_Fit_Customized_HI[i].ID, Smart_Fit_Customized_HI[i].Value);
                }
            }

            return html;

        }

        private string writeSmart_Fitprivatelabel()
        {
            string html = "";

            if (Smart_Fit_Priv_Label.Count > 0)
            {
                // Each entry gives one ID and Value row. The caller titles this body "PIN Code".
                for (int i = 0; i < Smart_Fit_Priv_Label.Count; i++)
                {
                    html += line_2col(Smart_Fit_Priv_Label[i].ID, Smart_Fit_Priv_Label[i].Value);
                }
            }

            return html;

        }

        private string writeSmart_FitUserpref()
        {
            string html = "";

            if (Smart_Fit_User_Pref.Count > 0)
            {
                // One row per user preference, in list order. An empty list gives an empty string.
                for (int i = 0; i < Smart_Fit_User_Pref.Count; i++)
                {
                    html += line_2col(Smart_Fit_User_Pref[i].ID, Smart_Fit_User_Pref[i].Value);
                }
            }

            return html;

        }
        private string writeSmart_FitMachinepref()
        {
            string html = "";

            if (Smart_Fit_Machine_Pref.Count > 0)
            {
                // One row per machine preference, in list order.
                for (int i = 0; i < Smart_Fit_Machine_Pref.Count; i++)
                {
                    html += line_2col(Smart_Fit_Machine_Pref[i].ID, Smart_Fit_Machine_Pref[i].Value);
                }
            }

            return html;

        }
        private string writeSmart_FitMarketpref()
        {
            string html = "";

            if (Smart_Fit_Market_Pref.Count > 0)
            {
                // One row per market preference, in list order.
                for (int i = 0; i < Smart_Fit_Market_Pref.Count; i++)
                {
                    html += line_2col(Smart_Fit_Market_Pref[i].ID, Smart_Fit_Market_Pref[i].Value);
                }
            }

            return html;
        }


    // ---------------
    // Write tables for SelectaFit
    // ---------------
    private string writeSelectaFittable()
    {
      string html;
      // The header always receives the SelectaFit title as the installed version. The body is
      // empty when that title is empty.
      html = writewindowtitle("Obrirex SelectaFit", "Installed version:", Selectafit_Window_Title, "SELECTAFIT", "", writeSelectaFittablecontent());
      return html;
    }

    private string writeSelectaFittablecontent()
        {

            string html = "";

            // SelectaFit has only a general information section. There are no patch, preference,
            // PIN, log or registry sections, and nothing at all when it is not detected.
            if (!empty(Selectafit_Window_Title))
            {

                html += writesmalltitle("General Information", writeSelectaFitgeneralinfo());
            }

            return html;

        }

        private string writeSelectaFitgeneralinfo()
        {
            string html = "";
            // Five rows, without the Market or Media Type rows of the other products.
            html = line_2col("Display name :", Selectafit_Display_Name);
            html += line_2col("Version :", Selectafit_Version);
            html += line_2col("Installation Path :", Selectafit_Installation_Path);
            html += line_2col("Access to Installation Path :", Selectafit_Access_To_Installation_Path);
            html += line_2col("Install Date :", Selectafit_Install_Date);

            return html;
        }

        // ---------------
        // Write tables for Solus2
        // ---------------

        private string writesolus2table()
        {
            string html;
            // The header always receives the Solus 2 title as the installed version. The content
            // follows the inverted test in writesolus2tablecontent.
            html = writewindowtitle("Obrirex Solus 2", "Installed version:", Solus2_Window_Title, "SOLUS2", "", writesolus2tablecontent());
            return html;
        }



        private string writesolus2tablecontent()
        {

            string html = "";

            // This is inverted like Talrelio 2. When Solus 2 is not detected, only the access result
            // for c:\SolusInstall.log is shown.
            if (empty(Solus2_Window_Title))
            {

                // ---> Access to Error Log file

                html = writesmalltitle("Access to Installation Log File", line_2col("Access to c:\\SolusInstall.log :", Solus2_Access_To_Install_Log));

            }
            else
            {

                // ---> Basic Information

                html += writesmalltitle("General Information", writesolus2generalinfo());

                // ---> Preferences

                html += writesmalltitle("Preferences", writesolus2preferences());

                // ---> Patches

                html += writesmalltitle("Patches [" + Solus2_Patch.Count.ToString() + "]", writesolus2patches());

                // ---> PIN Code

                html += writesmalltitlewithbuttons("", "PIN Code", "S2PINCODE", "CPH", Solus2_PIN_Code);

                // ---> Log File

                html += writesmalltitlewithbuttons("", Solus2_Log_File_Location, "S2LOGFILE", "", Solus2_Log_File);

                // ---> Registry

                html += writesmalltitlewithbuttons("import 'SOFTWARE\\OBRIREX\\SOLUS'", "Registry " + Solus2_Registry_Keys_Title, "S2REGISTRY",
                           "", Solus2_Registry_Keys);

            }

            return html;

        }

        private string writesolus2generalinfo()
        {
            string html = "";

            // Row for row, this mirrors the Talrelio 2 block, including the closing install log
            // access row that the undetected branch also shows.
            html = line_2col("Display name :", Solus2_Display_Name);
            html += line_2col("Version :", Solus2_Version);
            html += line_2col("Release date :", Solus2_Release_Date);
            html += line_2col("Install Date :", Solus2_Install_Date);
            html += line_2col("Installation Path :", Solus2_Installation_Path);
            html += line_2col("Access to Installation Path :", Solus2_Access_To_Installation_Path);
            html += line_2col("Sleipner key :", Solus2_Sleipner_Key);
            html += line_2col("Market :", Solus2_Market);
            html += line_2col("Standalone Database Path :", Solus2_Standalone_Database_Path);
            html += line_2col("Access to Standalone Database :", Access_To_Solus2_Standalone_Database_Path);
            html += line_2col("Access to c:\\SolusInstall.log :", Solus2_Access_To_Install_Log);
            return html;
        }

        private string writesolus2preferences()
        {
            string html = "";
            // One row per preference, with ID as the label and Value beside it.
            for (int i = 0; i < Solus2_Pref.Count; i++)
            {
                html += line_2col(Solus2_Pref[i].ID, Solus2_Pref[i].Value);
            }
            // The Programming Interface row is always appended after the loop. It is the same
            // field that feeds the S2 part of PROINT in the header.
            html += line_2col("Programming Interface :", Solus2_Programming_Interface);
            return html;
        }


        private string writesolus2patches()
        {
            string html = "";
            // One row per patch from its Value. The section title's count comes from the same
            // list.
            for (int i = 0; i < Solus2_Patch.Count; i++)
            {
                html += line_2col("Patch Name :", Solus2_Patch[i].Value);
            }
            return html;
        }


        // ---------------
        // Write tables for SolusPro
        // ---------------

        private string writeSolusProtable()
        {
            string html;
            // Solus Pro follows the Talrelio 3 and Smart Fit layout, with no install log check when
            // it is not detected.
            html = writewindowtitle("Obrirex Solus Pro", "Installed version:", Solus_Pro_Window_Title, "SOLUSPRO", "", writeSolusProtablecontent());
            return html;
        }



        private string writeSolusProtablecontent()
        {

            string html = "";

            // Every section depends on the Solus Pro title being non-empty. Otherwise the body is
            // an empty string.
            if (!empty(Solus_Pro_Window_Title))
            {

                // ---> Basic Information
                html += writesmalltitle("General Information", writeSolusProgeneralinfo());

                // writeSolusPropatches writes two rows per patch, so the row count is twice the
                // number in brackets.
                html += writesmalltitle("Patches [" + Solus_Pro_Patch.Count.ToString() + "]", writeSolusPropatches());

                // --> Preferences (user, machine, market)



                html += writesmalltitlewithbuttons("", "User Preferences [" + Solus_Pro_User_Pref.Count.ToString() + "]", "SPROUSERPREF", "", writeSPROUserpref());

                html += writesmalltitlewithbuttons("", "Machine Preferences [" + Solus_Pro_Machine_Pref.Count.ToString() + "]", "SPROMACHINEPREF", "", writeSPROMachinepref());

                html += writesmalltitlewithbuttons("", "Market Preferences [" + Solus_Pro_Market_Pref.Count.ToString() + "]", "SPROMARKETPREF", "", writeSPROMarketpref());

                // ---> Privat Label
                html += writesmalltitlewithbuttons("", "PIN Code", "SPROPINCODE", "CPH", writeSPROprivatelabel());

                // ---> Log File
                html += writesmalltitlewithbuttons("", Solus_Pro_Log_File_Location, "SPROLOGFILE", "", Solus_Pro_Log_File);

            }

            return html;

        }

        private string writeSolusProgeneralinfo()
        {
            string html = "";
            // Six rows. Install Date follows the access result, as in Talrelio 3.
            html = line_2col("Display name :", Solus_Pro_Display_Name);
            html += line_2col("Version :", Solus_Pro_Version);
            html += line_2col("Installation Path :", Solus_Pro_Installation_Path);
            html += line_2col("Access to Installation Path :", Solus_Pro_Access_To_Installation_Path);
            html += line_2col("Install Date :", Solus_Pro_Install_Date);
            // Unlike Talrelio 3 and Smart Fit, there is no Media Type row here.
            html += line_2col("Market :", Solus_Pro_Market);
            return html;
        }

        private string writeSolusPropatches()
        {
            string html = "";

            for (int i = 0; i < Solus_Pro_Patch.Count; i++)
            {
                // Two rows per patch, install date then name. For example, 1 patch gives 2 rows.
                html += line_2col("Install date:", Solus_Pro_Patch[i].Date) +
                         line_2col("Patch name: ", Solus_Pro_Patch[i].Name);
            }

            return html;
        }

        private string writeSPPROcomercialHI()
        {
            string html = "";

            if (Solus_Pro_Comercial_HI.Count > 0)
            {
                // The Family and Model header row is added only when the list has entries. Each
                // entry then gives one ID and Value row.
                html = "<tr class=h_l><td class=l_l>Family</td><td class=l_r>Model</td></tr>" + e;
                for (int i = 0; i < Solus_Pro_Comercial_HI.Count; i++)
                {
                    html += line_2col(Solus_Pro_Comercial_HI[i].ID, Solus_Pro_Comercial_HI[i].Value);
                }
            }

            return html;

        }

        private string writeSPROcustomizedHI()
        {
            string html = "";

            if (Solus_Pro_Customized_HI.Count > 0)
            {
                // Same header rule for the customized list: an empty list gives an empty string
                // with no header.
                html = "<tr class=h_l><td class=l_l>Family</td><td class=l_r>Model</td></tr>" + e;
                for (int i = 0; i < Solus_Pro_Customized_HI.Count; i++)
                {
                    html += line_2col(Solus_Pro_Customized_HI[i].ID, Solus_Pro_Customized_HI[i].Value);
                }
            }

            return html;

        }

        private string writeSPROprivatelabel()
        {
            string html = "";

            // Each entry becomes one ID and Value row. The caller shows this body under the title
            // "PIN Code".
            if (Solus_Pro_Priv_Label.Count > 0)
            {
                for (int i = 0; i < Solus_Pro_Priv_Label.Count; i++)
                {
                    html += line_2col(Solus_Pro_Priv_Label[i].ID, Solus_Pro_Priv_Label[i].Value);
                }
            }

            return html;

        }

        private string writeSPROUserpref()
        {
            string html = "";

            // One row per user preference, in list order, matching the count in the caller's
            // section title.
            if (Solus_Pro_User_Pref.Count > 0)
            {
                for (int i = 0; i < Solus_Pro_User_Pref.Count; i++)
                {
                    html += line_2col(Solus_Pro_User_Pref[i].ID, Solus_Pro_User_Pref[i].Value);
                }
            }

            return html;

        }
        private string writeSPROMachinepref()
        {
            string html = "";

            if (Solus_Pro_Machine_Pref.Count > 0)
            {
                // One row per machine preference. An empty list gives an empty string.
                for (int i = 0; i < Solus_Pro_Machine_Pref.Count; i++)
                {
                    html += line_2col(Solus_Pro_Machine_Pref[i].ID, Solus_Pro_Machine_Pref[i].Value);
                }
            }

            return html;
        }
    }
}
