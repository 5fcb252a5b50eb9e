using System;
using System.Globalization;
using System.Text;

namespace CyveZo.Fuse.Support
{
    /// <summary>
    /// One log line: the time, a kind and the text.
    /// </summary>
    public abstract class LogFormat : IFormatHandler
    {
        public abstract string Format(object data);

        protected static string Line(string kind, string text)
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " [" + kind + "] " + text + Environment.NewLine;
        }
    }

    public class InformationFormat : LogFormat
    {
        public override string Format(object data)
        {
            return Line("Info", Convert.ToString(data, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// The exception's severity, message, type and stack, inner exceptions included.
    /// </summary>
    public class ExceptionFormat : LogFormat
    {
        public override string Format(object data)
        {
            var exception = data as Exception;
            if (exception == null)
            {
                return Line("Exception", Convert.ToString(data, CultureInfo.InvariantCulture));
            }

            var severity = (exception as DFuseException)?.Severity.ToString() ?? "Exception";
            return Line(severity, Describe(exception));
        }

        protected static string Describe(Exception exception)
        {
            var text = new StringBuilder();
            for (var e = exception; e != null; e = e.InnerException)
            {
                text.AppendLine(e.GetType().FullName + ": " + e.Message);
                if (e.StackTrace != null)
                {
                    text.AppendLine(e.StackTrace);
                }
            }

            return text.ToString();
        }
    }

    /// <summary>
    /// The exception as a report to send: the machine and time, then its description.
    /// </summary>
    public class ExceptionEmailFormat : ExceptionFormat
    {
        public override string Format(object data)
        {
            return "Machine: " + Environment.MachineName + Environment.NewLine + base.Format(data);
        }
    }

    /// <summary>
    /// The session's first line: brand, market and the versions running.
    /// </summary>
    public class SessionFormat : LogFormat
    {
        public string Brand { get; set; }
        public string Market { get; set; }
        public string PlatformVersion { get; set; }
        public string BrandVersion { get; set; }

        public override string Format(object data)
        {
            return Line("Session", "Brand=" + Brand + " Market=" + Market + " Platform=" + PlatformVersion + " Application=" + BrandVersion);
        }
    }

    /// <summary>
    /// How long a timed step took.
    /// </summary>
    public class TimeStudyFormat : LogFormat
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }

        public override string Format(object data)
        {
            return Line("TimeStudy", data + " " + (End - Start).TotalMilliseconds.ToString(CultureInfo.InvariantCulture) + " ms");
        }
    }
}
