/*
 * Converts between SecureString and plain strings, char arrays, and UTF-16 or UTF-8 byte arrays,
 * and compares two SecureString values. Each read-out copies the secret into an unmanaged Unicode
 * buffer and reads it into managed memory. A finally block then zeroes and frees that buffer, so
 * it is released even when reading throws. The ToSecureString overloads go the other way,
 * appending characters one by one; the byte overload decodes UTF-8 and then reuses the string
 * overload. Optional flags let callers dispose the source SecureString or zero the source array
 * once it has been copied.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Security;

namespace CyveZo.XPlatform.Encryption.Extensions
{
    /// <summary>
    /// Extensions for <see cref="System.Security.SecureString"/> class.
    /// <para>Позволяет конвертировать в массив байтов, массив символов и в строку</para>
    /// </summary>
    /// <remarks>
    /// <see href="https://stackoverflow.com/questions/818704/how-to-convert-securestring-to-system-string"/>
    /// <para>Technical and detailed discussion</para>
    /// </remarks>
    public static class SecureStringExtensions
    {
        /// <summary>
        /// Converts a SecureString to an unsecure String.
        /// </summary>
        public static string? ToUnsecureString(this SecureString secureString, bool isDispose = false)
        {
            // Stays null when the input is null, so callers get null rather than an empty string
            // in that case.
            string? resultString = null;
            //
            //  making sure not to dereference a null SecureString
            //
            if (secureString != null)
            {
                // Declared outside the try so the finally can tell whether allocation happened;
                // Zero means there is nothing to free.
                IntPtr unmanagedStringPtr = IntPtr.Zero;
                try
                {
                    //
                    //  this creates a string in unmanaged memory, and records the location of the string in the value of the pointer
                    //
                    unmanagedStringPtr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                    //
                    //  now, get the string back by setting the ResultString variable to the value of the pointer, which is the address of the string in memory.
                    //
                    resultString = Marshal.PtrToStringUni(unmanagedStringPtr);
                }
                finally
                {
                    //
                    //  this will clear the value from unmanaged memory and free it
                    //
                    if (unmanagedStringPtr != IntPtr.Zero)
                    {
                        Marshal.ZeroFreeGlobalAllocUnicode(unmanagedStringPtr);
                    }
                }
                // Disposal happens only after the buffer is freed, and only when the caller asks,
                // since the caller otherwise keeps ownership of the SecureString.
                if (isDispose)
                {
                    secureString.Dispose();
                }
            }
            return resultString;
        }

        public static char[]? ToUnsecureCharArray(this SecureString secureString, bool isDispose = false)
        {
            char[]? result = null;

            // Unlike ToUnsecureString, an empty SecureString also yields null here, not an empty
            // array.
            if (secureString != null && secureString.Length > 0)
            {
                IntPtr unmanagedBytesPtr = IntPtr.Zero;
                try
                {
                    unmanagedBytesPtr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                    int length = secureString.Length;
                    result = new char[length];

                    for (int i = 0; i < length; i++)
                    {
                        // Each UTF-16 code unit takes two bytes, so character i sits at byte
                        // offset i * 2; for a length of 3 the reads hit offsets 0, 2 and 4.
                        result[i] = (char)Marshal.ReadInt16(unmanagedBytesPtr, i * 2);
                    }
                }
                finally
                {
                    if (unmanagedBytesPtr != IntPtr.Zero)
                    {
                        Marshal.ZeroFreeGlobalAllocUnicode(unmanagedBytesPtr);
                    }
                }
                if (isDispose)
                {
                    secureString.Dispose();
                }
            }

            return result;
        }

        public static byte[] ToUnsecureUtf16ByteArray(this SecureString secureString)
        {
            byte[] result;

            if (secureString != null && secureString.Length > 0)
            {
                IntPtr unmanagedStringPtr = IntPtr.Zero;
                try
                {
                    unmanagedStringPtr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                    // Two bytes per character in UTF-16, so a 5-character secret gives a 10-byte
                    // array, copied straight from the buffer without its terminating null.
                    int bytesSize = secureString.Length * 2;
                    result = new byte[bytesSize];
                    Marshal.Copy(unmanagedStringPtr, result, 0, bytesSize);
                }
                finally
                {
                    if (unmanagedStringPtr != IntPtr.Zero)
                    {
                        Marshal.ZeroFreeGlobalAllocUnicode(unmanagedStringPtr);
                    }
                }
            }
            else
            {
                // Null or empty input gives an empty array rather than null, so callers need no
                // null check on the result.
                result = Array.Empty<byte>();
            }

            return result;
        }

        public static byte[] ToUnsecureUtf8ByteArray(this SecureString secureString)
        {
            byte[] result;

            if (secureString != null && secureString.Length > 0)
            {
                IntPtr unmanagedStringPtr = IntPtr.Zero;
                try
                {
                    unmanagedStringPtr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                    // The secret passes through a managed string before UTF-8 encoding, and the
                    // resulting byte count can differ from the character count; for example, é
                    // encodes as two UTF-8 bytes.
                    string? str = Marshal.PtrToStringUni(unmanagedStringPtr);
                    str ??= string.Empty;
                    result = Encoding.UTF8.GetBytes(str);
                }
                finally
                {
                    if (unmanagedStringPtr != IntPtr.Zero)
                    {
                        Marshal.ZeroFreeGlobalAllocUnicode(unmanagedStringPtr);
                    }
                }
            }
            else
            {
                result = Array.Empty<byte>();
            }

            return result;
        }

        /// <param name="bytes">utf-8 encoding</param>
        public static SecureString ToSecureString(this byte[] bytes, bool isCleared = false)
        {
            SecureString result;

            if (bytes != null && bytes.Length > 0)
            {
                // Delegates to the string overload, so bytes that decode to only whitespace end up
                // as an empty SecureString.
                result = Encoding.UTF8.GetString(bytes).ToSecureString();

                if (isCleared)
                {
                    // The bytes are zeroed only after decoding, since clearing them first would
                    // lose the data.
                    bytes.Clear();
                }
            }
            else
            {
                result = new SecureString();
            }

            // Reached on both branches, so the caller always gets a read-only SecureString and
            // cannot append to it.
            result.MakeReadOnly();

            return result;
        }

        public static SecureString ToSecureString(this string password)
        {
            var result = new SecureString();
            // Null, empty or whitespace-only input, such as "   ", yields an empty SecureString
            // that stays writable, because MakeReadOnly is only reached inside this branch.
            if (!string.IsNullOrWhiteSpace(password))
            {
                foreach (char ch in password)
                {
                    result.AppendChar(ch);
                }

                result.MakeReadOnly();
            }
            return result;
        }

        /// <param name="chars">utf16 encoding</param>
        public static SecureString ToSecureString(this char[] chars, bool isCleared = false)
        {
            var result = new SecureString();

            // Null or empty input still yields an empty SecureString, which is made read-only
            // below.
            if (chars != null && chars.Length > 0)
            {
                foreach (var ch in chars)
                {
                    result.AppendChar(ch);
                }

                if (isCleared)
                {
                    // The caller's array is wiped only after every character has been appended.
                    Array.Clear(chars, 0, chars.Length);
                }
            }
            result.MakeReadOnly();

            return result;
        }

        /// <summary>
        /// Compare the unmanaged string.
        /// </summary>
        /// <returns>
        /// <see href="https://stackoverflow.com/questions/3439378/comparing-values-in-two-system-security-securestring-objects"/>
        /// </returns>
        public static bool SecureStringEquals(SecureString? s1, SecureString? s2)
        {
            // Null & null is considered to be equal in this implementation
            if (s1 == null && s2 == null) return true;
            // Exactly one null means unequal; the case where both are null is handled above.
            if (s1 == null || s2 == null) return false;

            IntPtr bstr1 = IntPtr.Zero;
            IntPtr bstr2 = IntPtr.Zero;

            try
            {
                // Both values are copied into BSTR buffers. If the second conversion throws, the
                // finally still frees the first, because it checks each pointer separately.
                bstr1 = Marshal.SecureStringToBSTR(s1);
                bstr2 = Marshal.SecureStringToBSTR(s2);

                string str1 = Marshal.PtrToStringBSTR(bstr1);
                string str2 = Marshal.PtrToStringBSTR(bstr2);

                // Ordinal comparison matches code unit by code unit, with no culture rules or case
                // folding, so "A" and "a" are unequal.
                return string.Equals(str1, str2, StringComparison.Ordinal);
            }
            finally
            {
                if (bstr1 != IntPtr.Zero) Marshal.ZeroFreeBSTR(bstr1);
                if (bstr2 != IntPtr.Zero) Marshal.ZeroFreeBSTR(bstr2);
            }
        }

        public static void Clear(this byte[] buffer)
        {
            if(buffer != null)
            {
                // Zeroes the array in place; a null buffer is ignored.
                buffer.AsSpan().Clear();
            }
        }

        public static void Clear(this string input)
        {
            // Null, empty or whitespace-only strings are left untouched.
            if (!string.IsNullOrWhiteSpace(input))
            {
                var pinnedGC = GCHandle.Alloc(input, GCHandleType.Pinned);
                try
                {
                    IntPtr ptr = pinnedGC.AddrOfPinnedObject();
                    for (int i = 0; i < input.Length * 2; i += 2)
                    {
                        Marshal.WriteInt16(ptr, i, 0);
                    }
                }
                finally
                {
                    pinnedGC.Free();
                }
            }
        }
    }
}
