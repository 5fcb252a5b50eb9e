using MathAPI = MathNet.Numerics.LinearAlgebra;
using System;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Security.Permissions;
using System.Collections.Generic;

namespace CyveZo.Algorithm.Palpatine6
{
    /// <summary>
    /// DFS MatLab script logger. Each log file is in general MATLAB script;
    /// can be run directly in MATLAB workspace and creates the struct named by StructHeader
    /// with all the notable events/variables listed properly.
    /// </summary>
    [SpecialFolderIOPermission(SecurityAction.Assert, Folder =
        System.Environment.SpecialFolder.MyDocuments)]
    public class MatlabScriptWriter : IDisposable
    {
#region Singleton
        // Instantiate a singleton of this class
        private static readonly MatlabScriptWriter singleton = new MatlabScriptWriter();
#endregion

        private bool Disposed = false;
        private bool traceEnabled;
        private string MatlabStruct;
        private TextWriter tw;
        private static StringBuilder logStringBuilder_ = new StringBuilder();
        // A private constructor ensures that an object can not be created externally.
        private MatlabScriptWriter() { }

        /// <summary>
        /// The finalizer passes false, so the writer is not touched from the finalizer thread.
        /// </summary>
        ~MatlabScriptWriter() { Dispose(false); }
        public static MatlabScriptWriter GetInstance
        {
            get { return singleton; }
        }

        public bool Enabled
        {
            get { return traceEnabled; }
        }

        
        public string Open(string logFileName)
        {
            string archieveFolderPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "DFS_archive");
            try
            {
                if (!Directory.Exists(archieveFolderPath))
                    Directory.CreateDirectory(archieveFolderPath);
            }
            catch (Exception)
            {
                // A folder failure returns null rather than throwing. The folder is needed even
                // when the caller supplies its own path.
                return null;
            }

            // The timestamp has one-second resolution, so two opens with the same name in the same
            // second target the same file.
            string filename = "fblog_" +
                DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss", CultureInfo.InvariantCulture) +
                ".m";
            // Whitespace-only names become "EMPTY"; a null name throws on Trim.
            if (String.IsNullOrEmpty(logFileName.Trim()))
                logFileName = "EMPTY";

            filename = logFileName + "_" + filename;
            // A name without a directory goes into DFS_archive, so "run" becomes
            // "run_fblog_yyyy_MM_dd_HH_mm_ss.m" there. A name with a directory keeps that
            // directory, relative to the current one if it is not rooted.
            if( !IsFileNameWithPath(logFileName))
                filename = Path.Combine(archieveFolderPath, filename);
            
            try
            {
                // Open stream for writing log messages
                tw = new StreamWriter(filename);
            }
            catch (Exception e)
            {
                throw new DfsModellerException(DfsInitErrorCode.DFSInitWriteLogError, e.Message);
            }

            traceEnabled = true;
            // The buffer is static and shared, so resetting it here discards anything written
            // before this Open.
            logStringBuilder_ = new StringBuilder();
            return filename;
        }

        private bool IsFileNameWithPath(string logFileName)
        {
            if (string.IsNullOrEmpty (logFileName))
            {
                throw new DfsModellerException(DfsInitErrorCode.DFSInitWriteLogError, 
                    "DFS log name should not be empty.");
            }
            var basepath = Path.GetDirectoryName(logFileName);
            if (!string.IsNullOrEmpty(basepath))
            {
                return true;
            }
            return false;
        }

        public string GetLogString()
        {
            return logStringBuilder_.ToString();
        }
        // Called to stop the script logger when you're done with it
        public void Close()
        {
            if (traceEnabled)
            {
                // Nothing reaches the file before this point or Dispose. The whole buffer is written
                // at once, so a run that neither closes nor disposes leaves the file empty.
                try
                {
                    // Close trace
                    WriteBuffer();
                    tw.Close();
                    traceEnabled = false;
                    Dispose();
                }
                catch (System.Exception e)
                {
                    throw new DfsModellerException(DfsInitErrorCode.DFSInitWriteLogError, e.Message);
                }
            }
        }

        // Dispose of the object
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    if (traceEnabled && tw != null)
                    {
                        WriteBuffer();
                        traceEnabled = false;
                    }
                    if (tw != null) tw.Dispose();
                }
                Disposed = true;
            }
        }

        // Writes the whole buffer to the file and flushes it
        private void WriteBuffer()
        {
            tw.Write(logStringBuilder_.ToString());
            tw.Flush();
        }
        // Set the name of the MATLAB structure that receives the values
        public void StructHeader(string mstruct)
        {
            // This must be set before any vector, number or matrix write, because
            // BuildMatlabString reads its Length.
            MatlabStruct = mstruct;
        }

        // Print a message to the MATLAB script with a newline appended
        public void Write(string str)
        {
            // Writes before Open or after Close are silently dropped.
            if (!traceEnabled) return;

            logStringBuilder_.AppendLine(str);
        }

        // Write a string to a MATLAB structure
        public void Write(string variable, string str)
        {
            if (!traceEnabled) return;

            // The first write to a field creates a one-element cell; each later write with the
            // same name appends a row below it, so repeated writes accumulate in call order. Each
            // quote in str is doubled.
            var quoted = (str ?? string.Empty).Replace("'", "''");
            logStringBuilder_.Append("if (~isfield(" + MatlabStruct + ",'" + variable + "')),");
            logStringBuilder_.AppendLine(MatlabStruct + "." + variable + "={'" + quoted + "'};" + "else " + MatlabStruct + "." + variable + " = [" + MatlabStruct + "." + variable + " ; '" + quoted + "'];end;");
        }

        // Write a string to a MATLAB structure, either literally or as a formula
        // depending on value of bFormula
        public void Write(string variable, string str, bool bFormula)
        {
            if (!bFormula)
            {
                Write(variable, str);
                return;
            }

            if (!traceEnabled) return;

            // In formula mode, str is emitted verbatim as a MATLAB expression that is evaluated
            // when the script runs, and it replaces any earlier value of the field.
            logStringBuilder_.AppendLine(MatlabStruct + "." + variable + "=" + str + ";");
        }

        // Write an MathAPI.Vector to a MATLAB structure
        public void Write(string variable, MathAPI.Vector v)
        {
            if (!traceEnabled) return;

            logStringBuilder_.AppendLine(BuildMatlabString(variable, v.ToMatlabString()).ToString());
        }

        // Write a double to a MATLAB structure
        public void Write(string variable, double v)
        {
            if (!traceEnabled) return;
            // Invariant culture keeps '.' as the decimal separator that MATLAB expects.
            logStringBuilder_.AppendLine(BuildMatlabString(variable, v.ToString(CultureInfo.InvariantCulture)).ToString());
        }

        StringBuilder BuildMatlabString(string variable, string data)
        {
            // The 3 covers '.', '=' and ';'.
            StringBuilder sb = new StringBuilder(MatlabStruct.Length + variable.Length + data.Length + 3);
            sb.Append(MatlabStruct);
            sb.Append(".");
            sb.Append(variable);
            sb.Append("=");
            sb.Append(data);
            sb.Append(";");
            return sb;
        }

        // Write a boolean to a MATLAB structure
        public void Write(string variable, bool b)
        {
            // MATLAB receives 1 or 0 as a number.
            Write(variable, b ? 1 : 0);
        }

        // Write an integer array to a MATLAB structure
        public void Write(string variable, int[] v)
        {
            Write(variable, (MathAPI.Vector)v.Select(s => (double)s).ToArray<double>());
        }

        // Write the values in a sorted list with a single key to a Matrix
        public void Write(string variable, SortedList<double, double> sortedList)
        {
            // Builds a 2 x N matrix with keys in row 0 (ascending) and values in row 1, so {1:10,
            // 2:20} becomes [1 2; 10 20].
            MathAPI.Matrix sortedListMatrix10gain = new MathAPI.Matrix(2, sortedList.Values.Count());
            sortedListMatrix10gain.SetRowVector((MathAPI.Vector)sortedList.Keys.ToArray<double>(), 0);
            sortedListMatrix10gain.SetRowVector((MathAPI.Vector)sortedList.Values.ToArray<double>(), 1);
            Write(variable, sortedListMatrix10gain);
        }

        // Write an MathAPI.Matrix to a MATLAB structure
        public void Write(string variable, MathAPI.Matrix m)
        {
            if (!traceEnabled) return;

            logStringBuilder_.AppendLine(BuildMatlabString(variable, m.ToMatlabString()).ToString());
        }

    }
}
