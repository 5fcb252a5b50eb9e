/*
 * Converts bytes to and from unpadded base64url text, rewrites lowercase letters in a version
 * string as two-digit numbers, and compares System.Version values to tell a major update from a
 * minor one. The methods are independent static helpers; the only shared state is a read-only
 * alphabet string that gives each letter its position.
 */
using System;
using System.Text.RegularExpressions;

namespace CyveZo.XPlatform.Helpers
{
    public static class ConversionHelpers
    {
        #region Base64 Helpers
        public static string GetBase64StringFromBytes(this Byte[] input)
        {
            string base64EncodedText = 
                Convert.ToBase64String(input);
            // Keeps only the text before the first '=', which removes the padding: bytes FB FF
            // encode as "+/8=", and after the replacements below this ends as "-_8".
            base64EncodedText = 
                base64EncodedText.Split('=')[0];
            // Apply base64url formatting: 
            // drop the '=' padding characters,
            // replace '+' by '-' and '/' by '_'
            base64EncodedText = 
                base64EncodedText.Replace('+', '-');
            base64EncodedText = 
                base64EncodedText.Replace('/', '_');

            return base64EncodedText;
        }

        public static Byte[] GetBytesFromBase64EncodedString(string encodedText)
        {
            string base64EncodedText = encodedText;

            base64EncodedText = base64EncodedText.Replace('-', '+');
            base64EncodedText = base64EncodedText.Replace('_', '/');
            // Unpadded base64url leaves a length remainder of 0, 2 or 3, and padding restores a
            // multiple of 4: "-_8" becomes "+/8=" and decodes to FB FF. A remainder of 1 cannot
            // come from any byte count, so it throws.
            switch (base64EncodedText.Length % 4)
            {
                case 2: base64EncodedText += "==";
                    break;
                case 3: base64EncodedText += "=";
                    break;
                case 0: break;
                default: throw new Exception("Illegal base64url string!");
            }

            return Convert.FromBase64String(base64EncodedText);
        }
        #endregion

        public static string ConvertFirmwareVersionForAsciiBytes(string originalVersion)
        {
            var reg = "[a-z]";
            var evlRXScarmbler = new MatchEvaluator(WordScrambler);
            var asciiVersion = originalVersion;
            if (!string.IsNullOrEmpty(originalVersion))
            {
                // Each lowercase letter becomes 10 plus its alphabet position, so "1.2a" becomes
                // "1.210"; null or empty input is returned unchanged.
                asciiVersion = Regex.Replace(originalVersion, reg, evlRXScarmbler);
            }

            return asciiVersion;
        }

        private static string WordScrambler(Match match)
        {
            int count = match.Value.Length;
            string result = string.Empty;
            for (int i = 0; i < match.Value.Length; i++)
            {
                // The pattern matches one letter at a time, so the loop runs once per match: 'c'
                // gives "12" and 'z' gives "35".
                result = $"{10 + _Alphabets.IndexOf(match.Value[i])}";
            }

            return result;
        }

        private static readonly string _Alphabets = "abcdefghijklmnopqrstuvwxyz";

        private static string ToString(byte[] bytes)
        {
            string response = string.Empty;

            // Each byte becomes the char with the same code, with no text decoding.
            foreach (byte b in bytes)
                response += (char)b;

            return response;
        }

        private static char ParseVersionByte(byte input)
        {
            char? response = null;
            // Lowercase ASCII letters map to char code 10 plus their position, so 'b' becomes code
            // 11; every other byte keeps its own code.
            if (input >= '\u0061' && input <= '\u007A')
            {
                var lowerCaseLetter = _Alphabets.IndexOf(Convert.ToChar(input));
                response = Convert.ToChar(10 + lowerCaseLetter);
            }
            else
            {
                response = Convert.ToChar(input);
            }

            if (response == null)
            {
                throw new Exception($"Cannot parse the value: {input} into BleIdentifer Version");
            }

            return (char)response;

        }

        public static bool IsMinorUpdateFor(this Version update, Version target)
        {
            if (update == null) throw new ArgumentNullException($"Value cannot be null. Parameter name: {nameof(update)}");
            if (target == null) throw new ArgumentNullException($"Value cannot be null. Parameter name: {nameof(target)}");

            // Requires equal Major. 2.3 over 2.1.5 counts as minor, and so does 2.1.6 over 2.1.5,
            // but 3.0 over 2.9 does not. Revision is never compared, and a Build left unspecified
            // reads as -1.
            if (update.Major == target.Major && update.Minor > target.Minor)
            {
                return true;
            }
            else if (update.Major == target.Major && update.Minor == target.Minor && update.Build > target.Build)
            {
                return true;
            }

            return false;
        }

        public static bool IsMajorUpdateFor(this Version update, Version target)
        {
            if (update == null) throw new ArgumentNullException($"Value cannot be null. Parameter name: {nameof(update)}");
            if (target == null) throw new ArgumentNullException($"Value cannot be null. Parameter name: {nameof(target)}");
            // Only Major is compared, so 3.0 is a major update for 2.9, while 2.5 is not one for
            // 2.1.
            return update.Major > target.Major;
        }
    }
}
