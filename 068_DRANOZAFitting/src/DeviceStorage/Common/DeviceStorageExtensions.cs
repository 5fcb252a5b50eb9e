using System;
using System.Linq;
using System.Text;

namespace DRANOZA.Fitting.DeviceStorage.Common
{
    public static class DeviceStorageExtensions
    {
        /// <summary>
        /// The bytes of a field value: arrays as they are, text as UTF-8, numbers and flags in
        /// machine byte order.
        /// </summary>
        public static byte[] ObjectToByteArray(this object value) => value switch
        {
            null => Array.Empty<byte>(),
            byte[] bytes => bytes,
            string text => Encoding.UTF8.GetBytes(text),
            byte b => new[] { b },
            sbyte sb => new[] { unchecked((byte)sb) },
            bool flag => BitConverter.GetBytes(flag),
            short s => BitConverter.GetBytes(s),
            ushort us => BitConverter.GetBytes(us),
            int i => BitConverter.GetBytes(i),
            uint ui => BitConverter.GetBytes(ui),
            long l => BitConverter.GetBytes(l),
            ulong ul => BitConverter.GetBytes(ul),
            _ => throw new ArgumentException($"No byte layout for {value.GetType().Name}", nameof(value)),
        };

        /// <summary>
        /// Hex digits of the bytes: two a byte, or four when numberFormatChars is not 2.
        /// </summary>
        public static string BytesToHexString(this byte[] hexBytes, int numberFormatChars = 2)
        {
            if (hexBytes == null)
            {
                return string.Empty;
            }

            var hexFormat = numberFormatChars == 2 ? "X2" : "X4";
            return string.Join(string.Empty, hexBytes.Select(b => ((int)b).ToString(hexFormat)));
        }

        /// <summary>
        /// Parses numberCharsPerByte hex digits into each byte; leftover digits are dropped.
        /// </summary>
        public static byte[] HexStringToBytes(this string dataValue, int numberCharsPerByte)
        {
            if (string.IsNullOrEmpty(dataValue))
            {
                return Array.Empty<byte>();
            }

            var byteData = new byte[dataValue.Length / numberCharsPerByte];
            for (int byteIndex = 0; byteIndex < byteData.Length; byteIndex++)
            {
                byteData[byteIndex] = Convert.ToByte(dataValue.Substring(byteIndex * numberCharsPerByte, numberCharsPerByte), 16);
            }

            return byteData;
        }
    }
}
