using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using NLog;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Helper class for the public API logging.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class ApiLoggingHelpers
    {
        private static readonly string PublicApiCallMarker = "#APICALL#";
        private static readonly string LifetimeMarker = "#LIFETIME#";
        private static readonly byte[] EmptyArguments = new byte[0];

        /// <summary>
        /// Determines whether API logging is enabled for the given logger.
        /// Note that if false is returned any method calling this is expected to do nothing else.
        /// </summary>
        /// <param name="logger">The logger to check</param>
        /// <returns>Whether or not it is safe to continue.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsApiLogEnabled(Logger logger)
        {
            if (logger is null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            // API logging is tied to the Debug level; callers are expected to skip all work when
            // this is false.
            return logger.IsDebugEnabled; 
        }


        /// <summary>
        /// Log a call of a public API for the use-case where start and end of execution occurs (for all practical purposes) at same time.
        /// </summary>
        /// <param name="logger">Logger</param>
        /// <param name="format">Log-message. Can contain 'placeholders' {0}, {1}, etc.</param>
        /// <param name="args">Values for placeholders</param>
        public static void LogLifetimeApiCall(Logger logger, string format, params object[] args)
        {
            if (logger is null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            if (format is null)
            {
                throw new ArgumentNullException(nameof(format));
            }

            if (IsApiLogEnabled(logger))
            {
                // The skip-value 2 here "magic" is chosen to skip the direct caller, and the thread-entry-call.
                // we need to be careful that this log isn't included in the caller log.
                var m = new StackFrame(2).GetMethod();
                var callerName = m == null ? "<unknown>" : (m.DeclaringType == null) ? m.Name : m.DeclaringType.FullName + "." + m.Name;
                var logmessage = $"{PublicApiCallMarker} {format} {LifetimeMarker}\r\n\t\t(caller: {callerName})";
                // args are passed to NLog as format parameters, so a format without placeholders
                // ignores them.
                logger.Debug(logmessage, args);
            }
        }
    }
}
