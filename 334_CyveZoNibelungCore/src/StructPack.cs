using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace CyveZo.Nibelung.Core
{
    /// <summary>
    /// Packs values into a little-endian byte array by a format string, and unpacks them again.
    ///  B = byte, H = UInt16, I = UInt32, L = UInt64, h = UInt16[], b = byte[] (IEnumerable&lt;byte&gt;).
    ///  A number before a type repeats it (for b: the byte count, truncated or zero padded).
    ///  r before a type reverses the byte order of that value. Whitespace is ignored.
    /// Example: Pack("HB Br6b", opcode, length, type, address) packs a command with a 6-byte address.
    /// </summary>
    internal static class StructPack
    {
        private struct FormatItem
        {
            public char Type;
            public int? Count;
            public bool Reverse;
        }

        public static byte[] Pack(string format, params object[] args)
        {
            if (format == null) throw new ArgumentNullException(nameof(format));
            if (args == null) throw new ArgumentNullException(nameof(args));

            var result = new List<byte>();
            var argIndex = 0;

            foreach (var item in ParseFormat(format))
            {
                var repeat = item.Type == 'b' ? 1 : item.Count ?? 1;
                for (var i = 0; i < repeat; i++)
                {
                    if (argIndex >= args.Length)
                    {
                        throw new ArgumentException($"Too few arguments for format '{format}'");
                    }

                    var bytes = PackValue(item, args[argIndex++]);
                    result.AddRange(item.Reverse ? bytes.Reverse() : bytes);
                }
            }

            if (argIndex != args.Length)
            {
                throw new ArgumentException($"Too many arguments for format '{format}'");
            }

            return result.ToArray();
        }

        public static byte[] Pack(string format, IEnumerable<object> args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));

            return Pack(format, args.ToArray());
        }

        /// <summary>
        /// Unpacks the values of the format from the buffer and creates the type from them with
        /// the constructor that takes them.
        /// </summary>
        public static object Unpack(Type type, string format, byte[] buffer)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));

            return Activator.CreateInstance(type, Unpack(format, buffer));
        }

        public static object[] Unpack(string format, byte[] buffer)
        {
            if (format == null) throw new ArgumentNullException(nameof(format));
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));

            var values = new List<object>();
            var index = 0;

            foreach (var item in ParseFormat(format))
            {
                var repeat = item.Type == 'b' ? 1 : item.Count ?? 1;
                for (var i = 0; i < repeat; i++)
                {
                    var size = item.Type == 'b' ? item.Count ?? buffer.Length - index : SizeOf(item.Type);
                    if (index + size > buffer.Length)
                    {
                        throw new ArgumentException($"Buffer too small for format '{format}'");
                    }

                    var bytes = buffer.Skip(index).Take(size).ToArray();
                    index += size;
                    if (item.Reverse) Array.Reverse(bytes);

                    switch (item.Type)
                    {
                        case 'B': values.Add(bytes[0]); break;
                        case 'H': values.Add(BitConverter.ToUInt16(bytes, 0)); break;
                        case 'I': values.Add(BitConverter.ToUInt32(bytes, 0)); break;
                        case 'L': values.Add(BitConverter.ToUInt64(bytes, 0)); break;
                        case 'b': values.Add(bytes); break;
                        default: throw new ArgumentOutOfRangeException(nameof(format), $"Type '{item.Type}' can't be unpacked");
                    }
                }
            }

            return values.ToArray();
        }

        private static IEnumerable<FormatItem> ParseFormat(string format)
        {
            int? count = null;
            var reverse = false;

            foreach (var c in format)
            {
                if (char.IsWhiteSpace(c))
                {
                    continue;
                }

                if (char.IsDigit(c))
                {
                    count = (count ?? 0) * 10 + (c - '0');
                    continue;
                }

                if (c == 'r')
                {
                    reverse = true;
                    continue;
                }

                if ("BHILbh".IndexOf(c) < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(format), $"Unknown type '{c}' in format '{format}'");
                }

                yield return new FormatItem { Type = c, Count = count, Reverse = reverse };
                count = null;
                reverse = false;
            }
        }

        private static int SizeOf(char type)
        {
            switch (type)
            {
                case 'B': return 1;
                case 'H': return 2;
                case 'I': return 4;
                default: return 8;
            }
        }

        private static byte[] PackValue(FormatItem item, object value)
        {
            switch (item.Type)
            {
                case 'B': return new[] { (byte)ToUInt64(value) };
                case 'H': return BitConverter.GetBytes((ushort)ToUInt64(value));
                case 'I': return BitConverter.GetBytes((uint)ToUInt64(value));
                case 'L': return BitConverter.GetBytes(ToUInt64(value));
                case 'h': return ((IEnumerable)value).Cast<object>().SelectMany(v => BitConverter.GetBytes((ushort)ToUInt64(v))).ToArray();
                default:
                    var bytes = value == null ? new byte[0] : ((IEnumerable<byte>)value).ToArray();
                    if (item.Count.HasValue)
                    {
                        Array.Resize(ref bytes, item.Count.Value);
                    }
                    return bytes;
            }
        }

        private static ulong ToUInt64(object value)
        {
            if (value != null && !(value is IConvertible))
            {
                // Types such as opcodes pack by their implicit conversion to a number.
                var conversion = value.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == typeof(ushort));
                if (conversion != null)
                {
                    value = conversion.Invoke(null, new[] { value });
                }
            }

            if (value is Enum)
            {
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), CultureInfo.InvariantCulture);
            }

            return unchecked((ulong)Convert.ToInt64(value, CultureInfo.InvariantCulture));
        }
    }
}
