using System;
using System.Globalization;
using System.IO;
using System.Text;
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku2 
{
    /// <summary>
    /// Log of the FMM calibration
    /// </summary>
    internal class FmmCalibrationLog:IDisposable
    {
        // To detect redundant calls
        private bool _disposed;
        private StreamWriter _streamwriter;
        private bool _enableLogging;

        #region Constructor and Destructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="enable"></param>
        public FmmCalibrationLog(bool enable) 
        {
            _enableLogging = enable;
            if (!_enableLogging)
            {
                return;
            }

            // The writer opens in append mode, so each run adds to the existing file;
            // PrepareLogging's header separates the runs.
            var filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ".\\fmmlog.txt");
            _streamwriter = new StreamWriter(filename, true);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~FmmCalibrationLog()
        {
            // Passing false keeps the finalizer from touching the writer, which is itself a
            // managed object.
            Dispose(false);
        }

        #endregion

        #region Public Collections and Methods

        /// <summary>
        /// Description
        ///     Writes a Vector to the log as a Matlab like assignment.
        /// Example: varname = [...];
        /// </summary>
        /// <param name="vec"></param>
        /// <param name="varname"></param>
        public void LogVector(Vector vec, string varname)
        {
            if (!_enableLogging)
            {
                return;
            }

            var sb = new StringBuilder(varname);
            sb.Append(" = ");
            sb.Append(vec.ToMatlabString());
            sb.Append(";");

            _streamwriter.WriteLine(sb);
        }

        /// <summary>
        /// Close log handle
        /// </summary>
        public void LogClose()
        {
            if (!_enableLogging)
            {
                return;
            }

            _streamwriter.Flush();
            _streamwriter.Close();
            _streamwriter = null;
            // Clearing the flag turns later LogVector, PrepareLogging and LogClose calls into
            // no-ops, so they never reach the nulled writer.
            _enableLogging = false;
            Dispose();
        }

        /// <summary>
        /// Print a string indicating that a new log file is starting.
        /// </summary>
        public void PrepareLogging()
        {
            if (!_enableLogging)
            {
                return;
            }

            _streamwriter.WriteLine("");
            _streamwriter.WriteLine("=============================");
            // Invariant culture keeps the timestamp format the same regardless of the machine's
            // locale.
            _streamwriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            _streamwriter.WriteLine("=============================");
            _streamwriter.WriteLine("");
        }

        #endregion

        #region IDisposable Methods

        /// <summary>
        ///  Public implementation of Dispose pattern callable by consumers.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Protected implementation of Dispose pattern.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls, including the one from LogClose, do nothing after the first.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // The writer is null when logging was disabled at construction or after LogClose,
                // hence the null-conditional call.
                _streamwriter?.Dispose();
            }

            _disposed = true;
        }

        #endregion
    }
}
