/*
 * A single shared MATLAB script writer that opens a timestamped .m log and, on every write, sends
 * a text form of the value to a debug logger before handing it to the base writer. Open builds the
 * file name and chooses its folder. Errors raised by the base Open, by Close and by the path check
 * are rethrown as DfsModellerException with DFSInitWriteLogError.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Algorithm.Core.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku3
{
    public class DfsModellerScriptWriter : MatlabScriptWriter
    {
        /// <summary>
        /// The one shared instance; callers reach it through GetInstance, so every caller writes to
        /// the same open log.
        /// </summary>
        private static readonly DfsModellerScriptWriter Singleton = new DfsModellerScriptWriter();

        public static DfsModellerScriptWriter GetInstance
        {
            get { return Singleton; }
        }

        public string Open(string logFileName)
        {
            // Used only when logFileName has no directory part.
            var fullDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                                                "DFS_archive");
            if (!Directory.Exists(fullDirectory))
            {
                try
                {
                    Directory.CreateDirectory(fullDirectory);
                }
                catch
                {
                    // A failure to create the archive folder is reported by returning null, not by
                    // an exception.
                    return null;
                }
            }

            // The timestamp uses InvariantCulture so the name does not depend on the machine's
            // locale.
            var fileName = "fblog_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss", CultureInfo.InvariantCulture) + ".m";

            // A blank or whitespace-only name becomes "EMPTY", so IsFileNameWithPath never gets an
            // empty string from here.
            if (string.IsNullOrEmpty(logFileName.Trim()))
            {
                logFileName = "EMPTY";
            }
            
            // The timestamp is appended to the caller's name: "run" gives
            // DFS_archive\run_fblog_yyyy_MM_dd_HH_mm_ss.m. A name such as "C:\logs\run" keeps its
            // own folder and gives C:\logs\run_fblog_yyyy_MM_dd_HH_mm_ss.m.
            fileName = logFileName + "_" + fileName;
            if (!IsFileNameWithPath(logFileName))
            {                 
                fileName = Path.Combine(fullDirectory, fileName);
            }

            try
            {
                base.Open(fileName);
            }
            catch (Exception e)
            {
                throw new DfsModellerException(DfsInitErrorCode.DFSInitWriteLogError, e.Message);
            }
            // Returns the full path that was opened, so the caller can find the log later.
            return fileName;
        }
        
        private static bool IsFileNameWithPath(string logFileName)
        {
            if (string.IsNullOrEmpty(logFileName))
            {
                throw new DfsModellerException(DfsInitErrorCode.DFSInitWriteLogError, "DFS log name should not be empty.");
            }
            // True when the name includes a folder part, in which case the archive folder is
            // skipped.
            return !string.IsNullOrEmpty(Path.GetDirectoryName(logFileName));
        }

        public void Close()
        {
            try
            {
                base.Close();
            }
            catch (Exception e)
            {
                throw new DfsModellerException(DfsInitErrorCode.DFSInitWriteLogError, e.Message);
            }
        }

        private static readonly AlgoLogger Logger = new AlgoLogger();

        public override void Write(string str)
        {
            Logger.Debug(str);
            base.Write(str);
        }

        public override void Write(string variable, Vector v)
        {
            // The IsDebugEnabled check avoids building the MATLAB text for large values when debug
            // output is off.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(variable + " = " + v.ToMatlabString());
            }

            base.Write(variable, v);
        }

        public override void Write(string variable, double v)
        {
            Logger.Debug(variable + " = " + v.ToString(CultureInfo.InvariantCulture));
            base.Write(variable, v);
        }

        public override void Write(string variable, string str)
        {
            Logger.Debug(variable + " = '" + str + "'");
            base.Write(variable, str);
        }

        public override void Write(string variable, bool b)
        {
            Logger.Debug(string.Format("{0} = {1}", variable, b));
            base.Write(variable, b);
        }

        public override void Write(string variable, int[] v)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(variable + " = " + v.ToVector().ToMatlabString());
            }

            base.Write(variable, v);
        }

        public override void Write(string variable, SortedList<double, double> sortedList)
        {
            if (Logger.IsDebugEnabled)
            {
                // The debug text lays the list out as a 2-by-n matrix, with keys in row 0 and
                // values in row 1. For example, {1:10, 2:20} gives [1 2; 10 20].
                var mat = new Matrix(2, sortedList.Values.Count());
                mat.SetRowVector((Vector)sortedList.Keys.ToArray(), 0);
                mat.SetRowVector((Vector)sortedList.Values.ToArray(), 1);

                Logger.Debug(variable + " = " + mat.ToMatlabString());
            }

            base.Write(variable, sortedList);
        }


        public override void Write(string variable, Matrix matrix)
        {
            Logger.Debug(variable + " = " + matrix.ToMatlabString());
            base.Write(variable, matrix);
        }

        public override void Write(string variable, ComplexVector v)
        {
            Logger.Debug(variable + " = " + v.ToMatlabString());
            base.Write(variable, v);
        }

        public override void Write(string variable, Core.Filter.FilterCoefficients v)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(variable + ".B = " + v.B.ToMatlabString());
                Logger.Debug(variable + ".A = " + v.A.ToMatlabString());
            }

            base.Write(variable, v);
        }
    
        /// <summary>The Dooku3 coefficients, written as the two fields variable.B and variable.A.</summary>
        public void Write(string variable, FilterCoefficients v)
        {
            // Each field is logged and written as its own dotted variable through the overload
            // that matches its type.
            Write(variable + ".B", v.B);
            Write(variable + ".A", v.A);
        }
    }
}
