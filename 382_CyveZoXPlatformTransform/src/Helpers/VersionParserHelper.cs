/*
 * Low-level conversions shared by the version parsers. They map a two-letter platform code to an
 * AlgoPackage, turn a two-character string into its UTF-8 bytes, and turn two ASCII digit bytes
 * back into a number from 0 to 99. Failures surface as ArgumentException, so callers that catch
 * only that type can treat every bad input the same way.
 */
using System;
using System.Text;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.XPlatform.Transform.Helpers
{
    internal static class VersionParserHelper
    {
        internal static AlgoPackage DecodeFrom2LettersUtf8(string representation)
        {
            // The InvalidOperationException raised for an unknown code is rethrown as
            // ArgumentException, which the Try methods of the DC parser catch.
            try { return representation.AlgoPackageAbbreviationToEnum(); }
            catch (InvalidOperationException)
            {
                throw new ArgumentException("Could not match '" + representation + "' with an algorithm platform.");
            }
        }

        internal static byte[] Convert2DigitUtf8ToBytes(this string utf8StringInput)
        {
            if (utf8StringInput == null)
            {
                throw new ArgumentNullException(nameof(utf8StringInput));
            }

            // The length is counted in chars, so a two-digit string such as "07" yields exactly
            // two bytes.
            if (utf8StringInput.Length != 2)
            {
                throw new ArgumentException($"Expected length of {nameof(utf8StringInput)} to be 2, but was {utf8StringInput.Length}.");
            }

            return Encoding.UTF8.GetBytes(utf8StringInput);
        }

        internal static byte Convert2DigitAsciiNumberToByte(byte[] input)
        {
            if (input.Length != 2)
            {
                throw new ArgumentException($"Expected input length to be 2, but was {input.Length}");
            }
            // Each byte is read as a char, so {0x30, 0x37} becomes "07" and parses to 7.
            if (!int.TryParse($"{(char)input[0]}{(char)input[1]}", out int result))
            {
                throw new ArgumentException($"Could not parse byte input as integer. Input: {input[0]:X2}, {input[1]:X2}");
            }

            // int.TryParse accepts a sign, so "-5" parses to -5 and is rejected here.
            if (result > 99 || result < 0)
            {
                throw new ArgumentException($"Unexpected output was {result} from {input[0]:X2} and {input[1]:X2}");
            }

            return (byte)result;
        }
    }
}
