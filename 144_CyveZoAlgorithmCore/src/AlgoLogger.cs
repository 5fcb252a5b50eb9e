/*
 * Writes log entries through NLog under a logger named after the method that called into this
 * class. Each public member takes stack frame 1, its caller, and GetCallerInfo turns that frame
 * into the logger name. Messages get an optional tag, the text of a Side, in front, joined with
 * '|'. The Debug overloads that take arguments check IsDebugEnabled before they turn each argument
 * into text and format it. An exception is written once, and once more for each inner exception.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using NLog;
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Core
{
    public sealed class AlgoLogger
    {
        public void Debug(Side side, string message, params object[] args)
        {
            // Frame 1 is the caller of Debug, so this check uses the same logger name that
            // LogPrivate later builds from the second frame 1 created below.
            var logger = LogManager.GetLogger(GetCallerInfo(new StackFrame(1, true)));
            if (!logger.IsDebugEnabled)
            {
                return;
            }

            for (var i = 0; i < args.Length; i++)
            {
                // Each argument is replaced, in the args array itself, by its text, so
                // string.Format only sees strings. An unsupported value becomes an empty string
                // after an error entry.
                args[i] = ConvertToString(side, args[i]);
            }

            LogPrivate(new StackFrame(1, true), side.ToString(), string.Format(message, args), LogLevel.Debug);
        }

        public void Debug(string message, params object[] args)
        {
            var logger = LogManager.GetLogger(GetCallerInfo(new StackFrame(1, true)));
            if (!logger.IsDebugEnabled)
            {
                return;
            }

            for (var i = 0; i < args.Length; i++)
            {
                args[i] = ConvertToString(Side.Both, args[i]);
            }

            // Formatting is skipped when there are no arguments, so a message such as "{a}" passes
            // unchanged instead of reaching string.Format. The Side overload above always formats.
            if (args.Length > 0)
            {
                message = string.Format(message, args);
            }

            LogPrivate(new StackFrame(1, true), string.Empty, message, LogLevel.Debug);
        }

        public void Debug(Side side, string message)
        {
            LogPrivate(new StackFrame(1, true), side.ToString(), message, LogLevel.Debug);
        }

        public void Trace(Side side, string message)
        {
            LogPrivate(new StackFrame(1, true), side.ToString(), message, LogLevel.Trace);
        }

        public void Trace(string message)
        {
            LogPrivate(new StackFrame(1, true), null, message, LogLevel.Trace);
        }

        public void Warning(string message)
        {
            LogPrivate(new StackFrame(1, true), null, message, LogLevel.Warn);
        }

        public void Error(Side side, Exception exception, string message)
        {
            LogExceptionPrivate(new StackFrame(1, true), side.ToString(), message, exception);
        }

        public void Error(Exception exception)
        {
            LogExceptionPrivate(new StackFrame(1, true), null, string.Empty, exception);
        }

        public void Error(Side side, string message)
        {
            LogPrivate(new StackFrame(1, true), side.ToString(), message, LogLevel.Error);
        }

        public bool IsDebugEnabled
        {
            get
            {
                return LogManager.GetLogger(GetCallerInfo(new StackFrame(1, true))).IsDebugEnabled;
            }
        }

        /// <summary>
        /// Handles int, long and short, arrays of each through ArrayStringSerializer, and strings.
        /// Any other value, null included, is reported through Error with the given side and gives
        /// an empty string. For null the type part of that message is empty.
        /// </summary>
        private string ConvertToString(Side side, object dataConverted)
        {
            var strData = string.Empty;
            switch (dataConverted)
            {
                case int[] ints:
                    strData = ArrayStringSerializer.ToString(ints);
                    break;
                case int i:
                    strData = i.ToString();
                    break;
                case long[] ints:
                    strData = ArrayStringSerializer.ToString(ints);
                    break;
                case long l:
                    strData = l.ToString();
                    break;
                case short[] shorts:
                    strData = ArrayStringSerializer.ToString(shorts);
                    break;
                case short t:
                    strData = t.ToString();
                    break;
                case string s:
                    strData = s;
                    break;
                default:
                    Error(side, $@"Cannot convert the type {dataConverted?.GetType()}");
                    break;
            }

            return strData;
        }

        private static void LogPrivate(StackFrame stackFrame, string tag, string message, LogLevel logLevel)
        {
            var logMessage = FormatLogMessageWithTag(tag, message);

            if (stackFrame == null)
            {
                return;
            }

            LogManager.GetLogger(GetCallerInfo(stackFrame)).Log(logLevel, logMessage);
        }

        private static void LogExceptionPrivate(StackFrame stackFrame, string tag, string message, Exception ex)
        {
            var logMessage = FormatLogMessageExceptionWithTag(tag, message, ex);

            if (stackFrame == null)
            {
                return;
            }

            var logger = LogManager.GetLogger(GetCallerInfo(stackFrame));

            logger.Error(ex, logMessage);

            // Walks the InnerException chain so each nested exception gets its own entry, with its
            // own message and stack trace. An exception with two nested inner exceptions gives
            // three entries, and a null ex skips the loop.
            for (var inner = ex?.InnerException; inner != null; inner = inner.InnerException)
            {
                logMessage = FormatLogMessageExceptionWithTag(tag, message, inner);
                logger.Error(inner, logMessage);
            }
        }

        /// <summary>
        /// Tag "T" and message "x" give "T|x". A null, empty or whitespace tag leaves "x", and a
        /// null message becomes empty.
        /// </summary>
        private static string FormatLogMessageWithTag(string tag, string message)
        {
            var logMessage = message ?? string.Empty;
            logMessage = (!string.IsNullOrWhiteSpace(tag))
                ? tag + "|" + logMessage
                : logMessage;
            return logMessage.ToString(CultureInfo.InvariantCulture);
        }

        private static string FormatLogMessageExceptionWithTag(string tag, string message, Exception ex)
        {
            var logMessage = string.Empty;
            if (ex != null)
            {
                // The exception part is "<Message> on threadID: <managed id>", then a CRLF and the
                // stack trace. With a null ex this part stays empty.
                logMessage = string.Format(CultureInfo.InvariantCulture, "{0} on threadID: {1}\r\n{2}", ex.Message?.ToString(CultureInfo.InvariantCulture), Thread.CurrentThread.ManagedThreadId, ex.StackTrace);
            }

            if (message != null)
            {
                logMessage = logMessage + "\r\n" + message;
            }
            
            logMessage = (string.IsNullOrWhiteSpace(tag))
                ? logMessage
                : tag + "|" + logMessage;
            return logMessage.ToString(CultureInfo.InvariantCulture);
        }

        public static string GetCallerInfo(StackFrame frame)
        {
            if (frame == null)
            {
                return string.Empty;
            }

            var item = frame.GetMethod();
            var className = item?.DeclaringType?.FullName;
            var methodName = item?.Name;

            return $@"{className} [ {methodName}( { GetParameterNames(item)}) {frame.GetFileLineNumber()} ]";
        }

        /// <summary>
        /// Joins "type name" pairs with ',' and no space, as in "System.Int32 a,System.String b". A
        /// method without parameters gives an empty string.
        /// </summary>
        private static string GetParameterNames(MethodBase method)
        {
            var sb = new StringBuilder();

            var first = true;
            foreach (var pi in method.GetParameters())
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    sb.Append(",");
                }

                sb.Append($@"{pi.ParameterType} {pi.Name}");
            }

            return sb.ToString();
        }
    }
}
