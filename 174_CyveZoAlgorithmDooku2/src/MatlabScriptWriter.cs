/*
 * Collects MATLAB assignment statements in an in-memory buffer and writes them to a text file only
 * when the writer is closed or disposed. Open creates the stream, enables writing and starts a new
 * buffer. StructureHeader sets the structure name that every variable-based Write puts in front of
 * the field. While the writer is enabled, each Write overload appends one or more lines; when it
 * is not, they do nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Text;
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku2
{
    [SpecialFolderIOPermission(SecurityAction.Assert, Folder = Environment.SpecialFolder.MyDocuments)]
    public class MatlabScriptWriter : IDisposable
    {
        /// <summary>
        /// Per instance, so each writer keeps its own buffer. Each Open replaces it, which drops
        /// any text not yet written out by Close.
        /// </summary>
        private StringBuilder _logStringBuilder = new StringBuilder();
        private bool _disposed;
        private string _matlabStructure;
        private TextWriter _textWriter;

        /// <summary>
        /// Protected, so only derived classes can create instances.
        /// </summary>
        protected MatlabScriptWriter()
        {
        }

        /// <summary>
        /// Dispose(false) skips the buffer write and the stream disposal, so any text still
        /// buffered at finalization is never written.
        /// </summary>
        ~MatlabScriptWriter()
        {
            Dispose(false);
        }

        public bool Enabled { get; private set; }

        /// <summary>
        /// The StreamWriter constructor creates the file or overwrites an existing one. The
        /// filename is returned as given.
        /// </summary>
        public string Open(string filename)
        {
            _textWriter = new StreamWriter(filename);
            Enabled = true;
            _logStringBuilder = new StringBuilder();
            return filename;
        }

        public string GetLogString()
        {
            return _logStringBuilder.ToString();
        }

        /// <summary>
        /// Does nothing unless Open was called first. Enabled is cleared before Dispose runs, so
        /// Dispose(true) does not write the buffer a second time and only disposes the writer that
        /// was just closed.
        /// </summary>
        public void Close()
        {
            if (!Enabled)
                return;
            WriteBuffer();
            _textWriter.Close();
            Enabled = false;
            Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When disposing while still enabled, the buffer is written first so recorded text reaches
        /// the file. The _disposed flag makes every later call return at once.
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
            _disposed = true;
        }

        private void WriteBuffer()
        {
            _textWriter.Write(_logStringBuilder.ToString());
            _textWriter.Flush();
        }

        public void StructureHeader(string matlabStructure)
        {
            _matlabStructure = matlabStructure;
        }

        public void Write(string str)
        {
            if (!Enabled)
                return;
            _logStringBuilder.AppendLine(str);
        }

        public void Write(string variable, string str)
        {
            if (!Enabled)
                return;
            // The first call creates a cell holding str, and later calls stack str as a new row.
            // For structure s and variable msg this emits "if (~isfield(s,'msg')),s.msg={'a'};else
            // s.msg = [s.msg ; 'a'];end;". Each quote in str is doubled.
            var quoted = (str ?? string.Empty).Replace("'", "''");
            _logStringBuilder.Append("if (~isfield(" + _matlabStructure + ",'" + variable + "')),");
            _logStringBuilder.AppendLine(_matlabStructure + "." + variable + "={'" + quoted + "'};else " + _matlabStructure + "." + variable + " = [" + _matlabStructure + "." + variable + " ; '" + quoted + "'];end;");
        }

        /// <summary>
        /// With bFormula set, str is inserted verbatim as a MATLAB expression. For structure s,
        /// variable y and str "x*2", this emits "s.y=x*2;". Otherwise the text is stacked as a
        /// quoted cell entry.
        /// </summary>
        public void Write(string variable, string str, bool bFormula)
        {
            if (!bFormula)
            {
                Write(variable, str);
            }
            else
            {
                if (!Enabled)
                    return;
                _logStringBuilder.AppendLine(_matlabStructure + "." + variable + "=" + str + ";");
            }
        }

        public void Write(string variable, Vector v)
        {
            if (!Enabled)
                return;
            _logStringBuilder.AppendLine(BuildMatlabString(variable, v.ToMatlabString()).ToString());
        }

        public void Write(string variable, double v)
        {
            if (!Enabled)
                return;
            // The invariant culture keeps the decimal separator a point, so 0.5 is never written
            // as "0,5".
            _logStringBuilder.AppendLine(BuildMatlabString(variable, v.ToString(CultureInfo.InvariantCulture)).ToString());
        }

        public void Write(string variable, FilterCoefficients v)
        {
            if (!Enabled)
                return;
            // Emits two fields under variable, for example s.f.B and s.f.A for variable f.
            _logStringBuilder.AppendLine(BuildMatlabString(variable + ".B", v.B.ToMatlabString()).ToString());
            _logStringBuilder.AppendLine(BuildMatlabString(variable + ".A", v.A.ToMatlabString()).ToString());
        }

        /// <summary>
        /// Reads _matlabStructure.Length, so StructureHeader must be called before any overload
        /// that uses this method. The capacity adds 3 for '.', '=' and ';'. For s, v and data "5",
        /// the result is "s.v=5;".
        /// </summary>
        private StringBuilder BuildMatlabString(string variable, string data)
        {
            var stringBuilder = new StringBuilder(_matlabStructure.Length + variable.Length + data.Length + 3);
            stringBuilder.Append(_matlabStructure);
            stringBuilder.Append(".");
            stringBuilder.Append(variable);
            stringBuilder.Append("=");
            stringBuilder.Append(data);
            stringBuilder.Append(";");
            return stringBuilder;
        }

        public void Write(string variable, bool b)
        {
            // Booleans go through the double overload and are written as 1 or 0.
            Write(variable, b ? 1 : 0);
        }

        public void Write(string variable, int[] v)
        {
            Write(variable, v.ToVector());
        }

        public void Write(string variable, SortedList<double, double> sortedList)
        {
            // Builds a 2-row matrix with one column per entry. Row 0 holds the keys in ascending
            // key order and row 1 holds the matching values.
            var matrix = new Matrix(2, sortedList.Values.Count());
            matrix.SetRowVector((Vector)sortedList.Keys.ToArray(), 0);
            matrix.SetRowVector((Vector)sortedList.Values.ToArray(), 1);
            Write(variable, matrix);
        }

        public void Write(string variable, Matrix matrix)
        {
            if (!Enabled)
                return;
            _logStringBuilder.AppendLine(BuildMatlabString(variable, matrix.ToMatlabString()).ToString());
        }

        public void Write(string variable, ComplexVector v)
        {
            if (!Enabled)
                return;
            _logStringBuilder.AppendLine(BuildMatlabString(variable, v.ToMatlabString()).ToString());
        }
    }
}
