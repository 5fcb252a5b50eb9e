using System;
using System.Collections.Generic;
using NLog;

namespace CyveZo.Nibelung.Core
{
    /// <summary>
    /// Hex output is only built when debug logging is on, so callers can pass these into log calls
    /// cheaply.
    /// </summary>
    internal static class StringDebugLogExtensions
    {
        /// <summary>
        /// Shared by every overload below, so the debug check follows whichever logger was set
        /// last.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        internal static void SetLogger(Logger logger)
        {
            // Replaces the logger for all later calls, including those on other threads.
            _logger = logger;
        }

        internal const string NoDebugDefaultValue = "<..>";

        /// <summary>
        /// Convert a byte array to a hexadecimal formatted human readable string.
        /// </summary>
        /// <param name="data">A byte array.</param>
        /// <returns>A human readable string with the bytes formatted in hex.</returns>
        public static string ToDebugHexString(this byte[] data)
        {
            // With debug logging off, null input returns the placeholder instead of throwing.
            return !_logger.IsDebugEnabled 
                ? NoDebugDefaultValue
                : data == null ? throw new ArgumentNullException(nameof(data)) : data.ToHexString();
        }

        /// <summary>
        /// Convert a sequence of bytes to a hexadecimal formatted human readable string.
        /// </summary>
        /// <param name="data">A sequence of bytes.</param>
        /// <returns>A human readable string with the bytes formatted in hex.</returns>
        public static string ToDebugHexString(this IEnumerable<byte> data)
        {
            // An array argument binds to the byte[] overload instead, since it is the more
            // specific match.
            return !_logger.IsDebugEnabled
                ? NoDebugDefaultValue
                : data == null ? throw new ArgumentNullException(nameof(data)) : data.ToHexString();
        }

        /// <summary>
        /// Convert a readonly collection of bytes to a hexadecimal formatted human readable string.
        /// </summary>
        /// <param name="data">A readonly collection of bytes.</param>
        /// <returns>A human readable string with the bytes formatted in hex.</returns>
        public static string ToDebugHexString(this IReadOnlyCollection<byte> data)
        {
            // With debug logging off, the collection is never enumerated.
            return !_logger.IsDebugEnabled
                ? NoDebugDefaultValue
                : data == null ? throw new ArgumentNullException(nameof(data)) : data.ToHexString();
        }
    }
}
