using CyveZo.XPlatform.BleIdentifier;
using System;
using System.Linq;
using System.Text;

namespace CyveZo.XPlatform.Transform.Helpers
{
    /// <summary>
    /// All errors from these helpers are raised as argument exceptions.
    /// </summary>
    internal static class DcVersionParserHelper
    {
        /// <summary>
        /// Converts a two letter string to an algorithm platform - typically used for converting FO/LX (made by a bluetoothchip) to its corresponding <see cref="AlgoPackage"/>.
        /// </summary>
        internal static AlgoPackage DecodeFrom2LettersUtf8(string representation)
        {
            try
            {
                return AlgorithmPlatformHelper.AlgoPackageAbbreviationToEnum(representation);
            }
            catch (InvalidOperationException)
            {
                // The lookup's InvalidOperationException becomes an ArgumentException so that
                // callers see the same error type for any bad input. The original exception is not
                // kept.
                throw new ArgumentException("Could not match '" + representation + "' with an algorithm platform.");
            }
        }

        internal static byte[] Convert2DigitUtf8ToBytes(this string utf8StringInput)
        {
            if (utf8StringInput == null)
            {
                throw new ArgumentNullException(nameof(utf8StringInput));
            }
           
            if (utf8StringInput.Length != 2) //Every letter is supposed to be one utf character - each counted as one item in the string.
            {
                throw new ArgumentException(string.Format("Expected length of {0} to be 2, but was {1}.", nameof(utf8StringInput), utf8StringInput.Length));
            }
            // The length check counts UTF-16 characters, not bytes, so any non-ASCII character
            // makes the result longer than 2 bytes. For example, "é1" becomes 3 bytes.
            return Encoding.UTF8.GetBytes(utf8StringInput);
        }

        /// <summary>
        /// This method takes two digit array of bytes in the ASCII format 0-9 as an input, and returns its corresponding byte value [0..99].
        /// </summary>
        internal static byte Convert2DigitAsciiNumberToByte(byte[] input)
        {
            if (input.Length != 2)
            {
                throw new ArgumentException(string.Format("Expected input length to be 2, but was {0}", input.Length));
            }
            // Each byte becomes the char with the same code, so {0x34, 0x32} gives "42" and then
            // 42.
            string utf8Representation = string.Format("{0}{1}", (char)input[0], (char)input[1]);
            bool parseSuccess = int.TryParse(utf8Representation, out int result);
            if (parseSuccess == false)
            {
                throw new ArgumentException(string.Format("Could not parse byte input as integer. Input: {0:X2}, {1:X2}", input[0], input[1]));
            }

            // With two characters the largest value is 99, so only a leading minus sign, as in
            // "-5", can fail this check.
            if (result > 99 || result < 0)
            {
                throw new ArgumentException(string.Format("Unexpected output was {0} from {1:X2} and {2:X2}", result, input[0], input[1]));
            }

            return (byte)result;
        }
    }
}
