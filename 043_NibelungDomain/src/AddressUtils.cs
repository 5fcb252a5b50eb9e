/*
 * Validates 6-byte address arrays and turns hexadecimal text into bytes for the address parsers.
 * HexStringToByteArray makes two passes over the text. The first counts the non-separator
 * characters to size the result, and the second pairs hex digits into bytes. IsValidHexDigit
 * checks each single character and HexValue converts it.
 */
using System;
using System.Runtime.CompilerServices;

namespace Nibelung.Domain
{
    internal static class AddressUtils
    {
        public static bool IsValidAddress (byte[] address)
        {
            if (address == null)
            {
                return false;
            }

            if (address.Length != 6)
            {
                return false;
            }

            // Bytes equal to 0x00 and to 0xFF are counted separately. The address is rejected only
            // when one count reaches 6, meaning every byte has that value.
            int allZeroes = 0;
            int allOnes = 0;

            for (int i = 0; i < address.Length; i++)
            {
                byte b = address[i];
                if (b == 0x00)
                {
                    allZeroes++;
                }
                else if (b == 0xFF)
                {
                    allOnes++;
                }
            }

            if (allZeroes == 6 || allOnes == 6)
            {
                return false;
            }

            return true;
        }

        public static byte[] HexStringToByteArray (string str)
        {
            // Spaces, hyphens and colons are skipped and every other character counts as a digit,
            // so "01:A2-FF" counts 6 and yields a 3-byte array.
            int length = 0;
            for (int i = 0; i < str.Length; i++)
            {
                switch (str[i])
                {
                    case ' ':
                        continue;
                    case '-':
                        continue;
                    case ':':
                        continue;
                    default:
                        length++;
                        break;
                }
            }

            // An odd count cannot pair into whole bytes, so null is returned here instead of an
            // exception; the Parse methods turn that null into ArgumentException and the TryParse
            // methods into null.
            if (length % 2 == 1)
            {
                return null;
            }

            byte[] data = new byte[length >> 1];
            int offset = 0;
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == ' ' || str[i] == '-' || str[i] == ':')
                {
                    continue;
                }

                char first = str[i];
                if (!IsValidHexDigit (first))
                {
                    throw new FormatException (string.Format ("Not a valid hexadecimal digit: '{0}'", first));
                }

                // Separators are also skipped between the two digits of one byte, so "0 1" still
                // yields 0x01.
                for (i++; str[i] == ' ' || str[i] == '-' || str[i] == ':'; i++)
                {
                }

                if (!IsValidHexDigit (str[i]))
                {
                    throw new FormatException (string.Format ("Not a valid hexadecimal digit: '{0}'", str[i]));
                }

                int hi = HexValue (first);
                int lo = HexValue (str[i]);

                // The first digit becomes the high nibble: "3F" gives (3 << 4) | 15 = 0x3F.
                data[offset++] = (byte) ((hi << 4) | lo);
            }

            return data;
        }

        [MethodImpl (MethodImplOptions.AggressiveInlining)]
        private static bool IsValidHexDigit (char ch)
        {
            return ((ch >= '0' && ch <= '9') ||
                    (ch >= 'A' && ch <= 'F') ||
                    (ch >= 'a' && ch <= 'f'));
        }

        [MethodImpl (MethodImplOptions.AggressiveInlining)]
        private static int HexValue (char ch)
        {
            // The start of the digit's range is subtracted: '7' gives 7, 'C' gives 'C' - ('A' -
            // 10) = 12, and 'b' gives 11.
            return ch - (ch <= '9' ? '0' : ((ch < 'a') ? ('A' - 10) : ('a' - 10)));
        }
    }
}
