/*
 * Collects the helpers the diagnostic form relies on. Small file and registry wrappers turn
 * exceptions into a false or empty result. readfile turns a log file into an HTML fragment and
 * flags error lines. codetognr and decodetohta pack an .hta report into nested zips inside
 * Temp_Folder and unpack it again. Recursive walks dump registry trees as HTML text. Every failure
 * goes through error(), which adds to shared per-location counters and stores the event in the
 * eventsinfo array. Registry dumps accumulate in the shared tmpregkey field, so they must start
 * from the enumerate wrappers. preparereport writes the html field to disk after createhtml runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Management;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.Win32;

namespace WindowsFormsApplication1
{
    public partial class Form1 : Form
    {
        #region "GENERAL SUBS"
        /// <summary>
        /// Reports reachability of a host as a display string. The result depends only on whether
        /// Send throws: a completed Send gives "True" whatever the reply status. An exception gives
        /// a warning event and a "False" passed through addredcolor.
        /// </summary>
        private string ping(string name)
        {
            Ping pinger = new Ping();
            PingOptions options = new PingOptions();
            options.DontFragment = true;

            // A 32-character ASCII payload, so the echo request carries 32 bytes of data.
            string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
            byte[] buffer = Encoding.ASCII.GetBytes(data);
            int timeout = 120; //Set a Timeout value
            try
            {
                // Send blocks for at most the 120 ms timeout. A host that fails to answer in time
                // still returns a reply object, which lands in one of the two branches below
                // rather than the catch.
                PingReply reply = pinger.Send(name, timeout, buffer, options);
                if (reply.Status == IPStatus.Success)
                {
                    return "True";
                }
                else
                {
                    return "True";
                }
            }
            catch
            {
                // Recorded as a "W" event, so error() counts it as a warning, not an error, for
                // its location.
                error("W", "NOAH", "Access to NOAH Server Denied: " + name, "Please check whether NOAH Server is turned ON and accessible.", "0", "NOAH", "");
                return addredcolor("False");
            }
        }

        /// <summary>
        /// Passes Directory.Exists straight through. That call gives false on a null or empty path
        /// or when access is denied, instead of throwing.
        /// </summary>
        private bool directory_exists(string tmp_path)
        {
            if (Directory.Exists(tmp_path))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// CreateDirectory also builds any missing parent folders, and an existing folder counts as
        /// success. Only an exception, such as an invalid path or a denied write, gives false.
        /// </summary>
        private bool directory_create(string tmp_path)
        {
            try
            {
                System.IO.Directory.CreateDirectory(tmp_path);
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Passes File.Exists straight through. That gives false, without throwing, for null,
        /// empty, unreadable or directory paths.
        /// </summary>
        private bool file_exists(string tmp_path)
        {
            if (System.IO.File.Exists(tmp_path))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes a file and reports success as a bool, never throwing. Callers use it both to
        /// clean up and to clear a destination before a copy or move.
        /// </summary>
        private bool file_delete(string tmp_path)
        {
            try
            {
                // Clearing the attributes first lets a read-only file be deleted. If the file is
                // missing, the exception is swallowed and the delete below still runs.
                System.IO.File.SetAttributes(tmp_path, System.IO.FileAttributes.Normal);
            }
            catch
            {
            }

            try
            {
                // File.Delete does not throw for a missing file in an existing folder, so that
                // case returns true. A locked file or a missing folder returns false.
                System.IO.File.Delete(tmp_path);
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Copies a file over any existing destination and gives false on any failure instead of
        /// throwing.
        /// </summary>
        private bool file_copy(string tmp_source, string tmp_dest)
        {
            // File.Copy without the overwrite flag throws if the destination exists, so it is
            // removed first. The destination is deleted even when the copy then fails, for example
            // because the source is missing.
            file_delete(tmp_dest);
            try
            {
                System.IO.File.Copy(tmp_source, tmp_dest);
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Renames or moves a file, replacing any existing destination, and gives false on failure.
        /// </summary>
        private bool file_move(string tmp_source, string tmp_dest)
        {
            // File.Move throws when the destination exists, so the target is cleared first.
            // codetognr and decodetohta rely on this to rename files in place over earlier
            // leftovers.
            file_delete(tmp_dest);
            try
            {
                System.IO.File.Move(tmp_source, tmp_dest);
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Checks that a file can be opened for reading. Returns "True", or "False" passed through
        /// addredcolor, and logs a SYSTEM event on tab "2". An empty path, a missing file and a
        /// failed open each give their own message.
        /// </summary>
        private string checkfileaccess(string path)
        {
            string ok = "True";
            if (!empty(path))
            {
                if (System.IO.File.Exists(path))
                {
                    try
                    {
                        // Opening a StreamReader is the actual test. Nothing is read, and a lock
                        // or permission problem shows up as an exception here.
                        using (System.IO.StreamReader r = new System.IO.StreamReader(path))
                        {
                            r.Close();
                        }
                    }
                    catch
                    {
                        ok = addredcolor("False");
                        error("E", "SYSTEM", "Access to : " + path, " denied. Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "2", "OSPROPERTIES", "");
                    }
                }
                else
                {
                    ok = addredcolor("False");
                    error("E", "SYSTEM", path + " doesn't exist.", "Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "2", "OSPROPERTIES", "");
                }
            }
            else
            {
                ok = addredcolor("False");
                error("E", "SYSTEM", "Empty path.", "Please check your user account permission. If you are not sure how to do it, please ask your IT support for guidance.", "2", "OSPROPERTIES", "");
            }
            return ok;
        }

        /// <summary>
        /// Returns the whole file as an HTML fragment: each line is HTML-encoded and followed by
        /// "&lt;/br&gt;". Lines mentioning ERROR, ERR: or OUTOFMEMORYEXCEPTION (any case) are also
        /// passed through addredcolor and recorded as error events. An empty path returns "" with
        /// no event. On a read failure the lines gathered so far are still returned.
        /// </summary>
        private string readfile(string path)
        {
            string line = "";
            string errmsg = "";
            string tmperror = "";
            string eventmsg = "";
            string suggestion = "";
            string Tab = "";
            if (!empty(path))
            {
                if (System.IO.File.Exists(path))
                {
                    try
                    {
                        using (System.IO.StreamReader file = new System.IO.StreamReader(path))
                        {
                            while (!object.ReferenceEquals((line = file.ReadLine()), null))
                            {
                                // Encoding happens before matching, so the keyword search and the
                                // red wrapping both work on the escaped text. The same text is
                                // then added to the fragment.
                                line = WebUtility.HtmlEncode(line);
                                //If Log contains "ERROR" then LOG to LOGTABLE in red
                                if (!(Index(line, "ERROR") < 0 & Index(line, "ERR:") < 0) | !(Index(line, "OUTOFMEMORYEXCEPTION") < 0))
                                {
                                    // The per-line fields are reset for each flagged line.
                                    // tmperror is declared outside the loop, so it keeps the
                                    // location chosen on an earlier line of the same file.
                                    suggestion = "";
                                    eventmsg = "";
                                    suggestion = "";
                                    Tab = "";

                                    // An out-of-memory line gets a fixed suggestion and message.
                                    // Because eventmsg is then non-empty, the file checks below
                                    // add a "Found in ..." suffix instead of quoting the line.
                                    if (!(Index(line, "OUTOFMEMORYEXCEPTION") < 0))
                                    {
                                        suggestion = "Please updates your graphic card drivers, or disable Hardware Acceleration. To disable Hardware Acceleration (for Windows XP), please go to: 'Start' - 'Settings' – 'Control Panel' – 'Display' – 'Settings' – 'Advanced' – 'Troubleshoot', and drag the slider to 'None'.";
                                        eventmsg = "WPF Memory leak issue.";
                                    }

                                    // The chain of path checks picks the event location and tab
                                    // from a substring of the upper-cased path. Every check runs,
                                    // so when a path matches two of them the later one sets
                                    // tmperror and Tab. Example: ...\Solus.log matches only
                                    // "SOLUS.LOG", giving location SOLUS2 and tab S2LOGFILE.
                                    if (!(Index(path, "TALRELIO2.LOG") < 0))
                                    {
                                        tmperror = "TALRELIO2";
                                        Tab = "A2LOGFILE";
                                        if (empty(eventmsg))
                                        {
                                            eventmsg = "Error within 'Talrelio2.log' file : <br>" + line;
                                        }
                                        else
                                        {
                                            eventmsg = eventmsg + " Found in 'Talrelio2.log'.";
                                        }
                                    }

                                    if (!(Index(path, "SOLUS.LOG") < 0))
                                    {
                                        tmperror = "SOLUS2";
                                        Tab = "S2LOGFILE";
                                        if (empty(eventmsg))
                                        {
                                            eventmsg = "Error within 'Solus2.log' file : <br>" + line;
                                        }
                                        else
                                        {
                                            eventmsg = eventmsg + " Found in 'Solus2.log'.";
                                        }
                                    }

                                    if (!(Index(path, "APPRAISE.LOG") < 0))
                                    {
                                        tmperror = "APPRAISE1";
                                        Tab = "AP1LOGFILE";
                                        if (empty(eventmsg))
                                        {
                                            eventmsg = "Error within 'Appraise.log' file : <br>" + line;
                                        }
                                        else
                                        {
                                            eventmsg = eventmsg + " Found in 'Appraise.log'.";
                                        }
                                    }

                                    if (!(Index(path, "RS.TXT") < 0))
                                    {
                                        tmperror = "TALRELIO3";
                                        Tab = "A3LOGFILE";

                                        if (empty(eventmsg))
                                        {
                                            eventmsg = "Error within 'ApplicationLog_RS.txt' log file : <br>" + line;
                                        }
                                        else 
                                        {
                                            eventmsg = eventmsg + " Found in 'ApplicationLog_RS.txt'.";
                                        }
                                    }

                                    if (!(Index(path, "BT.TXT") < 0))
                                    {
                                        tmperror = "SOLUSPRO";
                                        Tab = "SPROLOGFILE";
                                        if (empty(eventmsg))
                                        {
                                            eventmsg = "Error within 'ApplicationLog_BT.txt' log file : <br>" + line;
                                        }
                                        else
                                        {
                                            eventmsg = eventmsg + " Found in 'ApplicationLog_BT.txt'.";
                                        }
                                    }

                                    if (!(Index(path, "IN.TXT") < 0))
                                    {
                                        tmperror = "APPRAISE2";
                                        Tab = "AP2LOGFILE";
                                        if (empty(eventmsg))
                                        {
                                            eventmsg = "Error within 'ApplicationLog_IN.txt' log file : <br>" + line;
                                        }
                                        else
                                        {
                                            eventmsg = eventmsg + " Found in 'ApplicationLog_IN.txt'.";
                                        }
                                    }

                                    if (!(Index(path, "DV.TXT") < 0))
                                    {
                                        tmperror = "BELLERA1";
                                        Tab = "BELLERA1LOGFILE";
                                        if (empty(eventmsg))
                                        {
                                            eventmsg = "Error within 'ApplicationLog_DV.txt' log file : <br>" + line;
                                        }
                                        else
                                        {
                                            eventmsg = eventmsg + " Found in 'ApplicationLog_DV.txt'.";
                                        }
                                    }

                                    // When no known file matched, the upper-cased path itself
                                    // becomes the location. error() records events only for the
                                    // location names it lists, so such lines are still coloured
                                    // red here but no event is stored.
                                    if (empty(tmperror))
                                    {
                                        tmperror = path.ToUpper();
                                    }

                                    // The location doubles as the table name, so the event is
                                    // filed under the same key it is counted under.
                                    error("E", tmperror, eventmsg, suggestion, "0", tmperror, Tab);
                                    line = addredcolor(line);
                                }

                                // Every line, flagged or not, is added to the returned fragment in
                                // file order.
                                errmsg = errmsg + line + "</br>";
                            }
                            file.Close();
                        }
                    }
                    catch
                    {
                        // Reached if the file cannot be opened or a read fails partway. The event
                        // goes to SYSTEM on tab "2".
                        error("E", "SYSTEM", "Can't read the file : " + path, "Please check your user account permission. Please check your Hard Drive structure. If you are not sure how to do it, please ask your IT support for guidance.", "2", "OSPROPERTIES", "");
                    }
                }
                else
                {
                    error("E", "SYSTEM", "File doesn't exist : " + path, "Please check your user account permission. Please start the Fitting Software to create the log file.", "2", "OSPROPERTIES", "");
                }
            }
            return errmsg;
        }

        /// <summary>
        /// Packs an .hta report into the .jalvivik format. x.hta becomes x.jalvivik, which is zipped as entry
        /// "x.jalvivik" and renamed back to x.jalvivik; the result is zipped and renamed once more. The final
        /// x.jalvivik is a zip whose only entry is a zip whose only entry is the HTML. Any failed step
        /// returns false and may leave intermediate files in Temp_Folder.
        /// </summary>
        private bool codetognr(string filename, string sourcepath, string targetpath)
        {
            string outpath = "";
            string extension = "";

            // Uses the non-short-circuit | so all three are tested, but any empty argument stops
            // packing before any file is touched.
            if (empty(filename) | empty(sourcepath) | empty(targetpath))
            {
                return false;
            }

            // Both folders get a trailing backslash so that names can be joined by plain
            // concatenation, for example "C:\Out" becomes "C:\Out\".
            sourcepath = checkslash(sourcepath);
            targetpath = checkslash(targetpath);

            try
            {
                outpath = Path.GetFileNameWithoutExtension(filename);
            }
            catch
            {
                return false;
            }

            try
            {
                extension = Path.GetExtension(filename);
            }
            catch
            {
                return false;
            }

            // Only .hta input is packed; the check ignores case, so "Report.HTA" passes.
            if (extension.ToUpper() != ".HTA")
            {
                return false;
            }

            // Each folder is tested by writing and deleting a scratch file. A failure logs a
            // SYSTEM event through accesstopath before false is returned.
            if (!accesstopath("", Temp_Folder) || !accesstopath("", sourcepath) || !accesstopath("", targetpath))
            {
                return false;
            }

            // Work happens inside Temp_Folder. When the source folder is already Temp_Folder,
            // nothing is copied and the move below renames the original file itself.
            if (sourcepath.ToUpper() != Temp_Folder.ToUpper())
            {
                if (!file_copy(sourcepath + filename, Temp_Folder + filename))
                {
                    return false;
                }
            }

            //Rename from .hta to .jalvivik
            if (!file_move(Temp_Folder + filename, Temp_Folder + outpath + ".jalvivik"))
            {
                return false;
            }

            // The entry name is outpath + ".jalvivik". decodetohta relies on this name after unpacking,
            // to find and rename the inner file.
            if (!CompressFile(Temp_Folder + outpath + ".jalvivik", Temp_Folder + outpath + ".zip", outpath + ".jalvivik"))
            {
                return false;
            }

            //Rename from .zip to .jalvivik
            if (!file_move(Temp_Folder + outpath + ".zip", Temp_Folder + outpath + ".jalvivik"))
            {
                return false;
            }

            // Second wrap: the one-entry zip just renamed to .jalvivik is zipped again under the
            // same entry name, giving the two levels that decodetohta unpacks.
            if (!CompressFile(Temp_Folder + outpath + ".jalvivik", Temp_Folder + outpath + ".zip", outpath + ".jalvivik"))
            {
                return false;
            }

            //Rename from .zip to .jalvivik
            if (!file_move(Temp_Folder + outpath + ".zip", Temp_Folder + outpath + ".jalvivik"))
            {
                return false;
            }

            // Removes the source .hta. When sourcepath is Temp_Folder that file was already
            // renamed away, and deleting the missing file still returns true.
            if (!file_delete(sourcepath + filename))
            {
                return false;
            }

            // The target file is deleted before the move, so an existing .jalvivik of the same name is
            // replaced.
            if (!file_move(Temp_Folder + outpath + ".jalvivik", targetpath + outpath + ".jalvivik"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reverses codetognr. x.jalvivik is renamed to x.zip and unpacked; the extracted entry is
        /// renamed to .zip and unpacked again; the innermost x.jalvivik is renamed to x.hta and moved to
        /// targetpath. The output name comes from the innermost entry, not from the input file
        /// name.
        /// </summary>
        private bool decodetohta(string filename, string sourcepath, string targetpath)
        {
            string outpath = "";
            string outpath1 = "";
            string extension = "";
            string tempfile;

            // All three arguments must be non-empty before any file is touched.
            if (empty(filename) | empty(sourcepath) | empty(targetpath))
            {
                return false;
            }

            sourcepath = checkslash(sourcepath);
            targetpath = checkslash(targetpath);

            try
            {
                outpath = Path.GetFileNameWithoutExtension(filename);
            }
            catch
            {
                return false;
            }

            try
            {
                extension = Path.GetExtension(filename);
            }
            catch
            {
                return false;
            }

            // Only .jalvivik input is accepted; the comparison ignores case.
            if (extension.ToUpper() != ".JALVIVIK")
            {
                return false;
            }

            if (!accesstopath("", Temp_Folder) || !accesstopath("", sourcepath) || !accesstopath("", targetpath))
            {
                return false;
            }

            // As in codetognr, the input is copied into Temp_Folder unless it already lives there,
            // and all unpacking happens in that folder.
            if (sourcepath.ToUpper() != Temp_Folder.ToUpper())
            {
                if (!file_copy(sourcepath + filename, Temp_Folder + filename))
                {
                    return false;
                }
            }

            //Rename from jalvivik to zip
            if (!file_move(Temp_Folder + outpath + ".jalvivik", Temp_Folder + outpath + ".zip"))
            {
                return false;
            }

            // Unpacks the outer zip into Temp_Folder and returns the name of the extracted entry.
            // For a file made by codetognr that is outpath + ".jalvivik", for example
            // "report.jalvivik".
            tempfile = DecompressFile(Temp_Folder + outpath + ".zip", Temp_Folder);

            if (empty(tempfile))
            {
                return false;
            }

            try
            {
                // From here on, names come from the entry, so an input renamed to other.jalvivik
                // still yields report.hta if its entry is report.jalvivik.
                outpath1 = Path.GetFileNameWithoutExtension(tempfile);
            }
            catch
            {
                return false;
            }

            // The outer zip has been unpacked and is removed before the inner file is renamed to
            // the same kind of name.
            if (!file_delete(Temp_Folder + outpath + ".zip"))
            {
                return false;
            }

            // The extracted entry is itself a zip, so it is renamed to .zip to be unpacked the
            // same way. Example: report.jalvivik becomes report.zip.
            if (!file_move(Temp_Folder + tempfile, Temp_Folder + outpath1 + ".zip"))
            {
                return false;
            }

            // The second unpacking yields the innermost entry, which holds the original HTML under
            // a .jalvivik name.
            tempfile = DecompressFile(Temp_Folder + outpath1 + ".zip", Temp_Folder);

            if (empty(tempfile))
            {
                return false;
            }

            try
            {
                outpath1 = Path.GetFileNameWithoutExtension(tempfile);
            }
            catch
            {
                return false;
            }

            // Removes the inner zip. outpath1 is recomputed from the innermost entry before this
            // line, so the zip deleted is named after that entry.
            if (!file_delete(Temp_Folder + outpath1 + ".zip"))
            {
                return false;
            }

            //Rename from jalvivik to hta
            if (!file_move(Temp_Folder + outpath1 + ".jalvivik", Temp_Folder + outpath1 + ".hta"))
            {
                return false;
            }

            // The source .jalvivik is deleted only after both levels unpacked. When sourcepath is
            // Temp_Folder, it was already renamed to .zip and deleted, and this delete still
            // reports true.
            if (!file_delete(sourcepath + filename))
            {
                return false;
            }

            // The move deletes any existing target of the same name first, so an older .hta in
            // targetpath is replaced.
            if (!file_move(Temp_Folder + outpath1 + ".hta", targetpath + outpath1 + ".hta"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes a new zip at destinationfile holding sourcefile as a single deflated entry called
        /// filename. Returns false on empty arguments or any exception.
        /// </summary>
        private bool CompressFile(string sourcefile, string destinationfile, string filename)
        {
            if (empty(sourcefile) | empty(destinationfile) | empty(filename))
            {
                return false;
            }
            try
            {
                // Removes any earlier zip at the destination so that Create starts a fresh archive
                // rather than failing on an existing file.
                file_delete(destinationfile);
                ZipStorer zip = ZipStorer.Create(destinationfile, "");
                // The third argument sets the entry name inside the archive, independent of the
                // source file's own name on disk.
                zip.AddFile(ZipStorer.Compression.Deflate, sourcefile, filename, "");
                zip.Close();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Extracts every entry of a zip into destinationpath, flattening any folder parts of the
        /// names. Returns the file name of the last entry extracted, or "" on empty arguments. On
        /// an exception it returns whatever name was set before it, so a non-empty result can come
        /// from an extraction that stopped partway.
        /// </summary>
        private string DecompressFile(string sourcefile, string destinationpath)
        {
            string filename = "";

            if (empty(sourcefile) | empty(destinationpath))
            {
                return filename;
            }

            try
            {
                
                ZipStorer zip = ZipStorer.Open(sourcefile, FileAccess.Read);

                // Entries are read from the central directory, the zip's index of its contents.
                List<ZipStorer.ZipFileEntry> dir = zip.ReadCentralDir();

                foreach (ZipStorer.ZipFileEntry entry in dir)
                {
                    try
                    {
                        // Path.GetFileName keeps only the last part of the stored name, so
                        // "a/b/c.txt" is written as destinationpath + "c.txt".
                        filename = Path.GetFileName(entry.FilenameInZip);
                    }
                    catch 
                    {
                        return "";
                    }
                    // Any existing file of that name is removed first so that extraction writes a
                    // fresh copy.
                    file_delete(destinationpath + filename);
                    zip.ExtractFile(entry, destinationpath + filename);
                }
                zip.Close();
            }
            catch
            {
                return filename;
            }
            return filename;
        }

        /// <summary>
        /// Creates or opens the key under HKEY_CLASSES_ROOT and optionally sets its default value.
        /// Returns false on any exception, such as a lack of write rights to that hive.
        /// </summary>
        private bool createkey_classesroot(string tmp_key, string tmp_key_value)
        {
            RegistryKey tmp_reg = null;
            try
            {
                tmp_reg = Registry.ClassesRoot.CreateSubKey(tmp_key);
                // The empty value name passed to SetValue targets the key's default value. An
                // empty argument leaves it untouched, so the key is only created.
                if (!empty(tmp_key_value))
                {
                    tmp_reg.SetValue("", tmp_key_value);
                }
                tmp_reg.Close();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Case-insensitive only in one direction: where is upper-cased but to_find is not. Callers
        /// must therefore pass to_find in upper case. Example: Index("c:\temp\Solus.log",
        /// "SOLUS.LOG") gives 8, while "Solus.log" gives -1. An empty where, or a null to_find that
        /// throws, gives -1.
        /// </summary>
        private int Index(string where, string to_find)
        {
            if (empty(where))
            {
                return -1;
            }
            else
            {
                try
                {
                    // ToUpper uses the current culture.
                    return where.ToUpper().IndexOf(to_find);
                }
                catch
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Turns a bool into display text: true gives "True", and false gives "False" passed
        /// through addredcolor.
        /// </summary>
        private string conv_to_string(bool tmp_bool)
        {
            string tmp = "";
            try
            {
                tmp = tmp_bool.ToString();
            }
            catch
            {
                tmp = "";
            }
            // Only false results are coloured, so failures stand out in the report.
            if (!tmp_bool)
            {
                tmp = addredcolor(tmp);
            }
            return tmp;
        }

        /// <summary>
        /// Makes a folder path end in a backslash: "C:\Temp" becomes "C:\Temp\", while "C:\Temp\"
        /// is unchanged. Null or empty input becomes "".
        /// </summary>
        private string checkslash(string arg)
        {
            if (!empty(arg))
            {
                // Comparing the last character avoids doubling an existing backslash.
                if (arg.Substring(arg.Length - 1) != "\\")
                {
                    arg = arg + "\\";
                }
            }
            else
            {
                arg = "";
            }
            return arg;
        }

        /// <summary>
        /// Treats null and "" alike. Whitespace-only strings are not empty here.
        /// </summary>
        private bool empty(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// True when the path opens as a key under HKEY_LOCAL_MACHINE. OpenSubKey gives null for a
        /// missing key, and access errors are caught, so both give false.
        /// </summary>
        bool LMregkeyexist(string arg)
        {
            RegistryKey key;
            try
            {
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(arg);
                if (key != null)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same test as LMregkeyexist, against HKEY_CURRENT_USER.
        /// </summary>
        static bool CUregkeyexist(string arg)
        {
            RegistryKey key;
            try
            {
                key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(arg);
                if (key != null)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads a value from HKEY_LOCAL_MACHINE as a string, or "" when either argument is empty
        /// or nothing can be read. A key that is missing or unreadable gets one retry under the
        /// Wow6432Node view of the same path.
        /// </summary>
        private string readLMregkey(string arg, string arg1)
        {
            string value = "";
            object myValue;
            myValue = null;

            if (empty(arg) | empty(arg1))
            {
                return "";
            }

            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(arg);
                // If the key is missing, OpenSubKey gives null and this call throws, which sends a
                // missing key into the fallback below. A missing value in an existing key gives
                // null, and "" is returned with no fallback.
                myValue = key.GetValue(arg1);
                if (myValue != null)
                {
                    value = myValue.ToString();
                }
            }
            catch
            {
                // Only paths longer than eight characters are retried, since the first eight are
                // cut off next.
                if (arg.Length > 8)
                {
                    // Dropping the first eight characters of a path that starts with "SOFTWARE"
                    // leaves the rest with its leading backslash. Example: "SOFTWARE\Vendor\App"
                    // becomes "\Vendor\App" and then "SOFTWARE\Wow6432Node\Vendor\App".
                    arg = arg.Substring(8);
                    arg = "SOFTWARE\\Wow6432Node" + arg;

                    value = "";

                    // The retry runs only when the rewritten key exists and still starts with
                    // SOFTWARE; otherwise "" is returned.
                    if (LMregkeyexist(arg) & Index(arg, "SOFTWARE") == 0)
                    {
                        try
                        {
                            RegistryKey key = Registry.LocalMachine.OpenSubKey(arg);
                            myValue = key.GetValue(arg1);
                            if (myValue != null)
                            {
                                value = myValue.ToString();
                            }
                        }
                        catch
                        {
                            value = "";
                        }
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Reads a value from HKEY_CURRENT_USER as a string, or "". A key that fails to read gets
        /// one retry under a Wow6432Node path built the same way as in readLMregkey.
        /// </summary>
        private string readCUregkey(string arg, string arg1)
        {
            string value = "";
            object myValue;
            myValue = null;

            if (empty(arg) | empty(arg1))
            {
                return value = "";
            }

            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(arg);
                myValue = key.GetValue(arg1);
                if (myValue != null)
                {
                    value = myValue.ToString();
                }
            }
            catch
            {
                // The path is rewritten as in readLMregkey: the first eight characters are dropped
                // and "SOFTWARE\Wow6432Node" is put in front.
                if (arg.Length > 8)
                {
                    arg = arg.Substring(8);
                    arg = "SOFTWARE\\Wow6432Node" + arg;

                    value = "";

                    if (LMregkeyexist(arg) & Index(arg, "SOFTWARE") == 0)
                    {
                        try
                        {
                            RegistryKey key = Registry.CurrentUser.OpenSubKey(arg);
                            myValue = key.GetValue(arg1);
                            if (myValue != null)
                            {
                                value = myValue.ToString();
                            }
                        }
                        catch
                        {
                            value = "";
                        }
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Checks that the current user can write to a folder by creating and deleting a randomly
        /// named empty file there. Returns true only when both steps succeed. A failed create logs
        /// an event and returns false; a failed delete returns false with no event.
        /// </summary>
        private bool accesstopath(string errorsource, string path)
        {
            string location = "";
            string suggestion = "";
            path = checkslash(path);

            if (empty(errorsource))
            {
                errorsource = "SYSTEM";
            }

            try
            {
                // A random name avoids clashing with, or overwriting, an existing file in the
                // folder being tested.
                string path3 = path + System.IO.Path.GetRandomFileName();
                using (System.IO.StreamWriter file = System.IO.File.CreateText(path3))
                {
                    file.Close();
                }
                // file_delete swallows its own errors, so a file that was created but cannot be
                // removed gives false here without reaching the catch.
                if (file_delete(path3))
                {
                    return true;
                }
                return false;
            }

            catch
            {
                // errorsource has already been set to "SYSTEM" when empty, so this branch applies:
                // tab "0" and the upper-cased source as the table name.
                if (!empty(errorsource))
                {
                    location = "0";
                    suggestion = errorsource.ToUpper();
                }
                else
                {
                    location = "2";
                    suggestion = "OSPROPERTIES";
                }
                // ZALRIVIO and AURICAL events use tab "3"; other sources use the tab chosen above.
                if (errorsource.ToUpper() == "ZALRIVIO" | errorsource.ToUpper() == "AURICAL")
                {
                    location = "3";
                }
                error("E", errorsource, "Access to path denied : " + path, "Please check your user account permission. Please use Administrator account. If you are not sure how to do it, please ask your IT support for guidance.", location, suggestion, "");
                return false;
            }
        }


        /// <summary>
        /// Gives a text dump of every subkey below keyPath under HKEY_CURRENT_USER, or "" for an
        /// empty path. The shared tmpregkey field is cleared before and after, so each call starts
        /// clean and leaves nothing behind.
        /// </summary>
        public string enumerateCUKeys(string keyPath)
        {
            string value = "";
            // enumerateCUKeysMain only appends to tmpregkey, so it must be cleared here or an
            // earlier dump would be repeated.
            tmpregkey = "";
            if (!empty(keyPath))
            {
                enumerateCUKeysMain(keyPath);
            }
            if (!empty(tmpregkey))
            {
                value = tmpregkey;
            }
            // Cleared again so that the LM walk, which shares this field, starts empty even if
            // called directly.
            tmpregkey = "";
            return value;
        }

        /// <summary>
        /// Walks the subtree depth-first. For each subkey it adds the full path, one " name kind
        /// data" line per value, and a blank line, then descends into that subkey before its next
        /// sibling. The values of keyPath itself are not listed. Returns the shared buffer.
        /// </summary>
        public string enumerateCUKeysMain(string keyPath)
        {
            RegistryKey currentSubKey = Registry.CurrentUser;

            try
            {
                // A missing keyPath gives null here, and the next call throws into the catch,
                // which logs "doesn't exist".
                RegistryKey subKey = currentSubKey.OpenSubKey(keyPath);

                string[] subKeyValues = subKey.GetSubKeyNames();
                foreach (string subKeyValue in subKeyValues)
                {
                    string regKeyValueName = keyPath + @"\" + subKeyValue;
                    RegistryKey myKey = currentSubKey.OpenSubKey(regKeyValueName);
                    string[] valueNames = myKey.GetValueNames();
                    // Every piece is HTML-encoded before joining, so registry text with < or &
                    // cannot break the report markup.
                    tmpregkey = tmpregkey + WebUtility.HtmlEncode(regKeyValueName) + "</br>";
                    foreach (string valueName in valueNames)
                    {
                        string validateValueName = valueName.ToString();
                        string validateTypeValue = myKey.GetValueKind(valueName).ToString();
                        // An exception at any point, for example a value whose data cannot be
                        // read, ends the loop at this level. The remaining siblings are skipped
                        // and one event naming keyPath is logged, while the text already gathered
                        // is kept.
                        string validateDataValue = myKey.GetValue(valueName).ToString();
                        tmpregkey = tmpregkey + " " + WebUtility.HtmlEncode(validateValueName) + " " + WebUtility.HtmlEncode(validateTypeValue) + " " + WebUtility.HtmlEncode(validateDataValue) + "</br>";
                    }
                    tmpregkey = tmpregkey + "</br>";

                    // The recursion goes through the full path from the hive root, so each level
                    // opens its key again from the top.
                    enumerateCUKeysMain(regKeyValueName);
                }
            }
            catch 
            {
                // Each level that fails logs its own SYSTEM event on tab "2", so one bad subtree
                // can add several events.
                error("E", "SYSTEM", keyPath + " doesn't exist", "Please check your user account permission. If the current user account belongs to Administrators, registry might be corrupted.", "2", "OSPROPERTIES", "");
            }
            return tmpregkey;
        }

        /// <summary>
        /// Same wrapper as enumerateCUKeys for HKEY_LOCAL_MACHINE, sharing the tmpregkey buffer.
        /// </summary>
        public string enumerateLMKeys(string keyPath)
        {
            string value = "";
            tmpregkey = "";
            if (!empty(keyPath))
            {
                enumerateLMKeysMain(keyPath);
            
            }
            if (!empty(tmpregkey))
            {
                value = tmpregkey;
            }
            tmpregkey = "";
            return value;
        }

        /// <summary>
        /// Same depth-first walk as enumerateCUKeysMain, run against HKEY_LOCAL_MACHINE. It appends
        /// to tmpregkey and logs each failing level the same way.
        /// </summary>
        public string enumerateLMKeysMain(string keyPath)
        {
            RegistryKey currentSubKey = Registry.LocalMachine;

            try
            {
                RegistryKey subKey = currentSubKey.OpenSubKey(keyPath);
                
                string[] subKeyValues = subKey.GetSubKeyNames();
                foreach (string subKeyValue in subKeyValues)
                {
                    string regKeyValueName = keyPath + @"\" + subKeyValue;
                    RegistryKey myKey = currentSubKey.OpenSubKey(regKeyValueName);
                    string[] valueNames = myKey.GetValueNames();
                    tmpregkey = tmpregkey + WebUtility.HtmlEncode(regKeyValueName) + "</br>";
                    foreach (string valueName in valueNames)
                    {
                        string validateValueName = valueName.ToString();
                        string validateTypeValue = myKey.GetValueKind(valueName).ToString();
                        string validateDataValue = myKey.GetValue(valueName).ToString();
                        tmpregkey = tmpregkey + " " + WebUtility.HtmlEncode(validateValueName) + " " + WebUtility.HtmlEncode(validateTypeValue) + " " + WebUtility.HtmlEncode(validateDataValue) + "</br>";
                    }
                    tmpregkey = tmpregkey + "</br>";

                    enumerateLMKeysMain(regKeyValueName);
                }
            }
            catch 
            {
                error("E", "SYSTEM", keyPath + " doesn't exist", "Please check your user account permission. If the current user account belongs to Administrators, registry might be corrupted.", "2", "OSPROPERTIES", "");
            }
            return tmpregkey;
        }

        /// <summary>
        /// Stores one event in eventsinfo[location, n, slot]. The message slot is chosen by the
        /// caller, and slots 2 to 5 hold the suggestion, tab, table name and sub-table name.
        /// </summary>
        public void add_error_event(int event_location, int totalevents, int msg_location, string eventmsg, string suggestion, string tab, string tablename, string subtablename)
        {
            // error() passes 0 for errors and 1 for warnings as msg_location, so each event fills
            // only one of slots 0 and 1.
            eventsinfo[event_location, totalevents, msg_location] = eventmsg;
            eventsinfo[event_location, totalevents, 2] = suggestion;
            eventsinfo[event_location, totalevents, 3] = tab;
            eventsinfo[event_location, totalevents, 4] = tablename;
            eventsinfo[event_location, totalevents, 5] = subtablename;
        }

        /// <summary>
        /// Records an event under a named location. It bumps that location's error or warning
        /// count, the global count, and the location's event index, then stores the texts through
        /// add_error_event. Location names are compared in upper case. A name not listed below is
        /// ignored, with no count and no event stored.
        /// </summary>
        public void error(string eventtype, string eventlocation, string eventmsg, string suggestion, string tab, string tablename, string subtablename = "")
        {
            int eventcheck = 0;
            // Only "W" (any case) marks a warning; every other event type, including "E", counts
            // as an error.
            if (eventtype.ToUpper() == "W")
            {
                eventcheck = 1;
            }

            // The test comes before the increment, so events are stored until totalevents reaches
            // 501. After that, every call records nothing.
            if (totalevents <= 500)
            {
                // Each location block has the same shape: pick error or warning counters, store at
                // the location's current index, then advance that index and the global total. The
                // first index on the array is fixed per location, for example 0 here and 11 for
                // SYSTEM.
                if (eventlocation.ToUpper() == "NOAH")
                {
                    if (eventcheck == 0)
                    {
                        NOAHtotalerrors = NOAHtotalerrors + 1;
                        totalerrors = totalerrors + 1;
                    }

                    if (eventcheck > 0)
                    {
                        NOAHtotalwarnings = NOAHtotalwarnings + 1;
                        totalwarnings = totalwarnings + 1;
                    }

                    // The per-location counter is used as the index before it is bumped, so the
                    // first event of a location lands at index 0.
                    add_error_event(0, NOAHtotalevents, eventcheck, eventmsg, suggestion, tab, tablename, subtablename);

                    NOAHtotalevents = NOAHtotalevents + 1;
                    totalevents = totalevents + 1;
                }

                if (eventlocation.ToUpper() == "TALRELIO")
                {
                    if (eventcheck == 0)
                    {
                        Atotalerrors = Atotalerrors + 1;
                        totalerrors = totalerrors + 1;
                    }

                    if (eventcheck > 0)
                    {
                        Atotalwarnings = Atotalwarnings + 1;
                        totalwarnings = totalwarnings + 1;
                    }

                    add_error_event(1, Atotalevents, eventcheck, eventmsg, suggestion, tab, tablename, subtablename);

                    Atotalevents = Atotalevents + 1;
                    totalevents = totalevents + 1;
                }

                if (eventlocation.ToUpper() == "TALRELIO2")
                {
                    if (eventcheck == 0)
                    {
                        A2totalerrors = A2totalerrors + 1;
                        totalerrors = totalerrors + 1;
                    }

                    if (eventcheck > 0)
                    {
                        A2totalwarnings = A2totalwarnings + 1;
                        totalwarnings = totalwarnings + 1;
                    }

                    add_error_event(2, A2totalevents, eventcheck, eventmsg, suggestion, tab, tablename, subtablename);

                    A2totalevents = A2totalevents + 1;
                    totalevents = totalevents + 1;
                }

                if (eventlocation.ToUpper() == "TALRELIO3")
                {
                    if (eventcheck == 0)
                    {
                        A3totalerrors = A3totalerrors + 1;
                        totalerrors = totalerrors + 1;
                    }

                    if (eventcheck > 0)
                    {
                        A3totalwarnings = A3totalwarnings + 1;
                        totalwarnings = totalwarnings + 1;
                    }

                    add_error_event(3, A3totalevents, eventcheck, eventmsg, suggestion, tab, tablename, subtablename);

                    A3totalevents = A3totalevents + 1;
                    totalevents = totalevents + 1;
                }

                if (eventlocation.ToUpper() == "SMARTFIT")
                {
                    if (eventcheck == 0)
                    {
                        SMART_FITtotalerrors = SMART_FITtotalerrors + 1;
                        totalerrors = totalerrors + 1;
                    }

                    if (eventcheck > 0)
                    {
                        SMART_FITtotalwarnings = SMART_FITtotalwarnings + 1;
                        totalwarnings = totalwarnings + 1;
                    }

                    add_error_event(19, SMART_FITtotalevents, eventcheck, eventmsg, suggestion, tab, tablename, subtablename);

                    SMART_FITtotalevents = SMART_FITtotalevents + 1;
                    totalevents = totalevents + 1;
                }

                if (eventlocation.ToUpper() == "SELECTAFIT")
                {
                    if (eventcheck == 0)
                    {
                        SFtotalerrors = SFtotalerrors + 1;
                        totalerrors = totalerrors + 1;
                    }

                    if (eventcheck > 0)
                    {
                        SFtotalwarnings = SFtotalwarnings + 1;
                        totalwarnings = totalwarnings + 1;
                    }

                    add_error_event(4, SFtotalevents, eventcheck, eventmsg, suggestion, tab, tablename, subtablename);

                    SFtotalevents = SFtotalevents + 1;
                    totalevents = totalevents + 1;
                }

                if (eventlocation.ToUpper() == "SOLUS")
                {
                    if (eventcheck == 0)
                    {
                        Stotalerrors = Stotalerrors + 1;
                        totalerrors = totalerrors + 1;
                    }

                    if (eventcheck > 0)
                    {
                        Stotalwarnings = Stotalwarnings + 1;
                        totalwarnings = totalwarnings + 1;
                    }

                    add_error_event(5, Stotalevents, eventcheck, eventmsg, suggestion, tab, tablename, subtablename);

                    Stotalevents = Stotalevents + 1;
                    totalevents = totalevents + 1;
                }

                if (eventlocation.ToUpper() == "SOLUS2")
                {
                    if (eventcheck == 0)
                    {
                        S2totalerrors = S2totalerrors + 1;
                        totalerrors = totalerrors + 1;
                    }

                    if (eventcheck > 0)
                    {
                        S2totalwarnings = S2totalwarnings + 1;
                        totalwarnings = totalwarnings + 1;
                    }

                    add_error_event(6, S2totalevents, eventcheck, eventmsg, suggestion, tab, tablename, subtablename);

                    S2totalevents = S2totalevents + 1;
                    totalevents = totalevents + 1;
                }

                if (eventlocation.ToUpper() == "SOLUSPRO")
                {
                    if (eventcheck == 0)
                    {
                        SPROtotalerrors = SPROtotalerrors + 1;
                        totalerrors = totalerrors + 1;
                    }

                    if (eventcheck > 0)
                    {
                        SPROtotalwarnings = SPROtotalwarnings + 1;
                        totalwarnings = totalwarnings + 1;
                    }

                    add_error_event(7, SPROtotalevents, eventcheck, eventmsg, suggestion, tab, tablename, subtablename);

                    SPROtotalevents = SPROtotalevents + 1;
                    totalevents = totalevents + 1;
                }

                if (eventlocation.ToUpper() == "SOLUSMAX")
                {
                    if (eventcheck == 0)
                    {
                        SMAXtotalerrors = SMAXtotalerrors + 1;
                        totalerrors = totalerrors + 1;
                    }

                    if (eventcheck > 0)
                    {
                        SMAXtotalwarnings = SMAXtotalwarnings + 1;
                        totalwarnings = totalwarnings + 1;
                    }

                    add_error_event(20, SMAXtotalevents, eventcheck, eventmsg, suggestion, tab, tablename, subtablename);

                    SMAXtotalevents = SMAXtotalevents + 1;
                    totalevents = totalevents + 1;
                }

                if (eventlocation.ToUpper() == "COMPUFIT")
                {
                    if (eventcheck == 0)
                    {
                        CFtotalerrors = CFtotalerrors + 1;
                        totalerrors = totalerrors + 1;
                    }

                    if (eventcheck > 0)
                    {
                        CFtotalwarnings = CFtotalwarnings + 1;
                        totalwarnings = totalwarnings + 1;
                    }

                    add_error_event(8, CFtotalevents, eventcheck, eventmsg, suggestion, tab, tablename, subtablename);

                    CFtotalevents = CFtotalevents + 1;
                    totalevents = totalevents + 1;
                }

                if (eventlocation.ToUpper() == "APPRAISE1")
                {
                    if (eventcheck == 0)
                    {
                        AP1totalerrors = AP1totalerrors + 1;
                        totalerrors = totalerrors + 1;
                    }

                    if (eventcheck > 0)
                    {
                        AP1totalwarnings = AP1totalwarnings + 1;
                        totalwarnings = totalwarnings + 1;
                    }

                    add_error_event(9, AP1totalevents, eventcheck, eventmsg, suggestion, tab, tablename, subtablename);

                    AP1totalevents = AP1totalevents + 1;
                    totalevents = totalevents + 1;
                }

                if (eventlocation.ToUpper() == "APPRAISE2")
                {
                    if (eventcheck == 0)
                    {
                        AP2totalerrors = AP2totalerrors + 1;
                        totalerrors = totalerrors + 1;
                    }

                    if (eventcheck > 0)
                    {
                        AP2totalwarnings = AP2totalwarnings + 1;
                        totalwarnings = totalwarnings + 1;
                    }

                    add_error_event(10, AP2totalevents, eventcheck, eventmsg, suggestion, tab, tablename, subtablename);

                    AP2totalevents = AP2totalevents + 1;
                    totalevents = totalevents + 1;
                }

                if (eventlocation.ToUpper() == "BELLERA1")
                {
                    if (eventcheck == 0)
                    {
                        Bellera1totalerrors = Bellera1totalerrors + 1;
                        totalerrors = totalerrors + 1;
                    }

                    if (eventcheck > 0)
                    {
                        Bellera1totalwarnings = Bellera1totalwarnings + 1;
                        totalwarnings = totalwarnings + 1;
                    }

                    add_error_event(21, Bellera1totalevents, eventcheck, eventmsg, suggestion, tab, tablename, subtablename);

                    Bellera1totalevents = Bellera1totalevents + 1;
                    totalevents = totalevents + 1;
                }

                if (eventlocation.ToUpper() == "ZALRIVIO")
                {
                    if (eventcheck == 0)
                    {
                        OTOtotalerrors = OTOtotalerrors + 1;
                        totalerrors = totalerrors + 1;
                    }

                    if (eventcheck > 0)
                    {
                        OTOtotalwarnings = OTOtotalwarnings + 1;
                        totalwarnings = totalwarnings + 1;
                    }

                    add_error_event(12, OTOtotalevents, eventcheck, eventmsg, suggestion, tab, tablename, subtablename);

                    OTOtotalevents = OTOtotalevents + 1;
                    totalevents = totalevents + 1;
                }

                if (eventlocation.ToUpper() == "AURICAL")
                {
                    if (eventcheck == 0)
                    {
                        AURICALtotalerrors = AURICALtotalerrors + 1;
                        totalerrors = totalerrors + 1;
                    }

                    if (eventcheck > 0)
                    {
                        AURICALtotalwarnings = AURICALtotalwarnings + 1;
                        totalwarnings = totalwarnings + 1;
                    }

                    add_error_event(13, AURICALtotalevents, eventcheck, eventmsg, suggestion, tab, tablename, subtablename);

                    AURICALtotalevents = AURICALtotalevents + 1;
                    totalevents = totalevents + 1;
                }

                // Worked case: error("W", "SYSTEM", ...) with OStotalevents at 3 adds one to
                // OStotalwarnings and totalwarnings, and writes the message to eventsinfo[11, 3,
                // 1]. OStotalevents and totalevents then each go up by one.
                if (eventlocation.ToUpper() == "SYSTEM")
                {
                    if (eventcheck == 0)
                    {
                        OStotalerrors = OStotalerrors + 1;
                        totalerrors = totalerrors + 1;
                    }

                    if (eventcheck > 0)
                    {
                        OStotalwarnings = OStotalwarnings + 1;
                        totalwarnings = totalwarnings + 1;
                    }

                    add_error_event(11, OStotalevents, eventcheck, eventmsg, suggestion, tab, tablename, subtablename);

                    OStotalevents = OStotalevents + 1;
                    totalevents = totalevents + 1;
                }

                if (eventlocation.ToUpper() == "SPEEDLINK")
                {
                    if (eventcheck == 0)
                    {
                        SPEEDLINKtotalerrors = SPEEDLINKtotalerrors + 1;
                        totalerrors = totalerrors + 1;
                    }

                    if (eventcheck > 0)
                    {
                        SPEEDLINKtotalwarnings = SPEEDLINKtotalwarnings + 1;
                        totalwarnings = totalwarnings + 1;
                    }

                    add_error_event(16, SPEEDLINKtotalevents, eventcheck, eventmsg, suggestion, tab, tablename, subtablename);

                    SPEEDLINKtotalevents = SPEEDLINKtotalevents + 1;
                    totalevents = totalevents + 1;
                }

                if (eventlocation.ToUpper() == "AIRLINK")
                {
                    if (eventcheck == 0)
                    {
                        AIRLINKtotalerrors = AIRLINKtotalerrors + 1;
                        totalerrors = totalerrors + 1;
                    }

                    if (eventcheck > 0)
                    {
                        AIRLINKtotalwarnings = AIRLINKtotalwarnings + 1;
                        totalwarnings = totalwarnings + 1;
                    }

                    add_error_event(17, AIRLINKtotalevents, eventcheck, eventmsg, suggestion, tab, tablename, subtablename);

                    AIRLINKtotalevents = AIRLINKtotalevents + 1;
                    totalevents = totalevents + 1;
                }

                if (eventlocation.ToUpper() == "NOAHLINK_WIRELESS")
                {
                    if (eventcheck == 0)
                    {
                        NOAHLINK_WIRELESStotalerrors = NOAHLINK_WIRELESStotalerrors + 1;
                        totalerrors = totalerrors + 1;
                    }

                    if (eventcheck > 0)
                    {
                        NOAHLINK_WIRELESStotalwarnings = NOAHLINK_WIRELESStotalwarnings + 1;
                        totalwarnings = totalwarnings + 1;
                    }

                    add_error_event(18, NOAHLINK_WIRELESStotalevents, eventcheck, eventmsg, suggestion, tab, tablename, subtablename);

                    NOAHLINK_WIRELESStotalevents = NOAHLINK_WIRELESStotalevents + 1;
                    totalevents = totalevents + 1;
                }
            }
        }

        /// <summary>
        /// Writes the report to destpath + destfilename and returns whether it worked. destpath is
        /// joined without checkslash, so it must already end in a backslash.
        /// </summary>
        private bool preparereport(string destpath, string destfilename)
        {
            // createhtml runs before the write, so the file gets the html field as createhtml
            // leaves it.
            createhtml();
            try
            {
                // StreamWriter replaces an existing file of the same name. A failure logs a SYSTEM
                // event on tab "2" and returns false with html left intact.
                using (System.IO.StreamWriter file = new System.IO.StreamWriter(destpath + destfilename))
                {
                    file.WriteLine(html);
                    file.Close();
                }
            }
            catch
            {
                error("E", "SYSTEM", "Can’t create the Report file.", "Please check your user account permission. Please use Administrator account. If you are not sure how to do it, please ask your IT support for guidance.", "2", "OSPROPERTIES", "");
                return false;
            }

            // html is cleared only after a successful write, so the next report starts from
            // whatever createhtml builds then.
            html = "";
            return true;
        }
        #endregion
    }
}
