/*
 * Process-wide logger: one instance is created through a creating Instance overload, and every
 * other class then fetches it with the parameterless Instance. Write sends text to an MsiLogger
 * when one was given; otherwise it appends a timestamped line to the log file.
 */
using System;
using System.IO;

namespace FuseCACSharp.DataAccess
{
	internal class Logger
	{
        /// <summary>
        /// Shared by all callers. Instance() throws until one of the creating overloads has run.
        /// </summary>
        static Logger _instance = null;
        static string _logfile = null;
        MsiLogger _msilogger;
        readonly object _lock = new object();

        protected Logger (string logfile)
        {
            _logfile = logfile;
        }
        protected Logger (MsiLogger msilogger)
        {
            _msilogger = msilogger;
        }
        static internal Logger Instance()
        {
            if (_instance == null)
            {
                throw new ArgumentException("First instance must specify logfile");
            }
            return _instance;
        }
        /// <summary>
        /// May be called only once. A log file already at the path is deleted, so each run starts a
        /// fresh file.
        /// </summary>
        static internal Logger Instance(string logfile)
        {
            if (_instance != null)
            {
                throw new ArgumentException("Logfile should only be specified once.");
            }
            _logfile = logfile;
            _instance = new Logger (logfile);

            if (File.Exists(logfile))
            {
                File.Delete(logfile);
            }
            return _instance;
        }
        /// <summary>
        /// Replaces any existing instance without the once-only check, and the new instance writes
        /// only to the MsiLogger.
        /// </summary>
        static internal Logger Instance(MsiLogger msilogger)
        {
            _instance = new Logger(msilogger);
            return _instance;
        }
		internal void Write(string text)
        {
            if (_msilogger != null)
            {
                _msilogger.Write(text);
                return;
            }
            // The lock keeps appends from this instance in order. Each write opens the file,
            // appends one line of "MM-dd-yy hh:mm:ss.ff:", a tab and the text, then closes the
            // file.
            lock (_lock)
                {
                    var now = DateTime.Now;
                    using (StreamWriter writer = new StreamWriter(_logfile, true))
                        writer.WriteLine(now.ToString("MM-dd-yy hh:mm:ss.ff")+":" + "\t" + text);
                }
		}
	}
}
