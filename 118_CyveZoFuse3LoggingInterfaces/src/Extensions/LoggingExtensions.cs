using System;
using System.Diagnostics;
using System.Reflection;
using NLog;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse3.Logging.Interfaces.Extensions
{
    /// <summary>
    /// Logging Extensions
    /// </summary>
    public static class LoggingExtensions
    {
        /// <summary>
        /// Convert Log Category to NLog.LogLevel
        /// </summary>
        /// <param name="category">Category</param>
        /// <returns>LogEvent</returns>
        public static LogLevel ToLogLevel(this Category category)
        {
            // Categories without a case, and any added later, fall back to Trace rather than
            // failing.
            return category switch
            {
                Category.TRACE => LogLevel.Trace,
                Category.DEBUG => LogLevel.Debug,
                Category.EXCEPTION => LogLevel.Error,
                Category.INFO => LogLevel.Info,
                Category.WARNING => LogLevel.Warn,
                _ => LogLevel.Trace
            };
        }

        /// <summary>
        /// Converts NLog.LogLevel to Category
        /// </summary>
        /// <param name="logLevel">LogLevel</param>
        /// <returns>Category</returns>
        public static Category ToCategory(this LogLevel logLevel)
        {
            // Levels without a matching branch, such as Fatal or Off, keep this Trace default, so
            // ToCategory is not the exact inverse of ToLogLevel.
            Category category = Category.TRACE;
            if (logLevel == LogLevel.Trace)
            {
                category = Category.TRACE;
            }
            else if (logLevel == LogLevel.Debug)
            {
                category = Category.DEBUG;
            }
            else if (logLevel == LogLevel.Error)
            {
                category = Category.EXCEPTION;
            }
            else if (logLevel == LogLevel.Info)
            {
                category = Category.INFO;
            }
            else if (logLevel == LogLevel.Warn)
            {
                category = Category.WARNING;
            }

            return category;
        }

        /// <summary>
        /// Return caller information: Class Name, Method Name, File Name and Line Number
        /// </summary>
        /// <param name="frame">StackFrame</param>
        /// <returns>CallerInformation (Class Name, Method Name, File Name and Line Number)</returns>
        public static string GetCallerInfo(this StackFrame frame)
        {
            string callerInfo = string.Empty;
            if (frame != null)
            {
                // GetMethod can return null; then declaringType, methodName and the parameter list
                // come out empty while the brackets remain.
                MethodBase method = frame.GetMethod();
                var declaringType = method?.DeclaringType?.FullName;
                var methodName = method?.Name;
                // Example output: "App.Foo [ Bar( String name, Int32 id) 42 ]".
                callerInfo = $"{declaringType} [ {methodName}( {method.GetParameterNames()}) {frame.GetFileLineNumber()} ]";
            }
            return callerInfo;
        }
      
        /// <summary>
        /// Check whether the stackframe is skipped for logging
        /// </summary>
        /// <param name="frame">StackFrame</param>
        /// <returns>True for skipped frames, false for not</returns>
        /// <remarks>Skipped frames are async frames. For these, we want skip the state machine methods and jump on the parent
        /// async method. For that step, we should skip on MoveNext, but not on MoveNextStart. MoveNextStart contains AsyncMethodBuilderCore.Start string in its name
        /// </remarks>
        public static bool IsSkippedFrame(this StackFrame frame)
        {
            bool isSkippedFrame = false;
            if (frame != null)
            {
                MethodBase method = frame.GetMethod();
                // Frames count as skipped only when the method is hide-by-signature and declared
                // on a type whose full name starts with AsyncMethodBuilderCore, so callers can
                // step past async builder plumbing to the awaiting method.
                if (method != null &&
                    method.Attributes.HasFlag(MethodAttributes.HideBySig) &&
                    method.DeclaringType?.FullName?.StartsWith("System.Runtime.CompilerServices.AsyncMethodBuilderCore") == true)
                {
                    isSkippedFrame = true;
                }
            }
            return isSkippedFrame;
        }

        /// <summary>
        /// Gets Parameter Names of the given method
        /// </summary>
        /// <param name="method">MethodBase</param>
        /// <returns>Parameter Names</returns>
        public static string GetParameterNames(this MethodBase method)
        {
            string parameterNames = string.Empty;
            if (method != null)
            {
                ParameterInfo[] parameters = method.GetParameters();
                foreach (ParameterInfo parameter in parameters)
                {
                    // Each parameter appends "Type name, ", which leaves a trailing comma and
                    // space.
                    parameterNames += $"{parameter.ParameterType.Name} {parameter.Name}, ";
                }
                // Trim removes the final space before TrimEnd removes the comma; in the other
                // order the comma would remain.
                parameterNames = parameterNames.Trim().TrimEnd(',');
            }
            return parameterNames;
        }

        /// <summary>
        /// Returns the inner Exception
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <returns>Exception</returns>
        public static Exception GetInnerException(this Exception ex)
        {
            // Recurses to the innermost exception; a null input returns null and an exception
            // without an inner one returns itself.
            if (ex?.InnerException != null)
            {
                return ex.InnerException.GetInnerException();
            }
            return ex;
        }
    }
}
