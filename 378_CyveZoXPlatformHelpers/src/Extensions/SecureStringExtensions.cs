using System.Collections.Generic;
using System.Security;
using System.Runtime.InteropServices;
using System;

namespace CyveZo.XPlatform.Helpers.Extensions
{
    public static class SecureStringExtensions
    {
        /// <summary>
        /// Convert secure string to unsecure string
        /// </summary>
        /// <param name="secureString"></param>
        /// <param name="isDispose">To dispose SecureString if specified true</param>
        /// <returns>normal string</returns>
        public static string ToUnsecureString(this SecureString secureString, bool isDispose = false)
        {
            string unSecureString = null;
            if (secureString != null)
            {
                IntPtr ptr = IntPtr.Zero;
                try
                {
                    ptr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                    unSecureString = Marshal.PtrToStringUni(ptr);

                }
                finally
                {
                    // The buffer is zeroed and freed even if decoding throws, so plain text does
                    // not linger in unmanaged memory.
                    if (ptr != IntPtr.Zero)
                    {
                        Marshal.ZeroFreeGlobalAllocUnicode(ptr);
                    }
                }

                // Disposal happens after the buffer is released and only for non-null input; the
                // returned managed string still holds the secret.
                if (isDispose)
                {
                    secureString.Dispose();
                }
            }
            return unSecureString;
        }

        /// <summary>
        /// Convert secure string to unsecure char array
        /// </summary>
        /// <param name="secureString"></param>
        /// <param name="isDispose">To dispose SecureString if specified true</param>
        /// <returns>array of char</returns>
        public static char[] ToUnsecureCharArray(this SecureString secureString, bool isDispose = false)
        {
            char[] unSecureStr = null;
            // An empty secure string gives null rather than an empty array, unlike
            // ToUnsecureString, which returns an empty string.
            if (secureString != null && secureString.Length > 0)
            {
                IntPtr ptr = IntPtr.Zero;
                try
                {
                    ptr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                    int strLen = secureString.Length;
                    unSecureStr = new char[strLen];
                    for (int indx = 0; indx < strLen; indx++)
                    {
                        // Each UTF-16 unit is read as two bytes at offset indx * 2, so index 3
                        // reads bytes 6 and 7, giving exactly Length characters.
                        unSecureStr[indx] = (char)Marshal.ReadInt16(ptr, indx * 2);
                    }
                }
                finally
                {
                    if (ptr != IntPtr.Zero)
                    {
                        Marshal.ZeroFreeGlobalAllocUnicode(ptr);
                    }
                }
                if (isDispose)
                {
                    secureString.Dispose();
                }
            }
            return unSecureStr;
        }

        /// <summary>
        /// Convert byte array to secure string
        /// </summary>
        /// <param name="bytes">byte data</param>
        /// <param name="isCleared">to clear byte data on memory</param>
        /// <returns>SecureString</returns>
        public static SecureString ToSecureString(this byte[] bytes, bool isCleared = false)
        {
            SecureString secureString = new();
            if (bytes != null && bytes.Length > 0)
            {
                // The bytes are decoded as UTF-8 before copying, so invalid sequences become
                // replacement characters rather than failing.
                secureString = System.Text.Encoding.UTF8.GetString(bytes).ToSecureString();

                if (isCleared)
                {
                    // The caller's array is zeroed only after the copy, so the secret is not lost
                    // before it is stored.
                    Array.Clear(bytes, 0, bytes.Length);
                }

            }
            // This runs for empty input too, so callers always get a read-only result, even from
            // null or empty bytes.
            secureString.MakeReadOnly();
            return secureString;
        }

        /// <summary>
        /// Convert string to secure string
        /// </summary>
        /// <param name="password"></param>
        /// <returns>SecureString</returns>
        public static SecureString ToSecureString(this string password)
        {
            SecureString secureString = new();
            // Null, empty or whitespace-only text yields an empty secure string that is left
            // writable; only non-blank input is made read-only here.
            if (!string.IsNullOrWhiteSpace(password))
            {
                foreach (var c in password)
                {
                    secureString.AppendChar(c);
                }
                secureString.MakeReadOnly();
            }
            return secureString;
        }

        /// <summary>
        /// Convert char array to secure string
        /// </summary>
        /// <param name="chars">array of char</param>
        /// <param name="isCleared">to clear char data on memory</param>
        /// <returns>SecureString</returns>
        public static SecureString ToSecureString(this char[] chars, bool isCleared = false)
        {
            SecureString secureString = new();
            if (chars != null && chars.Length > 0)
            {
                for (int i = 0; i < chars.Length; i++)
                {
                    secureString.AppendChar(chars[i]);
                }

                if (isCleared)
                {
                    // The caller's array is zeroed only after every character has been appended.
                    Array.Clear(chars, 0, chars.Length);
                }

            }
            // Like the byte overload, this makes even an empty result read-only, which the string
            // overload does not do for blank text.
            secureString.MakeReadOnly();
            return secureString;
        }

        /// <summary>
        /// Safely comparing the secure passwords
        /// </summary>
        /// <param name="s1">SecureString</param>
        /// <param name="s2">SecureString</param>
        /// <returns>true if both strings are equal</returns>
        public static bool SecureStringEquals(this SecureString s1, SecureString s2)
        {
            // Two null references count as equal.
            if (s1 == null && s2 == null)
            {
                // Both are null
                return true;
            }

            if (s1 == null || s2 == null)
            {
                // One is null, the other is not
                return false;
            }

            IntPtr ptr1 = IntPtr.Zero, ptr2 = IntPtr.Zero;
            try
            {
                ptr1 = Marshal.SecureStringToBSTR(s1);
                ptr2 = Marshal.SecureStringToBSTR(s2);

                var str1 = Marshal.PtrToStringBSTR(ptr1);
                var str2 = Marshal.PtrToStringBSTR(ptr2);

                // Ordinal comparison matches exact character codes, with no culture or case
                // folding.
                return string.Equals(str1, str2, StringComparison.Ordinal);
            }
            finally
            {
                // Each buffer is released on its own, so if the second conversion throws, the
                // first is still zeroed.
                if (ptr1 != IntPtr.Zero)
                {
                    Marshal.ZeroFreeBSTR(ptr1);
                }

                if (ptr2 != IntPtr.Zero)
                {
                    Marshal.ZeroFreeBSTR(ptr2);
                }
            }
        }

        /// <summary>
        /// To convert dictionary of string value to secure string
        /// </summary>
        /// <param name="input">dictionary with string value to convert</param>
        /// <returns>secure string dictionary value</returns>
        public static IDictionary<string, SecureString> ToSecureStringDictionary(this IDictionary<string, string> input)
        {
            var dicSecureValues = new Dictionary<string, SecureString>();
            // A null input yields an empty dictionary, never null.
            if (input != null)
            {
                foreach (KeyValuePair<string, string> kvpItem in input)
                {
                    // A null value becomes an empty secure string, and blank values stay writable.
                    // Dictionary.Add throws on a duplicate key, which matters only for inputs
                    // whose key comparer differs from the default.
                    dicSecureValues.Add(kvpItem.Key, kvpItem.Value.ToSecureString());
                }
            }
            return dicSecureValues;
        }

    }
}
