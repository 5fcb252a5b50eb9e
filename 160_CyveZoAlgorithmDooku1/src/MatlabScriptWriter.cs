using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Text;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku1
{
    /// <summary>
    /// A writer for Matlab formatted logging.
    /// 
    /// # Basics
    /// The writer takes input of C# math types (Vector, Matrix, etc.),
    /// constructs a Matlab script corresponding to
    /// the C# matrix, and stores this into an output file.
    /// 
    /// Using the log file, it is possible to recreate the matrix values in a Matlab script.
    /// 
    /// # Building Matlab structures
    /// The writer initially sets the MATLAB struct name. All data is then dumped into identically named fields.
    /// This is done using <see cref="StructureHeader" />.
    /// 
    /// # Writing
    /// Writing to files is done using <see cref="Write(string)" /> worker methods, which is a set of overloads
    /// taking some mathematical value types (vectors, matrices) as input.
    /// These are converted to relevant MATLAB code.
    /// </summary>
    [SpecialFolderIOPermission(SecurityAction.Assert, Folder = Environment.SpecialFolder.MyDocuments)]
    public class MatlabScriptWriter : IDisposable
    {
        /// <summary>
        /// Each writer has its own buffer, and Open on an instance replaces only that instance's
        /// buffer.
        /// </summary>
        private StringBuilder _logStringBuilder = new StringBuilder();
        private bool _disposed;
        private string _matlabStructure;
        private TextWriter _textWriter;

        protected MatlabScriptWriter()
        {
        }

        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~MatlabScriptWriter()
        {
            Dispose(false);
        }

        /// <summary>
        /// A flag telling if the writer is writing.
        /// </summary>
        public bool Enabled { get; private set; }

        /// <summary>
        /// This method will attempt to open the filename for writing MATLAB code to.
        /// </summary>
        /// <param name="filename">The name of the file to write to.</param>
        public string Open(string filename)
        {
            // StreamWriter creates the file or overwrites an existing one.
            _textWriter = new StreamWriter(filename);
            Enabled = true;
            // Starts an empty buffer, so text gathered before this Open is dropped.
            _logStringBuilder = new StringBuilder();
            return filename;
        }

        public string GetLogString()
        {
            return _logStringBuilder.ToString();
        }

        /// <summary>
        /// Closes the file exports.
        /// </summary>
        public void Close()
        {
            if (!Enabled)
            {
                return;
            }

            // Nothing reaches the file until here or Dispose; the whole buffer is written in one
            // go, so a writer that is only finalized saves nothing.
            WriteBuffer();
            _textWriter.Close();

            // Clearing the flag makes a second Close return early, and later Write calls are
            // ignored.
            Enabled = false;

            Dispose();
        }

        /// <summary>
        /// Implements the IDisposable interface.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The text writer is disposed only on the Dispose path; from the finalizer it may already
        /// be finalized, so only the flag is set. The flag makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing && Enabled && _textWriter != null)
            {
                WriteBuffer();
                Enabled = false;
            }
            if (disposing && _textWriter != null)
                _textWriter.Dispose();

            // Note disposing has been done.
            _disposed = true;
        }

        private void WriteBuffer()
        {
            _textWriter.Write(_logStringBuilder.ToString());
            _textWriter.Flush();
        }

        /// <summary>
        /// Defines which variable to write Matlab code into.
        /// </summary>
        /// <param name="matlabStructure">Name of the MATLAB structure.</param>
        public void StructureHeader(string matlabStructure)
        {
            _matlabStructure = matlabStructure;
        }

        /// <summary>
        /// Writes a raw string into file as MATLAB code (must have ';' included).
        /// </summary>
        /// <param name="str">Raw string to write.</param>
        public void Write(string str)
        {
            if (!Enabled)
                return;
            _logStringBuilder.AppendLine(str);
        }

        /// <summary>
        /// Writes a variable with the specific string to file as MATLAB code.
        /// </summary>
        /// <param name="variable">Name of the variable to hold the string.</param>
        /// <param name="str">Raw string to write.</param>
        public void Write(string variable, string str)
        {
            if (!Enabled)
                return;

            // The first call creates a one-element cell and later calls append a row, e.g.
            // structure "s", variable "msg": "if (~isfield(s,'msg')),s.msg={'a'};else s.msg =
            // [s.msg ; 'b'];end;". The text is placed between single quotes, with each quote doubled.
            var quoted = (str ?? string.Empty).Replace("'", "''");
            _logStringBuilder.Append("if (~isfield(" + _matlabStructure + ",'" + variable + "')),");
            _logStringBuilder.AppendLine(_matlabStructure + "." + variable + "={'" + quoted + "'};" +
                                         "else " + _matlabStructure + "." + variable + " = [" + _matlabStructure +
                                         "." + variable + " ; '" + quoted + "'];end;");
        }

        /// <summary>
        /// Writes a variable with the specific string to file as MATLAB code.
        /// </summary>
        /// <param name="variable">Name of the variable to hold the string.</param>
        /// <param name="str">Raw string to write.</param>
        /// <param name="bFormula">Controls whether str is embraced by ' or not.</param>
        public void Write(string variable, string str, bool bFormula)
        {
            // Without the formula flag the text is stored as a quoted string entry, and that
            // overload checks Enabled itself.
            if (bFormula == false)
            {
                Write(variable, str);
                return;
            }

            if (!Enabled)
                return;

            // The text is written unquoted, so it must be a valid MATLAB expression; a repeated
            // variable is overwritten, not appended.
            _logStringBuilder.AppendLine(_matlabStructure + "." + variable + "=" + str + ";");
        }

        /// <summary>
        /// Writes a Vector to file as MATLAB code.
        /// </summary>
        /// <param name="variable">Name of the variable.</param>
        /// <param name="v">Vector with data.</param>
        public void Write(string variable, Vector v)
        {
            if (!Enabled)
                return;

            _logStringBuilder.AppendLine(BuildMatlabString(variable, v.ToMatlabString()).ToString());
        }

        /// <summary>
        /// Writes a double to file as MATLAB code.
        /// </summary>
        /// <param name="variable">Name of variable.</param>
        /// <param name="v">Double value.</param>
        public void Write(string variable, double v)
        {
            if (!Enabled)
                return;

            // Invariant culture keeps '.' as the decimal separator whatever the machine locale, as
            // MATLAB needs.
            _logStringBuilder.AppendLine(
                BuildMatlabString(variable, v.ToString(CultureInfo.InvariantCulture)).ToString());
        }

        private StringBuilder BuildMatlabString(string variable, string data)
        {
            // The extra 3 covers '.', '=' and ';', e.g. "s", "x", "1.5" gives "s.x=1.5;" of length
            // 8. StructureHeader must have been called first, or the null structure name throws
            // here.
            var builder = new StringBuilder(_matlabStructure.Length + variable.Length + data.Length + 3);
            builder.Append(_matlabStructure);
            builder.Append(".");
            builder.Append(variable);
            builder.Append("=");
            builder.Append(data);
            builder.Append(";");
            return builder;
        }

        /// <summary>
        /// Writes a boolean to file as MATLAB code (logical).
        /// </summary>
        /// <param name="variable">Name of boolean.</param>
        /// <param name="b">Boolean state.</param>
        public void Write(string variable, bool b)
        {
            // Stored as the number 1 or 0, not as a MATLAB logical.
            Write(variable, (double)(b == true ? 1 : 0));
        }

        /// <summary>
        /// Writes an array of integers to file as MATLAB code.
        /// </summary>
        /// <param name="variable">Name of variable.</param>
        /// <param name="v">List of integers.</param>
        public void Write(string variable, int[] v)
        {
            // The integers are widened to doubles so the Vector overload can write them.
            Write(variable, (Vector)v.Select(s => (double)s).ToArray());
        }

        /// <summary>
        /// Writes a sorted list of double as integer/outcome pairs to file as MATLAB code.
        /// 
        /// This also allows us to reconstruct what the vector contains.
        /// </summary>
        /// <param name="variable">Name of variable in file.</param>
        /// <param name="sortedList">Data.</param>
        public void Write(string variable, SortedList<double, double> sortedList)
        {
            // Two rows: row 0 holds the keys in ascending order and row 1 the matching values,
            // e.g. {1:5, 2:7} gives [1 2; 5 7].
            var matrix = new Matrix(2, sortedList.Values.Count());
            matrix.SetRowVector((Vector)sortedList.Keys.ToArray(), 0);
            matrix.SetRowVector((Vector)sortedList.Values.ToArray(), 1);
            Write(variable, matrix);
        }

        /// <summary>
        /// Writes a Matrix to file as MATLAB code.
        /// </summary>
        /// <param name="variable">Name of variable.</param>
        /// <param name="matrix">Matrix.</param>
        public void Write(string variable, Matrix matrix)
        {
            if (!Enabled)
                return;

            _logStringBuilder.AppendLine(BuildMatlabString(variable, matrix.ToMatlabString()).ToString());
        }

        /// <summary>
        /// Writes a ComplexVector to file as MATLAB code.
        /// </summary>
        /// <param name="variable">Name of the variable.</param>
        /// <param name="v">Vector with data.</param>
        public void Write(string variable, ComplexVector v)
        {
            if (!Enabled)
                return;

            _logStringBuilder.AppendLine(BuildMatlabString(variable, v.ToMatlabString()).ToString());
        }
    }
}
