/*
 * Builds the inventory report's HTML as strings. It produces tables for running processes, event
 * log entries and installed programs, detail blocks for each module, the summary header and issue
 * windows for each source, the support tab with embedded frames, and the row, column, window and
 * title boxes that all of these nest inside. Every writer reads lists, counters and the eventsinfo
 * array held on the form, and returns markup for its caller to join in order; h appends a finished
 * line to html. The open helpers return only an opening div, so the caller must emit each matching
 * close. The file also holds the form's Dispose and InitializeComponent, which set up the small
 * start window.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Management;
using System.Linq;
using System.Reflection;


namespace WindowsFormsApplication1
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Returns an empty string when run_process is empty, so the caller gets no table and not
        /// even a header row. Otherwise it writes one four-column row per entry in list order, and
        /// inserts Name, Path, Working_Set and CPU_Time exactly as they are stored.
        /// </summary>
        private string writerunningprocessestable()
        {
            string output = "";
            if (run_process.Count > 0)
            {
                // The opening tag carries the zebra id, a pointer cursor and a double-click
                // tooltip, and the header row gets a ChangeColor hover handler. These are hooks
                // for script in the page; the header gives fixed widths to the first three columns
                // and leaves the fourth to take the remaining width.
                output += "<table class=log_col id="+c+"zebra"+c+" style="+c+"cursor:pointer;"+c+" title="+c+"'Double Click' to find selected event description. Internet connection is required."+c+">"+e;
                output += "<tr class=h_l onmouseover="+c+"javascript:ChangeColor(this,'#132942');"+c+" title="+c+c+">"+e;
                output += " <td width="+c+"190"+c+">Name</td><td width="+c+"600"+c+">Path</td><td width="+c+"110"+c+">Working Set Size</td><td>CPU Time</td>"+e;
                output += "</tr>"+e;
                for (int i = 0; i < run_process.Count; i++)
                {
                   output += "<tr><td>"+run_process[i].Name+"</td><td>"+run_process[i].Path+"</td><td>"+run_process[i].Working_Set+"</td><td>"+run_process[i].CPU_Time+"</td></tr>"+e;
                }
                // The closing tag is added only inside the non-empty branch, so the opening and
                // closing tags always come as a pair.
                output += "</table>"+e;
            }
            return output;
        }
        /// <summary>
        /// Same table pattern as the process table. Returns an empty string when the event list is
        /// empty. Source and message were HTML-encoded when the log was read.
        /// </summary>
        private string writehtmleventviewer()
        {
            string output = "";
            if (event_list.Count > 0)
            {
                output += "<table class=log_col id="+c+"zebra"+c+" style="+c+"cursor:pointer;"+c+" title="+c+"'Double Click' to find selected event description. Internet connection is required."+c+">"+e;
                output += "<tr class=h_l onmouseover="+c+"javascript:ChangeColor(this,'#132942');"+c+" title="+c+c+">"+e;
                // The column widths here are given in px, unlike the bare numbers in the process
                // table; the Message column takes whatever width is left.
                output += " <td width="+c+"140px"+c+">Date & Time</td><td width="+c+"100px"+c+">Event ID</td><td width="+c+"130px"+c+">Source</td><td>Message</td>"+e;
                output += "</tr>"+e;
                for (int i = 0; i < event_list.Count; i++)
                {
                    // Rows follow event_list order, and Date and ID are printed as the values
                    // already stored in the list.
                    output += "<tr><td>"+ event_list[i].Date + "</td><td>" + event_list[i].ID + "</td><td>" + event_list[i].Source + "</td><td>" + event_list[i].Message + "</td></tr>" + e;
                }
                output += "</table>"+e;
            }
            return output;
        }
        /// <summary>
        /// Holds one installed-program record. writehtmladdremove prints its Name, Version,
        /// Install_Date and Uninstall_String in that column order.
        /// </summary>
        public class Add_remove
        {
            public string Name;
            public string Version;
            public string Install_Location;
            public string Install_Date;
            public string Uninstall_String;
        }
        /// <summary>
        /// Uses the same pattern as the process table: an empty add_rem gives an empty string, and
        /// otherwise there is a header plus one row per entry in list order. An entry with a null
        /// field still gets its row, because concatenation turns null into nothing.
        /// </summary>
        private string writehtmladdremove()
        {
            string output = "";
            if (add_rem.Count > 0)
            {
                output += "<table class=log_col id="+c+"zebra"+c+" style="+c+"cursor:pointer;"+c+" title="+c+"'Double Click' to find selected event description. Internet connection is required."+c+">" + e;
                output += "<tr class=h_l onmouseover="+c+"javascript:ChangeColor(this,'#132942');"+c+" title="+c+c+">" + e;
                output += " <td width="+c+"290px"+c+">Display Name</td><td width="+c+"90px"+c+">Version</td><td width="+c+"60px"+c+">Date</td><td>Uninstall String</td>"+e;
                output += "</tr>" + e;
                for (int i = 0; i < add_rem.Count; i++)
                {
                    output += "<tr><td>" + add_rem[i].Name + "</td><td>" + add_rem[i].Version + "</td><td>" + add_rem[i].Install_Date + "</td><td>" + add_rem[i].Uninstall_String + "</td></tr>"+e;
                }
                output += "</table>" + e;           
            }
            return output;
        }
        /// <summary>
        /// Holds the text fields for one installed module: name, version, install date,
        /// installation path and a text about access to that path. The field name Diplay_Name is
        /// spelled that way, and the detail writers below read it under that name.
        /// </summary>
        public class NOAH_Info
        {
            public String Diplay_Name;
            public String Version;
            public String Install_Date;
            public String Installation_Path;
            public String Access_To_Installation_Path;
            
        }
        /// <summary>
        /// Wraps the module list in a window whose bottom line reads "Total installed modules:"
        /// followed by the count. With a count of 0, writewindowtitle receives "0" and shows "Not
        /// Installed"; the content is then empty, so no content table follows. With a count of 2
        /// there is a Show button, and clicking the window toggles the element with id
        /// ZALRIVIO_TABLE.
        /// </summary>
        private string writeZalriVioTable()
        {
            return writewindowtitle("GN Otometrics ZalriVio", "Total installed modules:", ZalriVio.Count.ToString(), "ZALRIVIO", "", writeZalriViotablecontent());
        }
        /// <summary>
        /// Writes one small titled block per module, numbered from 1: three entries give "Module
        /// 1", "Module 2" and "Module 3". The Count check only guards a loop that would not run
        /// anyway, so an empty list returns an empty string.
        /// </summary>
        private string writeZalriViotablecontent()
        {
            string output = "";
            if (ZalriVio.Count > 0)
            {
                for (int i = 0; i < ZalriVio.Count; i++)
                {
                    output += writesmalltitle("Module " + (i + 1), writeZalriViotable_details(i));
                }
            }
            return output;
        }
        /// <summary>
        /// Each line_2col call drops its row when the value is empty, so a module with only a name
        /// and a version yields two rows. If every field is empty, the result is an empty string,
        /// and writesmalltitle then prints only the heading, in its small_title_0 style.
        /// </summary>
        private string writeZalriViotable_details(int i)
        {
            string output = "";
            output = line_2col("Display name :", ZalriVio[i].Diplay_Name);
            output += line_2col("Version :", ZalriVio[i].Version);
            output += line_2col("Installation Path :", ZalriVio[i].Installation_Path);
            output += line_2col("Access to Installation Path :", ZalriVio[i].Access_To_Installation_Path);
            output += line_2col("Install Date :", ZalriVio[i].Install_Date);
            return output;
        }
        /// <summary>
        /// Mirrors writeZalriVioTable for the Aurical list, with AURICAL as the id prefix, so the
        /// content table's id is AURICAL_TABLE.
        /// </summary>
        private string writeAURICALTable()
        {
            return writewindowtitle("GN Otometrics AURICAL", "Total installed modules:",Aurical.Count.ToString(), "AURICAL", "", writeAURICALtablecontent());
        }
        /// <summary>
        /// Numbers the blocks from 1 in list order; an empty list returns an empty string.
        /// </summary>
        private string writeAURICALtablecontent()
        {
            string output = "";
            if (Aurical.Count > 0 )
            {
                for (int i = 0; i < Aurical.Count; i++)
                {
                    output += writesmalltitle("Module " + (i + 1), writeAURICALtable_details(i));
                }
            }
            return output;
        }
        /// <summary>
        /// Uses the same five labelled rows as the other module detail writer, and each row is
        /// omitted when its value is empty.
        /// </summary>
        private string writeAURICALtable_details(int i)
        {
            string output = "";
            output = line_2col("Display name :", Aurical[i].Diplay_Name);
            output += line_2col("Version :", Aurical[i].Version);
            output += line_2col("Installation Path :", Aurical[i].Installation_Path);
            output += line_2col("Access to Installation Path :", Aurical[i].Access_To_Installation_Path);
            output += line_2col("Install Date :", Aurical[i].Install_Date);
            return output;
        }
     
       
        /// <summary>
        /// Writes one full-width row with the total issue count and two badges, one for errors and
        /// one for warnings. The three numbers are printed even when they are zero, so a clean
        /// system shows "0 issue(s)".
        /// </summary>
        private string writesummaryreporttext()
        {
            string output = "";
            output += open1000_row() + e;
            output += "<table class=sum_title_txt>" + e;
            output += " <td><font style=" + c + "font-size:15pt" + c + ">T</font>he Inventory Tool has found <b>" + totalevents + "</b> issue(s) in Total :</td>" + e;
            output += " <td><table class=sum_title_err><td>&nbsp;<b>" + totalerrors + "</b> Error(s)&nbsp;</td></table></td>" + e;
            output += " <td><table class=sum_title_war><td>&nbsp;<b>" + totalwarnings + "</b> Warning(s)&nbsp;</td></table></td>" + e;
            output += "</table>" + e;
            output += close_row() + e;
            return output;
        }

        /// <summary>
        /// Emits one summary window per product, or for the operating system, only when that source
        /// counted at least one issue. The first argument to writeSummaryReportTable is the row
        /// index into eventsinfo, so it must match the index the counting code used for that
        /// source. The indices are not in display order (Smart Fit uses 19, Solus Max uses 20,
        /// Bellera 1 uses 21).
        /// </summary>
        private string writesummaryreportwindows()
        {
            string output = "";
            // When totalevents is not positive, no window is written at all, even if one of the
            // per-source counters below is positive.
            if (totalevents > 0)
            {
                // The order of these blocks sets the display order of the windows. A source whose
                // event counter is positive but whose error and warning counters are both zero
                // gets an empty string from summary_wind_title, which writewindowtitle renders as
                // "Not Installed", and its content table is empty.
                if (NOAHtotalevents > 0)
                {
                    output += open1000_row();
                    // Each right_element string here becomes an id prefix, such as
                    // NOAHREPORT_BUTTON and NOAHREPORT_TABLE, so two windows given the same string
                    // would produce duplicate ids on the page.
                    output += writewindowtitle("NOAH", "",                                                     summary_wind_title(NOAHtotalerrors, NOAHtotalwarnings),                                        "NOAHREPORT",            "",
                        writeSummaryReportTable(0, NOAHtotalerrors, NOAHtotalwarnings));
                    output += close_row();
                }
                if (Atotalevents > 0)
                {
                    output += open1000_row();
                    output += writewindowtitle("CyveZo Talrelio", "", summary_wind_title(Atotalerrors, Atotalwarnings),        "AVENTAREPORT",        "",
                        writeSummaryReportTable(1, Atotalerrors, Atotalwarnings));
                    output += close_row();
                }
                if(A2totalevents > 0)
                {
                    output += open1000_row();
                    output += writewindowtitle("CyveZo Talrelio 2", "", summary_wind_title(A2totalerrors, A2totalwarnings),    "TALRELIO2REPORT",        "",
                        writeSummaryReportTable(2, A2totalerrors, A2totalwarnings));
                    output += close_row();
                }
                if(A3totalevents > 0)
                {
                    output += open1000_row();
                    output += writewindowtitle("CyveZo Talrelio 3", "", summary_wind_title(A3totalerrors, A3totalwarnings),    "TALRELIO3REPORT",        "",
                        writeSummaryReportTable(3, A3totalerrors, A3totalwarnings));
                    output += close_row();
                }
                if (SMART_FITtotalevents > 0)
                {
                    output += open1000_row();
                    output += writewindowtitle("CyveZo Smart Fit", "", summary_wind_title(SMART_FITtotalerrors, SMART_FITtotalwarnings), "SMARTFITREPORT", "",
                        writeSummaryReportTable(19, SMART_FITtotalerrors, SMART_FITtotalwarnings));
                    output += close_row();
                }
                if (SFtotalevents > 0)
                {
                    output += open1000_row();
                    output += writewindowtitle("Obrirex SelectaFit", "", summary_wind_title(SFtotalerrors, SFtotalwarnings),"SELECTAFITREPORT", "",
                        writeSummaryReportTable(4, SFtotalerrors, SFtotalwarnings));
                    output += close_row();
                }
                if (Stotalevents > 0)
                {
                    output += open1000_row();
                    output += writewindowtitle("Obrirex Solus", "", summary_wind_title(Stotalerrors, Stotalwarnings),         "SOLUSREPORT",         "",
                        writeSummaryReportTable(5, Stotalerrors, Stotalwarnings));
                    output += close_row();
                }
                if (S2totalevents > 0)
                {
                    output += open1000_row();
                    output += writewindowtitle("Obrirex Solus 2", "", summary_wind_title(S2totalerrors, S2totalwarnings),     "SOLUS2REPORT",        "",
                        writeSummaryReportTable(6, S2totalerrors, S2totalwarnings));
                    output += close_row();
                }
                if (SPROtotalevents > 0)
                {
                    output += open1000_row();
                    output += writewindowtitle("Obrirex Solus Pro", "", summary_wind_title(SPROtotalerrors, SPROtotalwarnings),     "SOLUSPROREPORT",        "",
                        writeSummaryReportTable(7, SPROtotalerrors, SPROtotalwarnings));
                    output += close_row();
                }
                if (SMAXtotalevents > 0)
                {
                    output += open1000_row();
                    output += writewindowtitle("Obrirex Solus Max", "", summary_wind_title(SMAXtotalerrors, SMAXtotalwarnings),   "SOLUSMAXREPORT",        "",
                        writeSummaryReportTable(20, SMAXtotalerrors, SMAXtotalwarnings));
                    output += close_row();
                }
                if (CFtotalevents > 0)
                {
                    output += open1000_row();
                    output += writewindowtitle("Fenvora CompuFit", "", summary_wind_title(CFtotalerrors, CFtotalwarnings),     "COMPUFITREPORT",     "",
                        writeSummaryReportTable(8, CFtotalerrors, CFtotalwarnings));
                    output += close_row();
                }
                if (AP1totalevents > 0)
                {
                    output += open1000_row();
                    output += writewindowtitle("Fenvora Appraise 1", "", summary_wind_title(AP1totalerrors, AP1totalwarnings), "APPRAISE1REPORT",      "",
                        writeSummaryReportTable(9, AP1totalerrors, AP1totalwarnings));
                    output += close_row();
                }
                if (AP2totalevents > 0)
                {
                    output += open1000_row();
                    output += writewindowtitle("Fenvora Appraise 2", "", summary_wind_title(AP2totalerrors, AP2totalwarnings), "APPRAISE2REPORT",      "",
                        writeSummaryReportTable(10, AP2totalerrors, AP2totalwarnings));
                    output += close_row();
                }
                if (Bellera1totalevents > 0)
                {
                    output += open1000_row();
                    output += writewindowtitle("Danavox Bellera 1", "", summary_wind_title(Bellera1totalerrors, Bellera1totalwarnings), "BELLERA1REPORT", "",
                        writeSummaryReportTable(21, Bellera1totalerrors, Bellera1totalwarnings));
                    output += close_row();
                }
                // The operating system window uses row index 11, so it sits between the product
                // indices in eventsinfo even though it is listed near the end here.
                if (OStotalevents > 0)
                {
                    output += open1000_row();
                    output += writewindowtitle("Operating System", "", summary_wind_title(OStotalerrors, OStotalwarnings),   "OPERATINGSYSTEMREPORT",  "",
                        writeSummaryReportTable(11, OStotalerrors, OStotalwarnings));
                    output += close_row();
                }
                if (OTOtotalevents > 0)
                {
                    output += open1000_row();
                    output += writewindowtitle("GN Otometrics ZalriVio", "", summary_wind_title(OTOtotalerrors, OTOtotalwarnings),   "ZALRIVIOREPORT",        "",
                        writeSummaryReportTable(12, OTOtotalerrors, OTOtotalwarnings));
                    output += close_row();
                }
                if (AURICALtotalevents > 0)
                {
                    output += open1000_row();
                    output += writewindowtitle("GN Otometrics AURICAL", "", summary_wind_title(AURICALtotalerrors, AURICALtotalwarnings), "AURICALREPORT",        "",
                        writeSummaryReportTable(13, AURICALtotalerrors, AURICALtotalwarnings));
                    output += close_row();
                }
                if (SPEEDLINKtotalevents > 0)
                {
                    output += open1000_row();
                    output += writewindowtitle("Speedlink", "", summary_wind_title(SPEEDLINKtotalerrors, SPEEDLINKtotalwarnings), "SPEEDLINKREPORT",        "",
                        writeSummaryReportTable(16, SPEEDLINKtotalerrors, SPEEDLINKtotalwarnings));
                    output += close_row();
                }
                if (AIRLINKtotalevents > 0)
                {
                    output += open1000_row();
                    output += writewindowtitle("Airlink", "", summary_wind_title(AIRLINKtotalerrors, AIRLINKtotalwarnings), "AIRLINKREPORT",        "",
                        writeSummaryReportTable(17, AIRLINKtotalerrors, AIRLINKtotalwarnings));
                    output += close_row();
                }
                if (NOAHLINK_WIRELESStotalevents > 0)
                {
                    output += open1000_row();
                    output += writewindowtitle("Noahlink Wireless", "", summary_wind_title(NOAHLINK_WIRELESStotalerrors, NOAHLINK_WIRELESStotalwarnings), "NOAHLINK_WIRELESSREPORT", "",
                        writeSummaryReportTable(18, NOAHLINK_WIRELESStotalerrors, NOAHLINK_WIRELESStotalwarnings));
                    output += close_row();
                }
            }
            return output;
        }
        /// <summary>
        /// Builds the window's status text from two counts. For example, (2, 0) gives "2 Error(s)",
        /// (0, 3) gives "3 Warning(s)", (2, 3) gives "2 Error(s), 3 Warning(s)", and (0, 0) gives
        /// an empty string. Negative counts are handled the same way as zero.
        /// </summary>
        private string summary_wind_title(int tmp_errors, int tmp_warnings)
        {
            string output = "";
            if(tmp_errors>0)
            {
                output = tmp_errors + " Error(s)";
            }
            if (tmp_warnings > 0)
            {
                // The comma is added only when an error part already exists, so warnings alone
                // never start with a separator.
                if (!empty(output))
                {
                    output += ", ";
                }
                output += tmp_warnings + " Warning(s)";
            }
            return output;
        }
        /// <summary>
        /// An ID and value pair kept as plain text.
        /// </summary>
        public class Solus2_Preferences
        {
            public string ID;
            public string Value;
        }
        /// <summary>
        /// A single text value per entry.
        /// </summary>
        public class Solus2_Patches
        {
            public string Value;
        }
        /// <summary>
        /// Has the same fields as NOAH_Info except the access text, with the same Diplay_Name
        /// spelling.
        /// </summary>
        public class NOAH_Patch_Info
        {
            public String Diplay_Name;
            public String Version;
            public String Installation_Path;
            public String Install_Date;
        }
        /// <summary>
        /// Writes the error table (type 0) before the warning table (type 1), and each is written
        /// only when its own count is positive. Both tables scan the same number of eventsinfo
        /// rows, the sum of the two counts. For 1 error and 2 warnings, each table scans rows 0 to
        /// 2 and keeps only the rows whose text column for its type is filled.
        /// </summary>
        private string writeSummaryReportTable(int sourceid, int tabletotalerrors, int tabletotalwarnings)
        {
            string output = "";
            if (tabletotalerrors > 0)
            {
                output += writeSummaryReportTablecontent(sourceid, 0, tabletotalerrors + tabletotalwarnings);
            }
            if (tabletotalwarnings > 0)
            {
                output += writeSummaryReportTablecontent(sourceid, 1, tabletotalerrors + tabletotalwarnings);
            } 
            return output;
        }
        /// <summary>
        /// Reads eventsinfo[sourceid, i, k] with column 0 as the error text, column 1 as the
        /// warning text, column 2 as the suggestion, and columns 3 to 5 as the jumpToAnchor
        /// arguments. totalelements must not exceed the array's second dimension, or indexing
        /// throws. It makes two passes, so the entries with a suggestion are listed before the
        /// entries without one.
        /// </summary>
        private string writeSummaryReportTablecontent(int sourceid, int eventtype, int totalelements)
        {
            string output = "";
            string event_title="";
            string event_color="";
            string row_link = "";
            // Only 0 selects the error title and color, and any other value gets the warning
            // styling. eventtype is also used directly as the column index for the event text, so
            // it must be 0 or 1.
            if (eventtype == 0)
            {
                event_title = "Error description";
                event_color = "#FF6666";  
            }
            else
            {
                event_title = "Warning description";
                event_color = "#FFFFCC";
            }
            output += "<table class=log_col title=" + c + "'Double Click' to move to related tab." + c + " style=" + c + "cursor:pointer;" + c + ">" + e;
            output += "<tr class=h_l onmouseover=" + c + "javascript:ChangeColor(this,'#132942');" + c + " title=" + c + c + "><td width=" + c + "50%" + c + ">" + event_title + "</td><td>Suggestion how to fix the issue</td></tr>" + e;
            // The stripe color starts white and toggles only after a row is actually written, so
            // skipped rows do not break the alternation. It also carries over into the second
            // pass: if the first pass writes three rows, the second pass starts on the blue tint.
            string row_color_dark = "#FFFFFF";
            for (int i = 0; i < totalelements; i++)
                {
                    // A row enters the first pass only when both its suggestion and the text for
                    // this event type are filled. A row whose column for this type is empty
                    // belongs to the other table and is skipped here.
                    if (!empty(eventsinfo[sourceid, i, 2]) && !empty(eventsinfo[sourceid, i, eventtype]))
                    {
                        if (!empty(eventsinfo[sourceid, i, 3]))
                        {
                            // The double-click handler is added only when column 3 is filled.
                            // Columns 3 to 5 are placed inside single-quoted script arguments just
                            // as they are stored.
                            row_link = "ondblclick = "+c+"javascript:jumpToAnchor('" + eventsinfo[sourceid, i, 3] + "','" + eventsinfo[sourceid, i, 4] + "','" + eventsinfo[sourceid, i, 5] + "')"+c+"";
                        }
                        else
                        {
                            row_link = "";
                        }
                        // onmouseout restores the stripe color captured when this row is written,
                        // which is why the toggle comes after the row.
                        output += "<tr bgcolor=" + c + row_color_dark + c + " onmouseover=" + c + "javascript:ChangeColor(this,'"+event_color+"');" + c + " onmouseout=" + c + "javascript:ChangeColor(this,'" + row_color_dark + "');" + c + row_link+">" + e;
                        output += "<td>" + eventsinfo[sourceid, i, eventtype] + "</td><td>" + eventsinfo[sourceid, i, 2] + "</td>" + e;
                        output += "</tr>" + e;
                        if (row_color_dark == "#FFFFFF")
                        {
                            row_color_dark = "#DFEAF7";
                        }
                        else
                        {
                            row_color_dark = "#FFFFFF";
                        }
                    }
                }
                // The second pass takes the rows of this type that have no suggestion, and writes
                // them with an empty second cell.
                for (int ii = 0; ii < totalelements; ii++)
                {
                    if (empty(eventsinfo[sourceid, ii, 2]) && !empty(eventsinfo[sourceid, ii, eventtype]))
                    {
                        if (!empty(eventsinfo[sourceid, ii, 3]))
                        {
                            row_link = "ondblclick = " + c + "javascript:jumpToAnchor('" + eventsinfo[sourceid, ii, 3] + "','" + eventsinfo[sourceid, ii, 4] + "','" + eventsinfo[sourceid, ii, 5] + "')" + c + "";
                        }
                        else
                        {
                            row_link = "";
                        }
                        output += "<tr bgcolor=" + c + row_color_dark + c + " onmouseover=" + c + "javascript:ChangeColor(this,'" + event_color + "');" + c + " onmouseout=" + c + "javascript:ChangeColor(this,'" + row_color_dark + "');" + c + row_link + ">" + e;
                        output += "<td>" + eventsinfo[sourceid, ii, eventtype] + "</td><td></td>" + e;
                        output += "</tr>" + e;
                        if (row_color_dark == "#FFFFFF")
                        {
                            row_color_dark = "#DFEAF7";
                        }
                        else
                        {
                            row_color_dark = "#FFFFFF";
                        }
                    }
                }
                output += "</table>" + e;
            return output;
        }
        /// <summary>
        /// Builds a support tab that contains a nested tabber with id tab1 and four inner tabs.
        /// Each inner tab pairs iframeN with a back arrow whose id is arrow_left_iframeN and whose
        /// goBack call passes the same iframeN, so these three ids must be changed together. Frame
        /// sources come from the help_* fields and are inserted without quoting beyond the
        /// surrounding attribute quotes.
        /// </summary>
        private string writehelpdesksupporttools()
        {
            string output = "";
            output += "<div class=tabbertab><h2>support.example</h2>" + e;
            output += " <div class=helpdesk_warning>* To browse this tab internet connection is required.</div>" + e;
            output += " <div class=no_internet_warning_class id="+c+"no_internet_warning"+c+"><div class=no_internet_warning_content></br>No Internet connection !</p>To browse this tab internet connection is required.</div></div>" + e;
            output += " <div class=tabber id="+c+"tab1"+c+">" + e;
            output += "<div class=tabbertab><h2>All Brands</h2>" + e;
            output += "<div class=arrow_left id=" + c + "arrow_left_iframe1" + c + " onclick=" + c + "javascript:goBack('iframe1')" + c + " title=" + c + "Go back" + c + "></div>" + e;
            output += "<iframe id="+c+"iframe1"+c+" src="+c+help_all_brands+c+" frameborder="+c+"0"+c+" scrolling="+c+"no"+c+" width="+c+"988px"+c+"></iframe>" + e;
            output += "</div>" + e;
            output += "<div class=tabbertab><h2>CyveZo</h2>" + e;
            output += "<div class=arrow_left id=" + c + "arrow_left_iframe2" + c + " onclick=" + c + "javascript:goBack('iframe2')" + c + " title=" + c + "Go back" + c + "></div>" + e;
            output += "<iframe id="+c+"iframe2"+c+" src="+c+help_cyvezo+c+" frameborder="+c+"0"+c+" scrolling="+c+"no"+c+" width="+c+"988px"+c+"></iframe>" + e;
            output += "</div>" + e;
            output += "<div class=tabbertab><h2>Obrirex</h2>" + e;
            output += "<div class=arrow_left id=" + c + "arrow_left_iframe3" + c + " onclick=" + c + "javascript:goBack('iframe3')" + c + " title=" + c + "Go back" + c + "></div>" + e;
            output += "<iframe id="+c+"iframe3"+c+" src="+c+help_obrirex+c+" frameborder="+c+"0"+c+" scrolling="+c+"no"+c+" width="+c+"988px"+c+"></iframe>" + e;
            output += "</div>" + e;
            output += "<div class=tabbertab><h2>Fenvora</h2>" + e;
            output += "<div class=arrow_left id=" + c + "arrow_left_iframe4" + c + " onclick=" + c + "javascript:goBack('iframe4')" + c + " title=" + c + "Go back" + c + "></div>" + e;
            output += "<iframe id="+c+"iframe4"+c+" src="+c+help_fenvora+c+" frameborder="+c+"0"+c+" scrolling="+c+"no"+c+" width="+c+"988px"+c+"></iframe>" + e;
            output += "</div>" + e;
            output += " </div>" + e;
            output += "</div>" + e;
            return output;
        }
        /// <summary>
        /// Writes the report header bar: a left label and value, a centered title with
        /// Inv_Tool_Version, and a right label and value. The hint becomes the bar's tooltip. A
        /// non-empty id also gives the bar an onClick that passes its own id to Show_Hide_tables;
        /// with an empty id there is no click handler.
        /// </summary>
        private string writemaintitle(string hint, string id, string leftname, string leftvalue, string rightname, string rightvalue)
        {
            string output = "";
            string title="";
            if (!empty(id))
            {
                title = " onClick="+c+"javascript:Show_Hide_tables(this.id)"+c;
            }
            output += open1000_row() + e;
            output += "<table class=head_line id="+c+id+c+" title="+c+hint+c+title+">" + e;
            output += " <td class=head_line_c><table class=head_line_c_t><td class=head_line_c_t_c1><b>" + leftname+ "</b></td><td class=head_line_c_t_c2>" + leftvalue+ "</td></table></td>" + e;
            output += " <td class=head_line_c_mid><b>JALLERIX Inventory Tool Report</b><p style=" + c + "font-size: 11px;" + c + ">version " + Inv_Tool_Version + "</td>" + e;
            output += " <td class=head_line_c><table class=head_line_c_t><td class=head_line_c_t_c1><b>" + rightname + "</b></td><td class=head_line_c_t_c2>" + rightvalue + "</td></table></td>" + e;
            output += "</table>" + e;
            output += close_row() + e;
            return output;
        }
        /// <summary>
        /// The class suffix is 1 when there is content and 0 otherwise, so a heading over an empty
        /// section gets the _0 style. The heading is omitted when text is empty. The content is
        /// wrapped in a log_2c table and is expected to be table rows such as those from line_2col.
        /// If both arguments are empty, the result is an empty string.
        /// </summary>
        private string writesmalltitle(string text, string content)
        {
            string output = "";
            string small_title_class="";
            if (!empty(content))
            {
                small_title_class = "1";
            }
            else
            {
                small_title_class = "0";
            }
            if (!empty(text))
            {
                output += "<table class=small_title_"+small_title_class+"><td>" + text + "</td></table>"+e;
            }
            if (!empty(content))
            {
                output += "<table class=log_2c>"+e+content+"</table>"+e;
            }
            return output;
        }
        /// <summary>
        /// The Show button, the click toggle and the content table are written only when
        /// right_element and tablecontent are both non-empty. If right_element is empty, the
        /// content is dropped entirely. The content table's id is right_element plus _TABLE,
        /// matching what Showtable is passed.
        /// </summary>
        public string writesmalltitlewithbuttons(string left_element, string title, string right_element, string right_element_pass, string tablecontent)
        {
            string output = "";
            string onclick = "";
            string table_title = "";
            string left_seg = "";
            string right_seg = "";
            string warning_seg = "";
            string small_title_class = "0";
            if (!empty(right_element) && !empty(tablecontent))
            {
                small_title_class = "1";
                table_title = " title=" + c + "'Click' to Show/Hide" + c;
                onclick = " onClick=" + c + "javascript:Showtable('" + right_element + "','" + right_element_pass + "')" + c;
                right_seg = "<input class=button id=" + right_element + "_BUTTON type=" + c + "button" + c + " value=" + c + "Show" + c + onclick + ">";
                // Any occurrence of the red color string in the content, wherever it appears, adds
                // the blinking warning marker next to the title.
                if ((Index(tablecontent, "#FF0000")) >= 0)
                {
                    warning_seg = "<b><font color=" + c + "#FF0000" + c + " title=" + c + "Errors found within tab. Click 'Show' to review." + c + "><blink>( ! )</blink></font></b>";
                }
                // With no left element, an empty full-height paragraph in the left cell carries
                // the same onclick, so clicks there also toggle the table.
                if (empty(left_element))
                {
                    left_seg = "<p style=" + c + "height:100%;" + c + onclick + "></p>";
                }

            }
            if (!empty(left_element) && !empty(tablecontent))
            {
                // left_element is used verbatim as the Import button's onClick script. The button
                // appears whenever content exists, even without a right_element.
                left_seg = "<input class=button title=" + c + "Import from the file" + c + " type=" + c + "button" + c + " value=" + c + "Import" + c + " onClick=" + c + left_element + c + ">";
            }
            output += "<table class=small_title_" + small_title_class+table_title + "><td class=button_cell>" + left_seg + "</td><td" + onclick + ">" + title + warning_seg + "</td><td class=button_cell>" + right_seg + "</td></table>"+e;
            if(!empty(right_element) && !empty(tablecontent))
            {
                output += "<table class=log id=" + c + right_element + "_TABLE" + c + "><td>"+e+tablecontent+"</td></table>"+e;
            }
            return output;
        }
        /// <summary>
        /// When text_bottom_2 is empty or exactly "0", the label is cleared, the status reads "Not
        /// Installed", and the _0 style is used with no button or warning marker. The content table
        /// is still appended if tablecontent is non-empty. For example, ("X", "Total installed
        /// modules:", "3", "ZALRIVIO", "", content) gives the _1 style, a Show button, and a window
        /// click that toggles ZALRIVIO_TABLE.
        /// </summary>
        public string writewindowtitle(string text_top, string text_bottom_1, string text_bottom_2, string right_element, string right_element_pass, string tablecontent)
        {
            string output = "";
            string table_title = "";
            string table_buttons = "";
            string warning_seg = "";
            string small_title_class = "0";
            if (!empty(text_bottom_2) && text_bottom_2!="0")
            {
                small_title_class = "1";
                if (!empty(right_element) && !empty(tablecontent))
                {
                    // The toggle handler sits on the whole window table, not on the button, so the
                    // button itself carries no onclick and works through the click on its
                    // enclosing table.
                    table_title = " title=" + c + "'Click' to Show/Hide items" + c + " onClick=" + c + "javascript:Showtable('" + right_element + "','" + right_element_pass + "')" + c;
                    table_buttons += "<input class=button id=" + right_element + "_BUTTON type=" + c + "button" + c + " value=" + c + "Show" + c + ">";
                }
                if ((Index(tablecontent, "#FF0000")) >= 0)
                {
                    warning_seg = "<b><font color=" + c + "#FF0000" + c + " title=" + c + "Errors found within tab. Click 'Show' to review." + c + " > <blink>( ! )</blink></font></b>";
                }
            }
            else
            {
                text_bottom_1 = "";
                text_bottom_2 = "Not Installed";
            }
            output += "<table class=window"+ table_title + ">"+e;
            output += " <tr><td class=window_top_" + small_title_class + ">" + text_top + "</td></tr>" + e;
            output += " <tr class=window_bottom_" + small_title_class + "><td><table class=window_bottom_" + small_title_class + "><td class=button_cell></td><td><b>" + text_bottom_1 + "</b> " + text_bottom_2 + warning_seg+"</td><td class=button_cell>" + table_buttons + "</td></table></td></tr>" + e;
            output += "</table>";
            if (!empty(tablecontent))
            {
                output +=e+ "<table class=window_content id=" + c + right_element + "_TABLE" + c + "><tr><td>"+e+tablecontent+"</tr></td></table>";
            }
            return output;
        }
        /// <summary>
        /// Has the same layout and "Not Installed" rule as writewindowtitle, but table_onclick and
        /// table_buttons are never filled. No toggle handler or Show button is written, while the
        /// red warning marker and the content table still are.
        /// </summary>
        public string writewindowtitleFSNotify(string text_top, string text_bottom_1, string text_bottom_2, string right_element, string right_element_pass, string tablecontent)
        {
            string output = "";
            string table_onclick = "";
            string table_buttons = "";
            string warning_seg = "";
            string small_title_class = "0";
            if (!empty(text_bottom_2) && text_bottom_2 != "0")
            {
                small_title_class = "1";
               
                if ((Index(tablecontent, "#FF0000")) >= 0)
                {
                    warning_seg = "<b><font color=" + c + "#FF0000" + c + " title=" + c + "Errors found within tab. Click 'Show' to review." + c + " > <blink>( ! )</blink></font></b>";
                }
            }
            else
            {
                text_bottom_1 = "";
                text_bottom_2 = "Not Installed";
                
            }
            output += "<table class=window" + table_onclick + ">" + e;
            output += " <tr><td class=window_top_" + small_title_class + ">" + text_top + "</td></tr>" + e;
            output += " <tr class=window_bottom_" + small_title_class + "><td><table class=window_bottom_" + small_title_class + "><td class=button_cell></td><td><b>" + text_bottom_1 + "</b> " + text_bottom_2 + warning_seg + "</td><td class=button_cell>" + table_buttons + "</td></table></td></tr>" + e;
            output += "</table>";
            if (!empty(tablecontent))
            {
                output += e + "<table class=window_content id=" + c + right_element + "_TABLE" + c + "><tr><td>" + e + tablecontent + "</tr></td></table>";
            }
            return output;
        }
        /// <summary>
        /// Returns a table row only when both the label and the value are non-empty, so a missing
        /// value removes the whole line instead of showing a blank cell.
        /// </summary>
        private string line_2col(string text, string text1)
        {
            string output = "";
            if (!empty(text) & !empty(text1))
            {
                output += "<tr><td>"+text+"</td><td>"+text1+"</td></tr>"+e;
            }
            return output;
        }
        /// <summary>
        /// Wraps the given text in a water_print div followed by a line ending.
        /// </summary>
        private string water_print(string title)
        {
            return "<div class=water_print>" + title + "</div>" + e;
        }
        /// <summary>
        /// Returns the fixed trademark notice line that goes at the foot of the report.
        /// </summary>
        private string writefootline()
        {
            return "<div class=foot_line_text>The names of actual companies and products mentioned herein may be the trademarks of their respective owners.</div>" + e;
        }
        /// <summary>
        /// Each open helper returns only an opening div, and the caller must add the matching
        /// close. close1000_tab, close_col and close_row all return the same closing tag, so
        /// nesting is kept correct by count and order, not by matching types.
        /// </summary>
        private string open1000_tab()
        {
            return "<div class=0border_1000>";
        }
        private string close1000_tab()
        {
            return "</div>";
        }
        private string open1000_row()
        {
            return "<div class=row_1000>";
        }
        private string open_col_l()
        {
            return "<div class=column_l>";
        }
        private string open_col_r()
        {
            return "<div class=column_r>";
        }
        private string open_col_1000()
        {
            return "<div class=column1000>";
        }
        private string close_col()
        {
            return "</div>";
        }
        private string close_row()
        {
            return "</div>";
        }
        /// <summary>
        /// Appends the line and e to the html field. The page is built by calling this repeatedly
        /// in output order.
        /// </summary>
        public void h(string line)
        {
            html += line + e;
        }
        /// <summary>
        /// Disposes the components container only when called with disposing set, since managed
        /// objects must not be touched during finalization, and then passes the call to the base
        /// form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Sets up a fixed, non-maximizable window of 356 by 181 at the center of the screen, with
        /// a stretched background image and an icon loaded from resources. Pixels matching
        /// TransparencyKey are drawn transparent, and Form1_Load is attached to Load. SuspendLayout
        /// and ResumeLayout(false) apply all the settings as one batch without an immediate layout
        /// pass.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLight;
            this.BackgroundImage = global::WindowsFormsApplication1.Properties.Resources._1;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(356, 181);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TransparencyKey = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(0)))), ((int)(((byte)(64)))));
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);

        }
    }
}
