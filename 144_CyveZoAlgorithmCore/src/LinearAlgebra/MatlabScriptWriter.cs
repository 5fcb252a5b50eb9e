using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core.Filter;

namespace CyveZo.Algorithm.Core.LinearAlgebra
{
	/// <summary>
	/// Used for debugging purposes, writing an ordinary string with the syntax of MATLAB.
	/// </summary>
    [SpecialFolderIoPermission(SecurityAction.Assert,Folder=Environment.SpecialFolder.MyDocuments)]
    public class MatlabScriptWriter : IDisposable
    {
        #region Ctor and Dtor
        /// <summary>
		/// Constructor
		/// </summary>
		protected MatlabScriptWriter() 
		{
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~MatlabScriptWriter()
		{
			// Passes false, so the finalizer leaves the text writer alone, since that object may
			// already have been finalized.
			Dispose(false);
		}
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already released the writer, so the finalizer has nothing left to
            // do.
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose paradigm.
        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated calls harmless, as when Close disposes and a using block disposes
            // again.
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_textWriter != null)
                    {                        
                        _textWriter.Dispose();
                    }

                }
                _disposed = true;
            }
        }
        #endregion

        /// <summary>
		/// Gets a value indicating whether the writer is enabled.
		/// </summary>
		/// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
		public bool Enabled { get; private set; }

		/// <summary>
		/// Opens the writer for writing to files.
		/// </summary>
		public string Open(string filename)
		{
			// Until Open runs, Enabled is false and every Write returns without recording
			// anything.
			_textWriter = new StreamWriter(filename);
			Enabled = true;

            // Replacing the builder here drops text this instance collected earlier.
            _logStringBuilder = new StringBuilder();
            return filename;
		}

        /// <summary>
		/// Gets the log string.
		/// </summary>
		public string GetLogString() {
			return _logStringBuilder.ToString();
		}

		/// <summary>
		/// Close for ever
		/// </summary>
		public void Close()
		{
			// Close before Open, or a second Close, does nothing.
			if (!Enabled) {
				return;
			}

			// Nothing reaches the file before this point. The whole log is written, flushed and
			// closed before Dispose.
			_textWriter.Write( _logStringBuilder.ToString());
			_textWriter.Flush();
			_textWriter.Close();
			Enabled = false;
            Dispose();
		}

        /// <summary>
		/// Create a matlab structure to store the variables in
		/// </summary>
		public void StructureHeader(string matlabStructure)
		{
			// Every recorded line is prefixed with this name, so set it before writing.
			// BuildMatlabString reads its Length, so a null name throws there. With "dbg",
			// Write("gain", 2.5) records "dbg.gain=2.5;".
			_matlabStructure = matlabStructure;
		}

		/// <summary>
		/// Write string to writer.
		/// </summary>
		/// <param name="str">The string.</param>
		public virtual void Write(string str)
		{
			if (!Enabled) {
				return;
			}
            _logStringBuilder.AppendLine(str);
		}

		/// <summary>
		/// Write string to writer.
		/// </summary>
		/// <param name="variable">variable name</param>
		/// <param name="str">The string.</param>
		public virtual void Write(string variable, string str)
		{			
            if (!Enabled)
            {
                return;
            }

			// Repeated text for one variable accumulates. The first write creates the cell {'x'},
			// and later writes append a row.
			_logStringBuilder.Append("if (~isfield(" + _matlabStructure + ",'" + variable + "')),");
            _logStringBuilder.AppendLine(_matlabStructure + "." + variable + "={'" + str + "'};else " + _matlabStructure + "." + variable + " = [" + _matlabStructure + "." + variable + " ; '" + str + "'];end;");
		}

		/// <summary>
		/// Write a formula to p file
		/// </summary>
		/// <param name="variable">variable name</param>
		/// <param name="str">The string.</param>
		/// <param name="bFormula">If true a formula is written by omitting the quotation marks in a MATLAB string</param>
		public void Write(string variable, string str, bool bFormula) {
			if (!bFormula) {
				Write(variable,str);
				return;
			}

			if (!Enabled) {
				return;				
			}
            // The text goes in unquoted, so it must be valid MATLAB expression text.
            _logStringBuilder.AppendLine(_matlabStructure + "." + variable + "=" + str + ";");			
		}

		/// <summary>
		/// Writes the specified variable.
		/// </summary>
		/// <param name="variable">The variable.</param>
		/// <param name="v">The v.</param>
		public virtual void Write(string variable, Vector v)
		{
			if (!Enabled) {
				return;
			}

            _logStringBuilder.AppendLine(BuildMatlabString(variable, v.ToMatlabString()).ToString());
		}

		public virtual void Write(string variable, double v)
		{
			if (!Enabled) {
				return;
			}
            // The invariant culture keeps '.' as the decimal separator whatever the current locale
            // is.
            _logStringBuilder.AppendLine(BuildMatlabString(variable, v.ToString(System.Globalization.CultureInfo.InvariantCulture)).ToString());
		}

		public virtual void Write(string variable, FilterCoefficients v)
		{
			if (!Enabled) {
				return;
			}

			// The coefficients become two fields of a nested structure, variable.B and variable.A.
			_logStringBuilder.AppendLine(BuildMatlabString(variable + ".B", v.B.ToMatlabString()).ToString());
			_logStringBuilder.AppendLine(BuildMatlabString(variable + ".A", v.A.ToMatlabString()).ToString());
		}

		private StringBuilder BuildMatlabString(string variable, string data)
		{
			// The 3 covers '.', '=' and ';'. For "dbg", "g" and "1" that gives 3+1+1+3 = 8.
			var returnString = new StringBuilder(_matlabStructure.Length + variable.Length + data.Length + 3);
			returnString.Append(_matlabStructure);
			returnString.Append(".");
			returnString.Append( variable);
			returnString.Append("=");
			returnString.Append( data);
			returnString.Append(";");
			return returnString;
		}

		public virtual void Write(string variable, bool b)
		{
			if (!Enabled) {
				return;
			}
			_logStringBuilder.AppendLine(BuildMatlabString(variable, b ? "1" : "0").ToString());
		}
		/// <summary>
		/// Writes the specified variable.
		/// </summary>
		/// <param name="variable">The variable.</param>
		/// <param name="v">The v.</param>
		public virtual void Write(string variable, int[] v)
		{
			if (!Enabled) {
				return;
			}
            _logStringBuilder.AppendLine(BuildMatlabString(variable, v.ToVector().ToMatlabString()).ToString());
		}

        /// <summary>
		/// Writes the specified variable.
		/// </summary>
		/// <param name="variable">The variable.</param>
		/// <param name="sortedList">The sortedList.</param>
		public virtual void Write(string variable, SortedList<double, double> sortedList)
        {
            if (!Enabled)
            {
                return;
            }

            // Row 0 holds the keys and row 1 the values, with one column per entry in ascending
            // key order.
            var matrix = new Matrix(2, sortedList.Values.Count());

            matrix.SetRowVector((Vector)sortedList.Keys.ToArray(), 0);
            matrix.SetRowVector((Vector)sortedList.Values.ToArray(), 1);

		    _logStringBuilder.AppendLine(BuildMatlabString(variable, matrix.ToMatlabString()).ToString());
        }

        /// <summary>
		/// Writes the specified variable.
		/// </summary>
		/// <param name="variable">The variable.</param>
		/// <param name="matrix">The matrix.</param>
		public virtual void Write(string variable, Matrix matrix)
		{
			if (!Enabled) {
				return;
			}

            _logStringBuilder.AppendLine(BuildMatlabString(variable, matrix.ToMatlabString()).ToString());
		}

		/// <summary>
		/// Writes the specified variable.
		/// </summary>
		/// <param name="variable">The variable.</param>
		/// <param name="v">The v.</param>
		public virtual void Write(string variable, ComplexVector v)
		{
			if (!Enabled) {
				return;
			}

            _logStringBuilder.AppendLine( BuildMatlabString(variable, v.ToMatlabString()).ToString());
		}

        #region Private Fields

        private StringBuilder _logStringBuilder = new StringBuilder();

        private bool _disposed;

        private string _matlabStructure;

        private TextWriter _textWriter;

        #endregion
    }
}
