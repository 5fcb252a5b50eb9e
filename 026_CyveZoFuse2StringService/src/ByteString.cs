using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CyveZo.Fuse2.StringService
{
    public static class ByteString
    {
        /// <summary>
        /// Accept a string and create a new string out of it that has the same or smaller number of bytes, going from long to short.
        /// If the original string is longer than the maximum string length provided, it will be truncated to that length.
        /// </summary>
        public static string LimitStringByBytes(string stringToCheck, int bytesLimit, int maxCharactersCount = -1)
        {
            // A null string counts as length 0, so a null input ends up in the early return below
            // and comes back as null.
            int stringLength = stringToCheck?.Length ?? 0;
            // A negative maxCharactersCount means no character cap. Otherwise the cap is clamped
            // to the real length, so asking for 50 characters of a 10 character string gives 10.
            maxCharactersCount = maxCharactersCount >= 0 ? Math.Min(maxCharactersCount, stringLength) : stringLength;

            // Nothing to be done
            if (maxCharactersCount == 0 || bytesLimit <= 0)
            {
                return !string.IsNullOrEmpty(stringToCheck) ? string.Empty : stringToCheck;  // Return an empty string unless the original string is null, then simply return null
            }

            // Cutting to the character cap first means the byte loop below starts from at most
            // that many characters.
            if (maxCharactersCount < stringLength)
            {
                stringToCheck = stringToCheck.Remove(maxCharactersCount);
            }

            // Drops one char at a time from the end and re-counts UTF-8 bytes each pass, so the
            // cost grows with the number of chars removed. A surrogate pair cut at the end is
            // removed whole, so no lone high surrogate is left behind.
            while (maxCharactersCount > 0 && !IsStringWithinByteLimit(stringToCheck, bytesLimit))
            {
                stringToCheck = stringToCheck.Remove(--maxCharactersCount);
                if (maxCharactersCount > 0 && char.IsHighSurrogate(stringToCheck[maxCharactersCount - 1]))
                {
                    stringToCheck = stringToCheck.Remove(--maxCharactersCount);
                }
            }

            return stringToCheck;
        }

        /// <summary>
        /// Returns false at once when a character cap is given and the string is longer than it.
        /// Otherwise the answer depends only on the UTF-8 byte count.
        /// </summary>
        public static bool IsStringWithinByteLimit(string stringToCheck, int bytesLimit, int maxCharactersCount = -1)
        {
            // If the length of the string can be quickly checked against the maxCharactersCount, 
            // use that, otherwise convert the string to its actual byte array length
            return ((maxCharactersCount < 0) || ((stringToCheck?.Length ?? 0) <= maxCharactersCount)) 
                    ? (Encoding.UTF8.GetByteCount(stringToCheck) <= bytesLimit)
                    : false;
        }

        /// <summary>
        /// Returns the default length when the whole string fits. Otherwise returns the length of
        /// the trimmed result. For example, "ééé" (6 bytes) with a 4-byte limit gives 2.
        /// </summary>
        public static int GetMaxStringLengthWithinLimit(string stringToCheck, int bytesLimit, int defaultMaxStringLength)
        {
            return (IsStringWithinByteLimit(stringToCheck, bytesLimit, defaultMaxStringLength))
                        ? defaultMaxStringLength
                        : LimitStringByBytes(stringToCheck, bytesLimit, defaultMaxStringLength).Length;
        }
    }
}
