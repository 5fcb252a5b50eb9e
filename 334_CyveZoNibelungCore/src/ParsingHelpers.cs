using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace CyveZo.Nibelung.Core
{
    /// <summary>
    /// Contains various helper methods for converting data.
    /// </summary>
    internal class ParsingHelpers
    {
        /// <summary>
        /// Parse a NULL terminated UTF-8 string.
        /// </summary>
        /// <param name="value">The byte array.</param>
        /// <returns>The string or null.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string ParseBtUtf8String(byte[] value)
        {
            // Null is rejected, but an empty array is accepted and yields an empty string.
            if (value == null) throw new ArgumentNullException(nameof(value));
            
            // Only bytes before the first zero are decoded, so anything after the terminator is
            // dropped.
            int index = Array.FindIndex(value, c => c == '\0');
            // With no zero byte, the whole array is decoded as text.
            return index >= 0 ? Encoding.UTF8.GetString(value, 0, index) : Encoding.UTF8.GetString(value);
        }

        /// <summary>
        /// Convert a string to UTF8 byte format
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] ConvertUtf8StringToBytes(string str)
        {
            if (str == null) throw new ArgumentNullException(nameof(str));
            // An empty string gives an empty array; no zero terminator is appended.
            return Encoding.UTF8.GetBytes(str);
        }
    }
}
