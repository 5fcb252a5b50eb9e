/*
 * Provides debug-level diagnostics and small binary helpers for the library. API calls and events
 * are logged through NLog with a marker prefix and the calling method's name, which is taken from
 * a stack frame and only looked up when debug logging is on. Parameter dumps turn name/value pairs
 * into aligned lines. ByteBuffer writes and reads primitives through one shared position, and
 * AsyncReadResult trims a read buffer to the bytes actually received. The remaining helpers build
 * enum display names, hand out process-wide object ids, render byte buffers as hex text, and hold
 * global create/close and initialization counters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using NLog;
using CyveZo.Nibelung.Core.Formatters;

namespace CyveZo.Nibelung.Core
{
    [ExcludeFromCodeCoverage]
    public static class ApiLoggingHelpers
    {
        /// <summary>
        /// These markers are prefixed to each message so that API calls, API events and lifetime
        /// calls can be told apart in the debug log.
        /// </summary>
        private static readonly string PublicApiCallMarker = "#APICALL#";
        private static readonly string PublicApiEventMarker = "#APIEVENT#";
        private static readonly string LifetimeMarker = "#LIFETIME#";
        private static readonly byte[] EmptyArguments = new byte[0];

        /// <summary>
        /// Gets a boolean that determines if API debug logging is enabled or not
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsApiLogEnabled(this Logger logger)
        {
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            return logger.IsDebugEnabled;
        }

        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void LogApiCall(this Logger logger, string message)
        {
            // From inside the core overload, StackFrame(3) skips that overload, this wrapper and
            // the wrapper's direct caller, so the reported caller is one level further up.
            // Inlining can change which method that frame holds.
            LogApiCall(logger, 3, message, EmptyArguments);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void LogApiEvent(Logger logger, string format, params object[] args)
        {
            LogApiCall(logger, 3, format, args);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void LogApiCall(this Logger logger, string format, params object[] args)
        {
            LogApiCall(logger, 3, format, args);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void LogApiCall(this Logger logger, int frameCount, string message)
        {
            LogApiCall(logger, frameCount, message, EmptyArguments);
        }


       
        /// <summary>
        /// Returns without walking the stack when debug is off. frameCount counts from this method,
        /// and frame 0 is this method itself. The result is one Debug entry shaped as marker,
        /// space, format, CRLF, two tabs, then "(caller: Type.Method)". NLog fills args into the
        /// format.
        /// </summary>
        public static void LogApiCall(this Logger logger, int frameCount, string format, params object[] args)
        {
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            if (format == null) throw new ArgumentNullException(nameof(format));

            if (IsApiLogEnabled(logger))
            {
                StackFrame frame = new StackFrame(frameCount);
                MethodBase method = frame.GetMethod();
                // Falls back to "<unknown>" when the frame has no method, and to the bare method
                // name when the method has no declaring type.
                string methodName = method == null ? "<unknown>" : method.DeclaringType == null ? method.Name : method.DeclaringType.FullName + "." + method.Name;

                string fullMsg = PublicApiCallMarker + " " + format + "\r\n\t\t(caller: " + methodName + ")";

                logger.Debug(fullMsg, args);
            }
        }

        /// <summary>
        /// Works the same way as the core LogApiCall, but tags the message with the event marker.
        /// </summary>
        public static void LogApiEvent(Logger logger, int frameCount, string format, params object[] args)
        {
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            if (format == null) throw new ArgumentNullException(nameof(format));

            if (IsApiLogEnabled(logger))
            {
                StackFrame frame = new StackFrame(frameCount);
                MethodBase method = frame.GetMethod();
                string methodName = method == null ? "<unknown>" : method.DeclaringType == null ? method.Name : method.DeclaringType.FullName + "." + method.Name;

                string fullMsg = PublicApiEventMarker + " " + format + "\r\n\t\t(caller: " + methodName + ")";

                logger.Debug(fullMsg, args);
            }
        }

        /// <summary>
        /// Uses a fixed frame 2: frame 0 is this method and frame 1 is its caller, so the name
        /// logged is the caller's caller. The lifetime marker is appended after the message text,
        /// and the call marker still leads.
        /// </summary>
        public static void LogLifetimeApiCall(Logger logger, string format, params object[] args)
        {
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            if (format == null) throw new ArgumentNullException(nameof(format));

            if (IsApiLogEnabled(logger))
            {
                StackFrame frame = new StackFrame(2);
                MethodBase method = frame.GetMethod();
                string methodName = method == null ? "<unknown>" : method.DeclaringType == null ? method.Name : method.DeclaringType.FullName + "." + method.Name;

                string fullMsg = PublicApiCallMarker + " " + format + " " + LifetimeMarker + "\r\n\t\t(caller: " + methodName + ")";

                logger.Debug(fullMsg, args);
            }
        }

        /// <summary>
        /// Requires an even count of [name, value] entries and throws otherwise. A non-null
        /// methodName adds a "name():" header line, and the pairs are then formatted by
        /// DumpRawParms.
        /// </summary>
        public static string DumpParms(string methodName, params object[] nameAndArgs)
        {
            if (nameAndArgs == null) throw new ArgumentNullException(nameof(nameAndArgs));
            if (nameAndArgs.Length % 2 == 1) throw new ArgumentException("Arguments must be [arg-name, arg-value] pairs", nameof(nameAndArgs));

            StringBuilder sb = new StringBuilder();
            if (methodName != null)
            {
                sb.AppendFormat("{0}():{1}", methodName, "\r\n");
            }

            return DumpRawParms(sb, nameAndArgs).ToString();
        }

        /// <summary>
        /// Has no pair check. With an odd count, reading the last value runs past the array and
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static string DumpRawParms(params string[] nameAndArgs)
        {
            StringBuilder sb = new StringBuilder();
            return DumpRawParms(sb, nameAndArgs).ToString();
        }

        public static StringBuilder DumpRawParms(StringBuilder sb, params object[] nameAndArgs)
        {
            if (sb == null) throw new ArgumentNullException(nameof(sb));
            if (nameAndArgs == null) throw new ArgumentNullException(nameof(nameAndArgs));

            // The first pass finds the widest name, ignoring any "|suffix" part, so that every
            // value column lines up.
            int maxLeftLength = 0;
            for (int i = 0; i < nameAndArgs.Length; i += 2)
            {
                string name = nameAndArgs[i].ToString();
                var split = name.Split('|');
                name = split[0];

                maxLeftLength = Math.Max(maxLeftLength, name.Length);
            }

            // Example: a widest name of 7 gives "\t{0,-8} : {1}{2}{3}", so the name is
            // left-aligned in 8 characters and followed by " : ", the value, the suffix and the
            // separator.
            string lineFormat = string.Format("\t{{0,-{0}}} : {{1}}{{2}}{{3}}", maxLeftLength + 1);
            // A null value prints only the padded name, with no " : " and no value.
            string nullFormat = string.Format("\t{{0,-{0}}}{{1}}", maxLeftLength + 1);

            for (int i = 0; i < nameAndArgs.Length; i += 2)
            {
                string[] split = nameAndArgs[i].ToString().Split('|');
                string name = split[0];
                // Text after '|' is shown after the value. For example, "timeout|ms" with 500 and
                // width 8 gives "\ttimeout  : 500 ms".
                string suffix = split.Length > 1 ? " " + split[1] : string.Empty;

                object arg = nameAndArgs[i + 1];
                if (arg == null)
                {
                    // CRLF separates entries, and none follows the last pair, which sits at index
                    // Length - 2.
                    sb.AppendFormat(nullFormat, name, i < nameAndArgs.Length - 2 ? "\r\n" : string.Empty);
                    continue;
                }
                sb.AppendFormat(lineFormat, name, arg, suffix, i < nameAndArgs.Length - 2 ? "\r\n" : string.Empty);

            }

            return sb;
        }

        /// <summary>
        /// Formats the message eagerly with string.Format and adds no caller name.
        /// </summary>
        public static void LogApiCallSimple(Logger logger, string format, params object[] parms)
        {
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            if (format == null) throw new ArgumentNullException(nameof(format));

            if (IsApiLogEnabled(logger))
            {
                string msg = string.Format(format, parms);
                logger.Debug(PublicApiCallMarker + " " + msg);
            }
        }
    }
}
namespace CyveZo.Nibelung.Core
{
    /// <summary>
    /// Wraps the bytes of one completed read, and Length always equals the array length.
    /// </summary>
    public class AsyncReadResult
    {
        public byte[] Buffer { get; }
        public int Length => Buffer.Length;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public AsyncReadResult(byte[] buffer)
        {
            Buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
        }

        /// <summary>
        /// An equal size keeps the given array as is. A larger size throws. A smaller size copies
        /// the first actualSize bytes into a new array, so a 1024-byte buffer with actualSize 100
        /// yields 100 bytes.
        /// </summary>
        public AsyncReadResult(byte[] buffer, int actualSize)
        {
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));
            if (actualSize < 0) throw new ArgumentOutOfRangeException(nameof(actualSize));

            if (actualSize == buffer.Length)
            {
                Buffer = buffer;
            }
            else if (actualSize > buffer.Length)
            {
                throw new InvalidOperationException($"Async result bigger than expected. Expected {buffer.Length}, but actual length is {actualSize}");
            }
            else
            {
                byte[] newBuffer = new byte[actualSize];
                Array.Copy(buffer, 0, newBuffer, 0, actualSize);
                Buffer = newBuffer;
            }
        }
    }
    /// <summary>
    /// One index serves as both the write and read position, so a given instance is used either to
    /// build data or to parse it. Multi-byte values go through BitConverter and therefore use the
    /// machine's byte order.
    /// </summary>
    internal class ByteBuffer
    {
        private byte[] _buffer;
        

        private int _index;

        /// <summary>
        /// Capacity minus position. For a wrapped array this is the count of unread bytes, and for
        /// a write buffer it is the spare room before the next growth.
        /// </summary>
        public int RemainingLength => (_buffer.Length - _index);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ByteBuffer(int initialSize = 512)
        {
            _buffer = new byte[initialSize];
            
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ByteBuffer(byte[] fromData)
        {
            // Wraps the given array with the position at 0, so reads start at its first byte.
            _buffer = fromData;
            
        }


        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ByteBuffer AddByte(byte value)
        {
            AddData(new[] { value });
            return this;
        }

        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ByteBuffer AddShort(UInt16 value)
        {
            AddData(BitConverter.GetBytes(value));
            return this;
        }

        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ByteBuffer AddInt(Int32 value)
        {
            AddData(BitConverter.GetBytes(value));
            return this;
        }

        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ByteBuffer AddBytes(byte[] value)
        {
            AddData(value);
            return this;
        }


        
        /// <summary>
        /// Throws when skipping would move past the end of the array, and moves the position
        /// without reading.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Skip(int length)
        {
            if ((_index + length) > _buffer.Length)
            {
                throw new InternalBufferOverflowException("Buffer overflow");
            }

            _index += length;

        }

        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte ReadByte()
        {
            return ReadData(1)[0];
        }

        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public UInt16 ReadUshort()
        {
            return BitConverter.ToUInt16(ReadData(2), 0);
        }

        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Int32 ReadInt()
        {
            return BitConverter.ToInt32(ReadData(4), 0);
        }

        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte[] ReadBytes(int length)
        {
            return ReadData(length);
        }


        
        /// <summary>
        /// Returns the bytes before the position, which is everything written so far or everything
        /// consumed so far.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte[] ToArray()
        {
            return _buffer.Take(_index).ToArray();
        }


        
        /// <summary>
        /// Throws before moving the position when fewer than length bytes remain, so a failed read
        /// leaves the buffer unchanged.
        /// </summary>
        private byte[] ReadData(int length)
        {
            if ((_index + length) > _buffer.Length)
            {
                throw new InternalBufferOverflowException("Buffer overflow");
            }

            var value = _buffer.SubArray(_index, length);
            _index += length;

            return value;
        }

        /// <summary>
        /// Grows the buffer when the data doesn't fit. It doubles the size unless doubling would
        /// leave no more than data.Length bytes free after the position, and in that case it uses
        /// the old length plus data.Length plus 2. Example: length 4, index 3 and 10 bytes gives a
        /// doubled size of 8, and 8 - 3 = 5 ≤ 10, so the new size is 16. Doubling a zero-size
        /// buffer gives 0, which falls through to the second rule.
        /// </summary>
        private void AddData(byte[] data)
        {
            if ((_index + data.Length) > _buffer.Length)
            {
                int newBufferSize = (_buffer.Length * 2);
                if (newBufferSize - _index <= data.Length)
                {
                    newBufferSize = _buffer.Length + data.Length + 2;
                }
                byte[] newBuffer = new byte[newBufferSize];
                Array.Copy(_buffer, 0, newBuffer, 0, _buffer.Length);
                _buffer = newBuffer;
            }

            Array.Copy(data, 0, _buffer, _index, data.Length);
            _index += data.Length;
        }

    }
}
namespace CyveZo.Nibelung.Core
{
    /// <summary>
    /// Maps each enum value to a display name. Enums with several names for the same value make
    /// ToDictionary throw on the duplicate key.
    /// </summary>
    internal static class DictionaryHelpers
	{
		/// <summary>
		/// transformName, when given, is applied to the already split name, not to the raw enum
		/// name.
		/// </summary>
		public static Dictionary<T, string> CreateDictionaryFromEnum<T>(Func<string, string> transformName = null)
		{
			if (!typeof(T).IsEnum) throw new ArgumentException("Must be an enum type");

			return Enum
				.GetValues(typeof(T))
				.Cast<T>()
				.ToDictionary(
				t => t,
				t => (transformName == null) ? CamelCaseToNiceName(t.ToString()) : transformName(CamelCaseToNiceName(t.ToString())));
		}

		private static string CamelCaseToNiceName(string name)
		{
			// Splits before every uppercase letter except the first character, so "ReadTimeout"
			// becomes "Read Timeout" and "USBPort" becomes "U S B Port".
			string[] parts = Regex.Split(name, @"(?<!^)(?=[A-Z])", RegexOptions.Compiled);
			return string.Join(" ", parts);
		}


	}
}
namespace CyveZo.Nibelung.Core
{
    /// <summary>
    /// Hands out ids from one process-wide counter. The object is only null-checked, so the same
    /// object gets a new id on every call.
    /// </summary>
    internal static class GlobalObjectId
    {
        private static long _lastObjectId;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long GetObjectId(object obj)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            // The atomic increment keeps ids unique across threads, and the first id returned is
            // 1.
            return Interlocked.Increment(ref _lastObjectId);
        }
    }
}
namespace CyveZo.Nibelung.Core
{
    [ExcludeFromCodeCoverage]
    internal static class LoggingHelpers
    {
        /// <summary>
        /// The logger is created for this class, so its debug level, not the caller's logger,
        /// decides whether buffers are rendered.
        /// </summary>
        private static readonly Logger Logger;
        private static readonly HexFormatter StandardHexFormatter;

        static LoggingHelpers()
        {
            Logger = LogManager.GetCurrentClassLogger();
            StandardHexFormatter = new HexFormatter
            {
                WordsPerLine = 16,
                ShowAsText = false
            };
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string DebugBufferToString(this byte[] buffer)
        {
	        if (buffer == null) throw new ArgumentNullException(nameof(buffer));
            // Skips formatting when debug is off and returns the "<n/a>" placeholder instead.
            return Logger.IsDebugEnabled
                ? InternalDebugBufferToString(buffer, buffer.Length)
                : "<n/a>";
        }

        public static string DebugBufferToString(this IReadOnlyCollection<byte> buffer)
        {
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));
            return Logger.IsDebugEnabled
                ? InternalDebugBufferToString(buffer, buffer.Count)
                : "<n/a>";
        }

        public static string DebugBufferToString(IEnumerable<byte> buffer)
        {
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));
            if (!Logger.IsDebugEnabled) return "<n/a>";
            byte[] bytes = buffer.ToArray();
            return InternalDebugBufferToString(bytes, bytes.Length);
        }

        /// <summary>
        /// When debug is off, the sequence is still enumerated to count it, giving text such as "3
        /// elements".
        /// </summary>
        public static string DebugArrayToString<T>(IEnumerable<T> array)
        {
            if (array == null) throw new ArgumentNullException(nameof(array));
            return Logger.IsDebugEnabled
                ? "[" + String.Join(", ", array.Select(e => e.ToString())) + "]"
                : $"{array.Count()} elements";
        }

        /// <summary>
        /// Renders each byte as two uppercase hex digits, so {0x0A, 0xFF} becomes "[0A FF]". The
        /// length text appears only if debug was turned off between the caller's check and this
        /// one.
        /// </summary>
        static string InternalDebugBufferToString(IEnumerable<byte> buffer, int length)
        {
            return Logger.IsDebugEnabled
                ? "[" + String.Join(" ", buffer.Select(a => $"{a:X2}")) + "]"
                : $"{length} bytes";
        }


        /// <summary>
        /// Formats with the shared HexFormatter whatever the log level is.
        /// </summary>
        public static string BufferToString(byte[] buffer)
        {
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));
            return StandardHexFormatter.Format(buffer, 0, buffer.Length);
        }

        public static string BufferToString(byte[] buffer, int offset, int length)
        {
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));
            return StandardHexFormatter.Format(buffer, offset, length);
        }
    }
}
namespace CyveZo.Nibelung.Core
{
	/// <summary>
	/// Process-wide counters that any code in the process can read and reset.
	/// </summary>
	public static class NibelungGlobalCounters
	{
		public static CreateCloseCounter Factory { get; } = new CreateCloseCounter("Factory");
		public static CreateCloseCounter Controller { get; } = new CreateCloseCounter("Controller");
		public static CreateCloseCounter LowLevelDevice { get; } = new CreateCloseCounter("LowLevelDevice");

		public static int DeviceInitialize { get; internal set; }
		public static int ConnectAndInitialize { get; internal set; }

		/// <summary>
		/// Resets the three create/close counters and zeroes both initialization counts.
		/// </summary>
		public static void Clear()
		{
			Factory.Clear();
			Controller.Clear();
			LowLevelDevice.Clear();
			DeviceInitialize = 0;
			ConnectAndInitialize = 0;
		}

		[ExcludeFromCodeCoverage]
		public static string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine($"{Factory}");
			sb.AppendLine($"{Controller}");
			sb.AppendLine($"{LowLevelDevice}");
			sb.AppendFormat("DeviceInitialize: {0}", DeviceInitialize);
			sb.AppendLine();
			sb.AppendFormat("ConnectAndInitialize: {0}", ConnectAndInitialize);
			return sb.ToString();
		}
	}
}
