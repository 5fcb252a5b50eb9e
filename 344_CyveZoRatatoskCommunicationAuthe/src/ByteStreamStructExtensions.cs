using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CyveZo.Ratatosk.Communication.Authentication
{
    /// <summary>Packing and unpacking utility</summary> 
    /// <remarks>
    /// Based upon Python's implementation of the struct module:
    ///  https://docs.python.org/2/library/struct.html#struct.calcsize
    ///  https://docs.python.org/3/library/struct.html#byte-order-size-and-alignment
    ///  http://stackoverflow.com/questions/12734517/json-encoding-a-byte-array-in-c-sharp
    ///  http://docs.python.org/library/struct.html#format-characters
    /// 
    /// Format Strings:
    ///  - Overview: Strings contain characters that indicate the data type of each value. Values are written and read in little-endian order. Whitespace is ignored.
    ///  - Example: Pack("BHI", (byte)1, (ushort)15, 16u)
    ///    B : Byte
    ///    H : UInt16
    ///    I : UInt32
    ///  - Type characters:
    ///    - s = String. On serialization, the parameter should be a string. Deserialization produces a string.
    ///    - x = User-Defined type (deserialization only). Either an enum type, or a type constructed from a parenthesized sub format, e.g. "x(BH)".
    ///    - B = Byte. Byte := 8-bit unsigned
    ///    - H = UShort. UShort := 16-bit unsigned
    ///    - I = UInt. UInt := 32-bit unsigned
    ///    - L = ULong. ULong := 64-bit unsigned 
    ///    - b = Byte[]. On serialization, the parameter should be an IEnumerable&lt;byte&gt;. Deserialization produces a byte[]
    ///    - h = UShort[] (serialization only)
    ///    - i = UInt[] (serialization only)
    ///    - l = ULong[] (serialization only)
    ///    - - = n zero bytes (serialization = write zeros, deserialization = skip)
    ///  - Repeat count:
    ///    - A number preceding a type character. For string, array and '-' types it is the length in bytes
    ///      (truncated or zero padded on serialization), for other types the number of values. Example: "3I" = three UInt values
    ///  - Reverse character:
    ///    - r = reverse the byte order of the next type (little-endian / big-endian conversion).
    /// </remarks>
    internal static class StructPack
    {
        //stats
        private static readonly byte[] EmptyBuffer = new byte[0];
        /// <summary>
        /// Keys are pack formats as given and unpack formats with a trailing "*", so the same
        /// format counted both ways stays in two separate entries.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, int> _formatProfiling = new System.Collections.Concurrent.ConcurrentDictionary<string, int>();
        /// <summary>
        /// Public mutable static field read on every call; while false, pack and unpack never touch
        /// the dictionary.
        /// </summary>
        public static bool ProfilingEnabled = false;

        /// <summary>
        /// Serialize a series of typed values according a format string into a byte array
        /// </summary>
        /// <typeparam name="T">parameter type</typeparam>
        /// <param name="format">array describing how to interpret each byte in the resulting serialzied data</param>
        /// <param name="args">array of values to serialize</param>
        /// <returns>an array of bytes from serialization of data as specified in the format string</returns>
        /// <exception cref="ArgumentNullException">if fmt or args is null</exception>
        /// <exception cref="ArgumentException">if the format conflicts with the types</exception>
        /// <exception cref="ArgumentOutOfRangeException">if the format does not follow a documented format</exception>
        public static byte[] Pack<T>(string format, params T[] args)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }
            // Boxing every element to object lets the typed overloads share one packer; the packer
            // is lazy, and ToArray here runs it to the end, so format errors surface before the
            // method returns.
            return InternalPackArray(format, args.Cast<object>().ToArray()).ToArray();
        }

        /// <summary>
        /// Serialize a series of typed values according a format string into a byte array
        /// </summary>
        /// <typeparam name="T">parameter type</typeparam>
        /// <param name="format">array describing how to interpret each byte in the resulting serialzied data</param>
        /// <param name="args">array of values to serialize</param>
        /// <returns>an array of bytes from serialization of data as specified in the format string</returns>
        /// <exception cref="ArgumentNullException">if fmt or args is null</exception>
        /// <exception cref="ArgumentException">if the format conflicts with the types</exception>
        /// <exception cref="ArgumentOutOfRangeException">if the format does not follow a documented format</exception>
        public static byte[] Pack<T>(string format, IEnumerable<T> args)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }
            return InternalPackArray(format, args.Cast<object>().ToArray()).ToArray();
        }

        /// <summary>
        /// Serialize a series of typed values according a format string into a byte array
        /// </summary>
        /// <param name="format">array describing how to interpret each byte in the resulting serialzied data</param>
        /// <param name="args">array of values to serialize</param>
        /// <returns>an array of bytes from serialization of data as specified in the format string</returns>
        /// <exception cref="ArgumentNullException">if fmt or args is null</exception>
        /// <exception cref="ArgumentException">if the format conflicts with the types</exception>
        /// <exception cref="ArgumentOutOfRangeException">if the format does not follow a documented format</exception>
        public static byte[] Pack(string format, IEnumerable<object> args)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }
            return InternalPackArray(format, args.ToArray()).ToArray();
        }

        /// <summary>
        /// Serialize a series of typed values according a format string into a byte array
        /// </summary>
        /// <param name="format">array describing how to interpret each byte in the resulting serialzied data</param>
        /// <param name="args">array of values to serialize</param>
        /// <returns>an array of bytes from serialization of data as specified in the format string</returns>
        /// <exception cref="ArgumentNullException">if fmt or args is null</exception>
        /// <exception cref="ArgumentException">if the format conflicts with the types</exception>
        /// <exception cref="ArgumentOutOfRangeException">if the format does not follow a documented format</exception>
        public static byte[] Pack(string format, params object[] args)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }
            // The packer yields lazily, so this ToArray is what actually runs the format and
            // raises any of its exceptions.
            return InternalPackArray(format, args).ToArray();
        }

        public static IDictionary<string, int> GetProfilingStats()
        {
            // Returns a snapshot copy ordered by count, highest first; later packs and unpacks do
            // not change it.
            return _formatProfiling.OrderByDescending(kv => kv.Value).ToDictionary(kv => kv.Key, kv => kv.Value);
        }

        /// <summary>
        /// Iterator method: nothing runs, not even the profiling count, until the result is
        /// enumerated, so every exception is raised during enumeration, not at the call.
        /// </summary>
        private static IEnumerable<byte> InternalPackArray(string format, params object[] args)
        {
            //profiling 
            SaveProfilingPack(format);

            // Set by 'r' and cleared by the next type that consumes it; if it is still set when
            // the format ends, enumeration throws.
            bool reverseNext = false;
            // Walks args in format order; a type that takes no argument ('-') leaves it unchanged.
            var index = 0; //current index in args

            for (int i = 0; i < format.Length; i++)
            {
                //get the next char from the format and break it down into a format character and the repeat count
                char c = format[i];
                if (char.IsWhiteSpace(c))
                {
                    // format extended for readability. ignore
                    continue;
                }
                if (c == 'r')
                {
                    reverseNext = true;
                    continue;
                }

                int repeat;
                if (char.IsDigit(c))
                {
                    //read digits until not a digit, then break to find the format char (b/B/x/-/r/etc)
                    repeat = c - '0';
                    // Multi-digit counts build up in base 10, e.g. "12s" gives 1 then 1*10+2 = 12;
                    // a long run of digits can overflow int silently.
                    while (++i < format.Length && char.IsDigit(c = format[i]))
                    {
                        repeat = (repeat * 10) + (c - '0'); //avoid casting to string/parsing
                    }
                    // A count with nothing after it, such as "3", would otherwise read past the
                    // end of the format.
                    if (i == format.Length)
                    {
                        //was a digit at the end of the format string
                        throw new ArgumentOutOfRangeException("format", "Missing type after repeater");
                    }
                    //the char at this point should be the format character now
                    c = format[i];
                    // Padding takes no argument, so it is exempt from the argument check.
                    if (c != '-' && index >= args.Length)
                    {
                        //check if there is another parameter
                        throw new ArgumentOutOfRangeException("format", "Too few arguments specified");
                    }

                    // string, array and padding types use the repeat count as length in bytes
                    byte[] arrayBytes = null;
                    // For s, b, h, i, l and '-', the count is a byte length, not a value count,
                    // and the data is truncated or zero padded to exactly that many bytes. For
                    // example, "4s" with "AB" writes 'A','B',0,0.
                    switch (c)
                    {
                        case 's':
                            //c# string
                            arrayBytes = Encoding.ASCII.GetBytes((string)args[index++]);
                            break;
                        case 'b':
                            //byte array
                            arrayBytes = ((IEnumerable<byte>)args[index++]).ToArray();
                            //reverse the byte order of the collection
                            if (reverseNext)
                            {
                                // Reversal is applied before truncating or padding, so "r2b" with
                                // {1,2,3} yields {3,2}.
                                arrayBytes = arrayBytes.Reverse().ToArray();
                                reverseNext = false;
                            }
                            break;
                        case 'h':
                            //ushort array
                            arrayBytes = ((IEnumerable<ushort>)args[index++]).SelectMany(BitConverter.GetBytes).ToArray();
                            break;
                        case 'i':
                            //uint array
                            arrayBytes = ((IEnumerable<uint>)args[index++]).SelectMany(BitConverter.GetBytes).ToArray();
                            break;
                        case 'l':
                            //ulong array
                            arrayBytes = ((IEnumerable<ulong>)args[index++]).SelectMany(BitConverter.GetBytes).ToArray();
                            break;
                        case '-':
                            // Builds exactly `repeat` zeros, so TruncateOrPad returns them
                            // unchanged.
                            arrayBytes = Enumerable.Repeat((byte)0, repeat).ToArray();
                            break;
                    }
                    if (arrayBytes != null)
                    {
                        foreach (byte arrayByte in TruncateOrPad(arrayBytes, repeat))
                        {
                            yield return arrayByte;
                        }
                        // If a count comes before a type not handled above, such as 'B', 'H', 'I'
                        // or 'L', arrayBytes stays null and the count falls through as a value
                        // count.
                        continue; //since we used repeat value in get bytes, we dont need to issue 'repeat'
                    }
                }
                else
                {
                    //1 if none explicitly specified
                    repeat = 1;
                }

                //everything else
                //serialize the single item at the current arg index 'repeat' times
                IEnumerable<byte> current = EmptyBuffer;
                // Each repetition takes the next argument, so "3I" takes three separate values,
                // not one value written three times.
                for (var repeated = 0; repeated < repeat; repeated++)
                {
                    if (c == '-')
                    {
                        // Without a count, '-' writes one zero byte; the break stops the loop from
                        // asking for an argument.
                        yield return 0;
                        break;
                    }

                    //check if there is an argument (catch when not enough arguments provided)
                    if (index >= args.Length)
                    {
                        throw new ArgumentOutOfRangeException("format", "Too few arguments specified");
                    }
                    var arg = args[index++];
                    current = current.Concat(PackElement(c, arg));
                }
                if (reverseNext)
                {
                    // Reverses the whole run of bytes, so "r2H" with 1,2 gives 00 02 00 01: the
                    // two values swap places as well as changing byte order.
                    current = current.Reverse();
                    reverseNext = false;
                }
                foreach (var currentByte in current)
                {
                    yield return currentByte;
                }
            }

            // Checked only after every byte has been yielded, so a consumer that stops early never
            // sees this error.
            if (reverseNext)
            {
                //ended with an 'r' reversal marker but didn't reverse another type (doesn't make sense)
                throw new ArgumentException("reverse flag not followed by array type");
            }
        }

        private static void SaveProfilingPack(string format)
        {
            if (!ProfilingEnabled) return;
            _formatProfiling.AddOrUpdate(format, k => 1, (k, v) => v + 1);
        }

        private static void SaveProfilingUnpack(string format)
        {
            if (!ProfilingEnabled) return;
            _formatProfiling.AddOrUpdate(format + "*", k => 1, (k, v) => v + 1);
        }

        /// <summary>
        /// Packs a given value according to its type character
        /// </summary>
        /// <param name="type">the representation of the byte value</param>
        /// <param name="arg">the value to pack</param>
        /// <returns>an array of bytes</returns>
        /// <exception cref="ArgumentOutOfRangeException">when the type is not specified</exception>
        private static IEnumerable<byte> PackElement(char type, object arg)
        {
            switch (type)
            {
                // Only the first char is written, and an empty string writes one zero byte;
                // Convert.ToByte throws for a char above 255.
                case 's': //string (only the first char is used)
                    string text = (string)arg;
                    return text.Length > 0 ? new byte[] { Convert.ToByte(text[0]) } : new byte[1];
                case 'B': //byte
                    // Convert.ToByte accepts any convertible numeric type but throws
                    // OverflowException when the value is outside 0–255.
                    return new byte[] { Convert.ToByte(arg) };
                case 'b':
                    return (IEnumerable<byte>)arg;
                case 'H':
                    // BitConverter follows machine byte order, which is little-endian on the
                    // platforms this targets; the format promises little-endian output.
                    return BitConverter.GetBytes(Convert.ToUInt16(arg));
                case 'h': //array
                    return ((IEnumerable<ushort>)arg).SelectMany(BitConverter.GetBytes);
                case 'I':
                    return BitConverter.GetBytes(Convert.ToUInt32(arg));
                case 'i': //array
                    return ((IEnumerable<uint>)arg).SelectMany(BitConverter.GetBytes);
                case 'L':
                    return BitConverter.GetBytes(Convert.ToUInt64(arg));
                case 'l': //array
                    return ((IEnumerable<ulong>)arg).SelectMany(BitConverter.GetBytes);
                default:
                    throw new ArgumentOutOfRangeException("type", "Invalid format char: " + type);
            }
        }

        /// <summary>
        /// Always returns exactly desiredLength bytes, cutting extra bytes off the end or adding
        /// zeros to the end.
        /// </summary>
        private static IEnumerable<byte> TruncateOrPad(byte[] bytes, int desiredLength)
        {
            if (bytes.Length == desiredLength)
            {
                return bytes;
            }
            if (bytes.Length > desiredLength)
            {
                return bytes.Take(desiredLength);
            }
            return bytes.Concat(new byte[desiredLength - bytes.Length]);
        }

        /// <summary>
        /// Unpack values from a buffer according to the format string (see the remarks of <see cref="StructPack"/>)
        /// and construct an object of type <typeparamref name="T"/> from them.
        /// </summary>
        /// <param name="format">array describing how to interpret each byte in the serialized stream</param>
        /// <param name="buffer">the buffer containing buffer data</param>
        /// <returns>an object of type T constructed from the unpacked values</returns>
        public static T Unpack<T>(string format, byte[] buffer)
        {
            return Unpack<T>(format, buffer, 0, null);
        }

        /// <summary>
        /// Unpack values from a buffer according to the format string (see the remarks of <see cref="StructPack"/>)
        /// and construct an object of type <typeparamref name="T"/> from them.
        /// </summary>
        /// <param name="format">array describing how to interpret each byte in the serialized stream</param>
        /// <param name="buffer">the buffer containing buffer data</param>
        /// <param name="index">the buffer index (or 0 to start unpacking at beginning of the buffer)</param>
        /// <returns>an object of type T constructed from the unpacked values</returns>
        /// <exception cref="ArgumentNullException">if format or buffer is null</exception>
        /// <exception cref="ArgumentOutOfRangeException">if the index is out of range</exception>
        /// <exception cref="ArgumentException">if the format string references a value exceeding the size of the buffer or if the format contains an unknown character </exception>
        public static T Unpack<T>(string format, byte[] buffer, int index)
        {
            return Unpack<T>(format, buffer, index, null);
        }

        /// <summary>
        /// Unpack values from a buffer according to the format string (see the remarks of <see cref="StructPack"/>)
        /// and construct an object of type <typeparamref name="T"/> from them.
        /// </summary>
        /// <param name="format">array describing how to interpret each byte in the serialized stream</param>
        /// <param name="buffer">the buffer containing buffer data</param>
        /// <param name="index">the buffer index (or 0 to start unpacking at beginning of the buffer)</param>
        /// <param name="userTypes">types the user may specify for unpacking (for the x element)</param>
        /// <returns>an object of type T constructed from the unpacked values</returns>
        /// <exception cref="ArgumentNullException">if format or buffer is null</exception>
        /// <exception cref="ArgumentOutOfRangeException">if the index is out of range</exception>
        /// <exception cref="ArgumentException">if the format string references a value exceeding the size of the buffer or if the format contains an unknown character </exception>
        public static T Unpack<T>(string format, byte[] buffer, int index, params Type[] userTypes)
        {
            return (T)Unpack(typeof(T), format, buffer, index, userTypes);
        }

        /// <summary>
        /// Unpack values from a buffer according to the format string (see the remarks of <see cref="StructPack"/>)
        /// and construct an object of the specified type from them.
        /// </summary>
        /// <param name="type">the Type of object to return</param>
        /// <param name="format">array describing how to interpret each byte in the serialized stream</param>
        /// <param name="buffer">the buffer containing buffer data</param>
        /// <param name="index">the buffer index (or 0 to start unpacking at beginning of the buffer)</param>
        /// <returns>an object of the specified type constructed from the unpacked values</returns>
        /// <exception cref="ArgumentNullException">if the type is null</exception>
        /// <exception cref="MissingMethodException">the type can't be constructed of the correct values because it doesn't have the right constructor</exception>
        public static object Unpack(Type type, string format, byte[] buffer, int index)
        {
            return Unpack(type, format, buffer, index, null);
        }

        /// <summary>
        /// Unpack values from a buffer according to the format string (see the remarks of <see cref="StructPack"/>)
        /// and construct an object of the specified type from them.
        /// </summary>
        /// <param name="type">the Type of object to return</param>
        /// <param name="format">array describing how to interpret each byte in the serialized stream</param>
        /// <param name="buffer">the buffer containing buffer data</param>
        /// <param name="index">the buffer index (or 0 to start unpacking at beginning of the buffer)</param>
        /// <param name="userTypes">types the user may specify for unpacking (for the x element)</param>
        /// <returns>an object of the specified type constructed from the unpacked values</returns>
        /// <exception cref="ArgumentNullException">if the type is null</exception>
        /// <exception cref="MissingMethodException">the type can't be constructed of the correct values because it doesn't have the right constructor</exception>
        public static object Unpack(Type type, string format, byte[] buffer, int index, params Type[] userTypes)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            var unpacked = Unpack(format, buffer, index, userTypes);
            return UnpackFromTypeAndArgs(type, unpacked);
        }

        private static object UnpackFromTypeAndArgs(Type type, object[] unpacked)
        {
            var arr = TryCreateArray(type, unpacked);
            if (arr != null)
            {
                return arr;
            }
            try
            {
                // Unpacked values are passed as constructor arguments in format order, and
                // non-public constructors are accepted too; this can raise MissingMethodException.
                return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, unpacked, null);
            }
            catch (MissingMethodException mex)
            {
                // improve error messages for missing constructors to indicate the types of missing constructors (if any)
                var argTypes = unpacked.Select(t => new { t, ptype = t.GetType() }).Select(b => new { b, name = b.ptype.Name }).Select(b => b.b.ptype.IsPrimitive ? b.name.ToLowerInvariant() : b.name);
                var typeName = string.Join(", ", argTypes);
                var typeName2 = type.FullName.Replace("+", ".");
                throw new MissingMethodException("Cannot find constructor: " + typeName2 + "(" + typeName + ")", mex);
            }
        }

        /// <summary>
        /// Unpack values from a buffer according to the format string (see the remarks of <see cref="StructPack"/>).
        /// Returns an array of String, UInt16, UInt32, UInt64, Byte, Byte[] and user-specified type values. You should cast each element as necessary.
        /// </summary>
        /// <param name="format">array describing how to interpret each byte in the serialized stream</param>
        /// <param name="buffer">the buffer containing buffer data</param>
        /// <returns>the contents of buffer as an array, with each parameter deserialized according to the format string</returns>
        /// <exception cref="ArgumentNullException">if format or buffer is null</exception>
        /// <exception cref="ArgumentException">if the format string references a value exceeding the size of the buffer or if the format contains an unknown character </exception>
        public static object[] Unpack(string format, byte[] buffer)
        {
            return Unpack(format, buffer, 0, null);
        }

        /// <summary>
        /// Unpack values from a buffer according to the format string (see the remarks of <see cref="StructPack"/>).
        /// Returns an array of String, UInt16, UInt32, UInt64, Byte, Byte[] and user-specified type values. You should cast each element as necessary.
        /// </summary>
        /// <param name="format">array describing how to interpret each byte in the serialized stream</param>
        /// <param name="buffer">the buffer containing buffer data</param>
        /// <param name="index">the buffer index (or 0 to start unpacking at beginning of the buffer)</param>
        /// <returns>the contents of buffer as an array, with each parameter deserialized according to the format string</returns>
        /// <exception cref="ArgumentNullException">if format or buffer is null</exception>
        /// <exception cref="ArgumentOutOfRangeException">if the index is out of range</exception>
        /// <exception cref="ArgumentException">if the format string references a value exceeding the size of the buffer or if the format contains an unknown character </exception>
        public static object[] Unpack(string format, byte[] buffer, int index)
        {
            return Unpack(format, buffer, index, null);
        }

        /// <summary>
        /// Unpack values from a buffer according to the format string (see the remarks of <see cref="StructPack"/>).
        /// Returns an array of String, UInt16, UInt32, UInt64, Byte, Byte[] and user-specified type values. You should cast each element as necessary.
        /// </summary>
        /// <param name="format">array describing how to interpret each byte in the serialized stream</param>
        /// <param name="buffer">the buffer containing buffer data</param>
        /// <param name="index">the buffer index (or 0 to start unpacking at beginning of the buffer)</param>
        /// <param name="userTypes">types the user may specify for unpacking (for the x element)</param>
        /// <returns>the contents of buffer as an array, with each parameter deserialized according to the format string</returns>
        /// <exception cref="ArgumentOutOfRangeException">if the index is out of range</exception>
        /// <exception cref="ArgumentNullException">if the format or buffer values are null</exception>
        public static object[] Unpack(string format, byte[] buffer, int index, params Type[] userTypes)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            // An index equal to the buffer length is allowed, so a format that reads nothing can
            // unpack from the end of the buffer.
            if (index < 0 || index > buffer.Length)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            //profile (if enabled)
            SaveProfilingUnpack(format);

            var unpacked = new List<object>();
            // User types are consumed in the order their 'x' appears in the format, nested sub
            // formats included.
            var userTypeQueue = new Queue<Type>(userTypes ?? Type.EmptyTypes);

            var bufferIndex = index;
            bool reverseNext = false;
            for (int formatIndex = 0; formatIndex < format.Length; formatIndex++)
            {
                char prefix = format[formatIndex];

                if (char.IsWhiteSpace(prefix))
                {
                    // format extended for readability. ignore
                    continue;
                }

                // extract repeat value
                int repeat; // how many types back to look for objects
                bool useBufferLengthToEnd;
                if (char.IsDigit(prefix))
                {
                    // repeat count given (e.g.: 8b; 5H; 2I; 11-)
                    // parse the repeat count and move the char onto the 'b' 'H' 'I' 'x' etc
                    repeat = prefix - '0';
                    // The lookahead keeps formatIndex on the type char after the digits; a format
                    // ending in a digit leaves the digit itself as the type and falls to the
                    // default error.
                    while (formatIndex + 1 < format.Length && char.IsDigit(prefix = format[++formatIndex]))
                    {
                        repeat = (repeat * 10) + (prefix - '0');
                    }
                    // Zero is rejected here, unlike packing, where "0s" writes nothing.
                    if (repeat == 0)
                    {
                        throw new ArgumentException("Repeat count must be positive");
                    }
                    useBufferLengthToEnd = false;
                }
                else
                {
                    // no repeat count given (e.g.: b; r; H)
                    repeat = 1;
                    // Without a count, 'b' and 's' take the rest of the buffer, which is why they
                    // must be the last type.
                    useBufferLengthToEnd = true;
                }

                // deserialize the type
                switch (prefix)
                {
                    case '-':
                        // Nothing (and ignore) these number of bytes
                        bufferIndex += repeat;
                        break;
                    case 'r':
                        reverseNext = true;
                        break;
                    case 'B': // bytes
                        bufferIndex = Unpack_Bytes(buffer, repeat, unpacked, bufferIndex, reverseNext, format);
                        reverseNext = false;
                        break;
                    case 'b':
                        // if a byte array is not the last argument in the format and the
                        // repeat isn't set, the array will be unpacked until end of buffer
                        // and then will fail as the next argument has no data
                        if (useBufferLengthToEnd && formatIndex < format.Length - 1)
                        {
                            throw new ArgumentException("Byte array without an explicit repeat count must be the last type in format string");
                        }
                        bufferIndex = Unpack_UnpackByteArray(buffer, useBufferLengthToEnd ? -1 : repeat, unpacked, bufferIndex, reverseNext, format);
                        reverseNext = false;
                        break;
                    case 's':
                        // Read a string from the buffer
                        if (useBufferLengthToEnd && formatIndex < format.Length - 1)
                        {
                            throw new ArgumentException("String type without an explicit repeat count must be the last type in format string");
                        }
                        // Does not honour 'r'; a pending reverse flag carries over to the next
                        // type.
                        bufferIndex = Unpack_UnpackString(buffer, useBufferLengthToEnd ? -1 : repeat, unpacked, bufferIndex);
                        break;
                    case 'I':
                        // Each repetition adds a separate boxed value to the result; with 'r', the
                        // whole run of bytes is reversed first, matching packing.
                        var sourceI = reverseNext ? ReverseRun(buffer, bufferIndex, repeat * 4) : buffer;
                        for (int i = 0; i < repeat; i++)
                        {
                            bufferIndex = Unpack_UnpackInt(sourceI, unpacked, bufferIndex, format);
                        }
                        reverseNext = false;
                        break;
                    case 'H':
                        var sourceH = reverseNext ? ReverseRun(buffer, bufferIndex, repeat * 2) : buffer;
                        for (int i = 0; i < repeat; i++)
                        {
                            bufferIndex = Unpack_UnpackShort(sourceH, unpacked, bufferIndex, format);
                        }
                        reverseNext = false;
                        break;
                    case 'L':
                        var sourceL = reverseNext ? ReverseRun(buffer, bufferIndex, repeat * 8) : buffer;
                        for (int i = 0; i < repeat; i++)
                        {
                            bufferIndex = Unpack_UnpackULong(sourceL, unpacked, bufferIndex, format);
                        }
                        reverseNext = false;
                        break;
                    case 'x':
                        // formatIndex is passed by ref because a parenthesised sub format is
                        // skipped here.
                        bufferIndex = Unpack_UnpackUserType(format, ref formatIndex, buffer, unpacked, bufferIndex, userTypeQueue);
                        break;
                    case '(':
                        throw new ArgumentException("Parenthesis only valid after user-specified type (x)");
                    case ')':
                        throw new ArgumentException("Parenthesis only valid after user-specified type (x)");
                    default:
                        throw new ArgumentException("Invalid format char: " + prefix);
                }
            }

            if (reverseNext)
            {
                throw new ArgumentException("reverse flag not followed by array type");
            }

            return unpacked.ToArray();
        }

        private static byte[] ReverseRun(byte[] buffer, int bufferIndex, int length)
        {
            var copy = (byte[])buffer.Clone();
            Array.Reverse(copy, bufferIndex, length);
            return copy;
        }

        private static object TryCreateArray(Type typeOfT, object[] unpacked)
        {
            if (!typeOfT.IsArray)
            {
                return null;
            }
            var elementType = typeOfT.GetElementType();
            if (elementType == null)
            {
                throw new ArgumentException("Array type expected");
            }
            Array result;

            if (unpacked.Length == 1)
            {
                var unpackedArray = unpacked[0] as Array;
                if (unpackedArray == null)
                {
                    throw new ArgumentException("Type is not an array");
                }
                // A single array whose element type already matches is returned as is, and an
                // empty array falls through to a fresh empty copy.
                if (unpackedArray.Length > 0 && elementType == unpackedArray.GetValue(0).GetType())
                {
                    return unpackedArray;
                }
                result = Array.CreateInstance(elementType, unpackedArray.Length);
                unpackedArray.CopyTo(result, 0);
                return result;
            }

            result = Array.CreateInstance(elementType, unpacked.Length);
            for (var i = 0; i < unpacked.Length; i++)
            {
                var value = unpacked.GetValue(i);
                // Values are copied one by one, so each must be assignable to the element type or
                // SetValue throws.
                if (value.GetType().IsArray)
                {
                    throw new InvalidCastException("Flattening of array types not supported");
                }
                result.SetValue(value, i);
            }

            return result;
        }

        private static int Unpack_UnpackUserType(string format, ref int formatIndex, byte[] buffer, List<object> unpacked, int bufferIndex, Queue<Type> userTypeQueue)
        {
            if (userTypeQueue.Count == 0)
            {
                throw new ArgumentException("Too few user-specified types");
            }
            Type subType = userTypeQueue.Dequeue();

            // An enum takes no sub format; the next format char is read as a new type.
            if (subType.IsEnum)
            {
                return Unpack_UnpackUserEnumType(subType, buffer, unpacked, bufferIndex);
            }

            formatIndex += 1;
            string subFormat = GetSubParmString(format, ref formatIndex);

            // how many user-specified types the sub format needs
            int subTypesDesired = subFormat.Count(c => c == 'x');
            Type[] userSubTypes = new Type[subTypesDesired];
            for (int i = 0; i < subTypesDesired; i++)
            {
                userSubTypes[i] = userTypeQueue.Dequeue();
            }
            // Size is worked out from the format because the nested Unpack returns an object, not
            // the position it reached; 'b' and 's' without a count are not sized to the buffer end
            // here.
            var bufferSizeUsed = CountBufferSizeUsed(subFormat, userSubTypes);
            var result = Unpack(subType, subFormat, buffer, bufferIndex, userSubTypes);

            unpacked.Add(result);

            // The main loop's increment moves past the closing ')' again, so the index is stepped
            // back one.
            formatIndex -= 1;
            // With "x(BH)", the index moves 1 + 2 = 3 bytes.
            return bufferIndex + bufferSizeUsed;
        }

        private static int CountBufferSizeUsed(string format, Type[] userSubTypes)
        {
            var size = 0;
            var i = 0;
            for (var idx = 0; idx < format.Length; idx++)
            {
                var c = format[idx];
                if (char.IsWhiteSpace(c))
                {
                    // format extended for readability. ignore
                    continue;
                }

                // extract repeat value
                int repeat;
                if (char.IsDigit(c))
                {
                    // parse the repeat count and move the char onto the 'b' 'H' 'I' 'x' etc
                    repeat = c - '0';
                    while (idx + 1 < format.Length && char.IsDigit(c = format[++idx]))
                    {
                        repeat = (repeat * 10) + (c - '0');
                    }
                    if (repeat == 0)
                    {
                        throw new ArgumentException("repeat count must be positive");
                    }
                }
                else
                {
                    // no repeat count given (e.g.: b; r; H)
                    repeat = 1;
                }

                // deserialize the type
                switch (c)
                {
                    case '-':
                        size += repeat;
                        break;
                    case 'B': 
                        size += repeat;
                        break;
                    case 'b':
                        size += repeat;
                        break;
                    case 'H':
                        size += repeat * 2;
                        break;
                    case 'I':
                        size += repeat * 4;
                        break;
                    case 'L':
                        size += repeat * 8;
                        break;
                    case 'x':
                        // Only enum user types can be sized, so nested sub formats inside a sub
                        // format throw here.
                        size += GetEnumByteSize(userSubTypes[i++]);
                        break;
                    case '(':
                        throw new ArgumentException("Parenthesis only valid after user-specified type (x)");
                    case ')':
                        throw new ArgumentException("Parenthesis only valid after user-specified type (x)");
                    default:
                        throw new ArgumentException("Bad format string");
                }
            }
            return size;
        }

        private static int GetEnumByteSize(Type userEnumType)
        {
            if (!userEnumType.IsEnum)
            {
                throw new ArgumentException("Enum type expected");
            }
            var underlyingType = Enum.GetUnderlyingType(userEnumType);
            return System.Runtime.InteropServices.Marshal.SizeOf(underlyingType);
        }

        private static string GetSubParmString(string format, ref int bufferIndex)
        {
            if (format[bufferIndex++] != '(')
            {
                throw new ArgumentException("( expected");
            }
            // Stops at the first ')', so nested parentheses are not supported; with no ')', the
            // rest of the format is taken.
            var subFormat = format.Skip(bufferIndex).TakeWhile(d => d != ')').ToArray();
            // Moves past the sub format and its ')', to the char just after the ')'.
            bufferIndex += subFormat.Length + 1;
            return new string(subFormat);
        }

        private static int Unpack_UnpackUserEnumType(Type userEnumType, byte[] buffer, List<object> unpacked, int bufferIndex)
        {
            var type = Enum.GetUnderlyingType(userEnumType);
            object enumVal;
            if (type == typeof(int))
            {
                // The enum readers do no bounds check of their own; a short buffer causes the
                // BitConverter call or indexer to throw.
                enumVal = Enum.ToObject(userEnumType, BitConverter.ToInt32(buffer, bufferIndex));
            }
            else if (type == typeof(byte))
            {
                enumVal = Enum.ToObject(userEnumType, buffer[bufferIndex]);
            }
            else if (type == typeof(ushort))
            {
                enumVal = Enum.ToObject(userEnumType, BitConverter.ToUInt16(buffer, bufferIndex));
            }
            else if (type == typeof(ulong))
            {
                enumVal = Enum.ToObject(userEnumType, BitConverter.ToUInt64(buffer, bufferIndex));
            }
            else if (type == typeof(sbyte))
            {
                enumVal = Enum.ToObject(userEnumType, unchecked((sbyte)buffer[bufferIndex]));
            }
            else if (type == typeof(short))
            {
                enumVal = Enum.ToObject(userEnumType, BitConverter.ToInt16(buffer, bufferIndex));
            }
            else if (type == typeof(uint))
            {
                enumVal = Enum.ToObject(userEnumType, BitConverter.ToUInt32(buffer, bufferIndex));
            }
            else if (type == typeof(long))
            {
                enumVal = Enum.ToObject(userEnumType, BitConverter.ToInt64(buffer, bufferIndex));
            }
            else
            {
                throw new ArgumentException("Unsupported underlying user-specified enum type: " + type);
            }
            
            unpacked.Add(enumVal);

            return bufferIndex + System.Runtime.InteropServices.Marshal.SizeOf(Enum.GetUnderlyingType(userEnumType));
        }

        private static int Unpack_Bytes(byte[] buffer, int repeat, List<object> unpacked, int bufferIndex, bool reverseNext, string format)
        {
            if (bufferIndex + repeat > buffer.Length)
            {
                throw new ArgumentException("Bad size/length of format string ('" + format + "')");
            }
            if (reverseNext)
            {
                for (int i = 0; i < repeat; i++)
                {
                    // With 'r', the run is read back to front; "r3B" on 01 02 03 gives 3, 2, 1.
                    unpacked.Add(buffer[bufferIndex + repeat - 1 - i]);
                }
                bufferIndex += repeat;
            }
            else
            {
                for (int i = 0; i < repeat; i++)
                {
                    // this assumes that Byte has a length of 1
                    unpacked.Add(buffer[bufferIndex++]);
                }
            }
            return bufferIndex;
        }

        private static int Unpack_UnpackByteArray(byte[] buffer, int repeat, List<object> unpacked, int bufferIndex, bool reverseNext, string format)
        {
            // if asking for the rest of the buffer
            if (repeat == -1)
            {
                // -1 marks "rest of buffer", which can be zero bytes when the buffer is already
                // used up.
                repeat = buffer.Length - bufferIndex;
            }
            // otherwise verify we're not asking for more than the buffer contains
            else if (bufferIndex + repeat > buffer.Length)
            {
                throw new ArgumentException("Bad size/length of format string ('" + format + "')");
            }

            // move out the bytes from the stream, reversing them if desired
            var subarray = buffer.SubArray(bufferIndex, repeat);
            if (reverseNext)
            {
                Array.Reverse(subarray);
            }
            unpacked.Add(subarray.ToArray()); //put a copy of the byte[] on the stack so it isn't affected by reversing the input byte array
            return bufferIndex + repeat;
        }

        private static int Unpack_UnpackString(byte[] buffer, int repeat, List<object> unpacked, int bufferIndex)
        {
            // if asking for the rest of the buffer
            int takeCount = repeat == -1 ? buffer.Length - bufferIndex : repeat;
            // Uses the platform default encoding, while packing uses ASCII, so bytes above 127 may
            // not round-trip; no bounds check before reading.
            var result = Encoding.Default.GetString(buffer, bufferIndex, takeCount);
            unpacked.Add(result);
            return bufferIndex + takeCount;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static int Unpack_UnpackShort(byte[] buffer, List<object> unpacked, int bufferIndex, string format)
        {
            // Written out as explicit little-endian, b[i] + b[i+1]*256, whatever the machine's
            // byte order.
            return Unpack_IntegerType(buffer, unpacked, bufferIndex, (b, i) => (ushort) ((b[i + 1] << 8) | b[i]), 2, format);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static int Unpack_UnpackInt(byte[] buffer, List<object> unpacked, int bufferIndex, string format)
        {
            return Unpack_IntegerType(buffer, unpacked, bufferIndex, BitConverter.ToUInt32, 4, format);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static int Unpack_UnpackULong(byte[] buffer, List<object> unpacked, int bufferIndex, string format)
        {
            return Unpack_IntegerType(buffer, unpacked, bufferIndex, BitConverter.ToUInt64, 8, format);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static int Unpack_IntegerType<T>(byte[] buffer, List<object> unpacked, int bufferIndex, Func<byte[], int, T> converter, int typeSize, string format)
        {
            // Checks the whole value fits before reading, e.g. index 6 with size 4 needs a buffer
            // of length 10 or more.
            if (bufferIndex + typeSize > buffer.Length)
            {
                throw new ArgumentException("Bad size/length of format string ('" + format + "')");
            }
            unpacked.Add(converter(buffer, bufferIndex));
            return bufferIndex + typeSize;
        }
    }
}
