using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Diagnostics.CodeAnalysis;


namespace CyveZo.Ratatosk
{
    public static class StringExtentions
    {
        #region Hex conversion methods


        /// <summary>
        /// Returned by the Safe variants in place of throwing on null input.
        /// </summary>
        private const string NullString = "<null>";
        /// <summary>
        /// Formats the byte array in a Hex string.
        /// </summary>
        /// <param name="data">Byte array to convert.</param>
        /// <returns>String representing the byte array.</returns>
        public static string ToHexString(this byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // Bytes are written as two upper-case hex digits separated by ", ", e.g. 0A, FF.
            return string.Join(", ", (from b in data select b.ToString("X2")).ToArray());
        }

        /// <summary>
        ///  Formats the byte enumberable in a Hex string.
        /// </summary>
        /// <param name="data">Byte array to convert.</param>
        /// <returns>String representing the byte array.</returns>
        public static string ToHexString(this IEnumerable<byte> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            return string.Join(", ", (from b in data select b.ToString("X2")).ToArray());
        }

        /// <summary>
        /// Formats the byte collection in a Hex string.
        /// </summary>
        /// <param name="data">Byte collection to convert.</param>
        /// <returns>String representing the byte array.</returns>
        public static string ToHexString(this IReadOnlyCollection<byte> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            return string.Join(", ", (from b in data select b.ToString("X2")).ToArray());
        }

        /// <summary>
        /// Formats a short enumerable in a Hex string.
        /// </summary>
        /// <param name="data">Short enumerable to convert.</param>
        /// <returns>String representing the short enumerable.</returns>
        [SuppressMessage("Microsoft.Design", "CA1026:UseDefaultParametersInsteadOfOverloads", Justification = "Would not gartavan readable")]
        public static string ToHexString(this IEnumerable<Int16> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // X4 prints negative shorts in two's complement, e.g. -1 as FFFF.
            return string.Join(", ", (from b in data select b.ToString("X4")).ToArray());
        }

        /// <summary>
        /// Formats an int enumerable in a Hex string.
        /// </summary>
        /// <param name="data">Int16 enumerable to convert.</param>
        /// <returns>String representing the int enumerable.</returns>
        public static string ToHexString(this IEnumerable<Int32> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // X4 is a minimum width only, so values above 0xFFFF print with up to 8 digits.
            return string.Join(", ", (from b in data select b.ToString("X4")).ToArray());
        }

        /// <summary>
        /// Formats a long enumerable in a Hex string.
        /// </summary>
        /// <param name="data">Long enumerable to convert.</param>
        /// <returns>String representing the long enumerable.</returns>
        public static string ToHexString(this IEnumerable<Int64> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // X8 is a minimum width, so larger longs print with up to 16 digits.
            return string.Join(", ", (from b in data select b.ToString("X8")).ToArray());
        }


        /// <summary>
        /// Formats the byte array in a Hex string. If the array is null then <see cref="NullString"/> is returned.
        /// </summary>
        /// <param name="data">Byte array to convert.</param>
        /// <returns>String representing the byte array.</returns>
        public static string ToHexStringSafe(this byte[] data)
        {
            if (data == null)
            {
                return NullString;
            }

            return string.Join(", ", (from b in data select b.ToString("X2")).ToArray());
        }

        /// <summary>
        /// Formats a short enumerable in a Hex string. If the enumerable is null then <see cref="NullString"/> is returned.
        /// </summary>
        /// <param name="data">Short enumerable to convert.</param>
        /// <returns>String representing the short enumerable.</returns>
        [SuppressMessage("Microsoft.Design", "CA1026:UseDefaultParametersInsteadOfOverloads", Justification = "Would not gartavan readable")]
        public static string ToHexStringSafe(this IEnumerable<Int16> data)
        {
            if (data == null)
            {
                return NullString;
            }

            return string.Join(", ", (from b in data select b.ToString("X4")).ToArray());
        }

        /// <summary>
        ///  Formats an int enumerable in a Hex string. If the enumerable is null then <see cref="NullString"/> is returned.
        /// </summary>
        /// <param name="data">Int16 enumerable to convert.</param>
        /// <returns>String representing the int enumerable.</returns>
        public static string ToHexStringSafe(this IEnumerable<Int32> data)
        {
            if (data == null)
            {
                return NullString;
            }

            return string.Join(", ", (from b in data select b.ToString("X4")).ToArray());
        }

        /// <summary>
        ///  Formats a long enumerable in a Hex string. If the enumerable is null then <see cref="NullString"/> is returned.
        /// </summary>
        /// <param name="data">Long enumerable to convert.</param>
        /// <returns>String representing the long enumerable.</returns>
        public static string ToHexStringSafe(this IEnumerable<Int64> data)
        {
            if (data == null)
            {
                return NullString;
            }

            return string.Join(", ", (from b in data select b.ToString("X8")).ToArray());
        }
        #endregion


        /// <summary>
        /// Switches over every second character in a strings.
        /// </summary>
        /// <param name="text">String with characters to switch.</param>
        /// <returns>Resulting string with switched over characters.</returns>
        public static string CharacterSwap(this string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            var result = new StringBuilder();
            // The bound rounds Length down to even, so an odd final character is dropped, e.g.
            // "abcde" gives "badc".
            for (int i = 0; i < (text.Length >> 1) << 1; i += 2)
            {
                var c1 = text[i];
                var c2 = text[i + 1];

                result.Append(c2);
                result.Append(c1);
            }

            return result.ToString();
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:1Do not pass literals as localized parameters", MessageId = "System.String.Format(System.String,System.Object)", Justification = "Hardly ever used, and no parameter needed to be localized")]
        public static string TimeoutToString(this TimeSpan timeout)
        {
            // TimeSpan.Zero is shown as blocking; any other timeout as its total milliseconds.
            return timeout != TimeSpan.Zero ? string.Format("{0} ms", timeout.TotalMilliseconds) : "[Blocking]";
        }

        /// <summary>
        /// Truncate a long string
        /// </summary>
        /// <param name="value">Original value</param>
        /// <param name="maxLength">Maximum length of the returned string</param>
        /// <param name="truncationSuffix">String to append upon truncation</param>
        /// <returns>Original or truncated string if original is too long</returns>
        public static string Truncate(this string value, int maxLength, string truncationSuffix = "[...]")
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // The suffix is counted inside maxLength, so the result is exactly maxLength long;
            // maxLength shorter than the suffix makes Substring throw.
            if (value.Length > maxLength)
            {
                return value.Substring(0, maxLength - truncationSuffix.Length) + truncationSuffix;
            }

            return value;
        }

        /// <summary>
        /// Truncate a long string or at occurence of line feed or carriage return.
        /// Useful for e.g. exception messages that can be very long but where it is sufficient to just log the first line.
        /// </summary>
        /// <param name="value">Original value</param>
        /// <param name="maxLength">Maximum length of the returned string</param>
        /// <param name="truncationSuffix">String to append upon truncation</param>
        /// <returns>Original or truncated string if original is too long</returns>
        public static string TruncateOrNewLine(this string value, int maxLength, string truncationSuffix = "[...]")
        {
            // Truncating first keeps the line search within maxLength; a null value throws on
            // IndexOf below.
            var lenthTruncatedValue = Truncate(value, maxLength, truncationSuffix);
            var indexOfLinefeed = lenthTruncatedValue.IndexOf('\n');
            var indexOfCarriageReturn = lenthTruncatedValue.IndexOf('\r');
            // When only one of the two characters is present the other index is -1, so Max picks
            // the one found.
            var lowestIndex = indexOfLinefeed != -1 && indexOfCarriageReturn != -1
                ? Math.Min(indexOfLinefeed, indexOfCarriageReturn)
                : Math.Max(indexOfLinefeed, indexOfCarriageReturn);

            if (lowestIndex == -1)
            {
                return lenthTruncatedValue;
            }

            // The suffix is appended after cutting at the line break, so the result can exceed
            // maxLength by up to the suffix length.
            return lenthTruncatedValue.Substring(0, lowestIndex) + truncationSuffix;
        }
    }
}
