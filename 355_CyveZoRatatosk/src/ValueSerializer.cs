using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Base class for specialized value serializer.
    /// </summary>
    /// <remarks>
    /// The serializers are type agnostic. Any necessary type checking must be done with the TypeConvertor class on the model layer.
    /// </remarks>
    public abstract class ValueSerializer
    {
        /// <summary>
        /// A conversion table for each value type with its specific serializer.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, ValueSerializer> Serializers
            = new ConcurrentDictionary<Type, ValueSerializer>(GetDefaultValueSerializers());

        /// <summary>
        /// Abstract implementation of a serialization method. Must be ovveridden in child classes.
        /// </summary>
        /// <param name="value">
        /// An object of the type to be serialized.
        /// </param>
        /// <returns>
        /// The specifcally serialized string. A null value must not be converted to an empty string.
        /// </returns>
        public abstract string Serialize(object value);

        /// <summary>
        /// Abstract implementation of a deserialization method. Must be ovveridden in child classes.
        /// </summary>
        /// <param name="text">
        /// The serialized string.
        /// </param>
        /// <returns>
        /// The deserialized object. Null values are only to be returned if the object was null before.
        /// </returns>
        public abstract object Deserialize(string text);

        private static Dictionary<Type, ValueSerializer> GetDefaultValueSerializers()
        {
            return
                new List<KeyValuePair<Type, ValueSerializer>>
                    {
                        new KeyValuePair<Type, ValueSerializer>(typeof(Guid), new GuidSerializer()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(string), new StringSerializer()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(bool), new BooleanSerializer()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(Byte), new ByteSerializer()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(Int16), new Int16Serializer()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(Int32), new Int32Serializer()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(Int64), new Int64Serializer()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(UInt16), new UInt16Serializer()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(UInt32), new UInt32Serializer()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(UInt64), new UInt64Serializer()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(Single), new SingleSerializer()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(Double), new DoubleSerializer()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(Version), new VersionSerializer()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(DateTimeOffset), new DateTimeOffsetSerializer()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(bool[]), new ArraySerializer<bool>()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(bool[,]), new ArraySerializer<bool>()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(byte[]), new ArraySerializer<byte>()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(byte[,]), new ArraySerializer<byte>()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(Int16[]), new ArraySerializer<Int16>()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(Int16[,]), new ArraySerializer<Int16>()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(UInt16[]), new ArraySerializer<UInt16>()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(UInt16[,]), new ArraySerializer<UInt16>()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(Int32[]), new ArraySerializer<Int32>()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(Int32[,]), new ArraySerializer<Int32>()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(UInt32[]), new ArraySerializer<UInt32>()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(UInt32[,]), new ArraySerializer<UInt32>()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(Int64[]), new ArraySerializer<Int64>()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(Int64[,]), new ArraySerializer<Int64>()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(UInt64[]), new ArraySerializer<UInt64>()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(UInt64[,]), new ArraySerializer<UInt64>()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(Single[]), new ArraySerializer<Single>()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(Single[,]), new ArraySerializer<Single>()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(Double[]), new ArraySerializer<Double>()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(Double[,]), new ArraySerializer<Double>()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(string[]), new StringArraySerializer()),
                        new KeyValuePair<Type, ValueSerializer>(typeof(string[,]), new StringArraySerializer())
                    }.ToDictionary(p => p.Key, p => p.Value);
        }

        /// <summary>
        /// Callers can check this before deserializing; the fallback serializer cannot rebuild
        /// values.
        /// </summary>
        public virtual bool CanDeSerialize { get { return true; } }

        /// <summary>
        /// Basic serializer for an object that is not recognized otherwise. Must override basic value serializer.
        /// </summary>
        private class DummySerializer : ValueSerializer
        {
            private Type type;

            public override bool CanDeSerialize { get { return false; } }

            internal DummySerializer(Type t) { type = t; }

            public override string Serialize(object value)
            {
                // Output is one-way: Deserialize of this class always returns null.
                return value != null ? value.ToString() : "null";
            }

            public override object Deserialize(string text)
            {
                return null;
            }
        }

        /// <summary>
        /// Basic serializer for enumeration (enum) type.
        /// </summary>
        private class EnumSerializer : ValueSerializer
        {
            private readonly Type type;

            internal EnumSerializer(Type t)
            {
                type = t;
            }

            public override string Serialize(object value)
            {
                return ((Enum)value).ToString();
            }

            public override object Deserialize(string text)
            {
                return Enum.Parse(type, text);
            }
        }

        /// <summary>
        /// Basic serializer for System.Guid type.
        /// </summary>
        private class GuidSerializer : ValueSerializer
        {
            public override string Serialize(object value)
            {
                // Null and DBNull both serialize as the empty Guid in "D" form, and empty text
                // deserializes back to Guid.Empty, so null does not round-trip.
                if (value == DBNull.Value || value == null)
                    return Guid.Empty.ToString("D");
                Guid guid = (Guid)value;
                return guid.ToString("D");
            }

            public override object Deserialize(string text)
            {
                return string.IsNullOrEmpty(text) ? System.Guid.Empty : new Guid(text);
            }
        }

        /// <summary>
        /// Basic serializer for string type.
        /// </summary>
        private class StringSerializer : ValueSerializer
        {
            public override string Serialize(object value)
            {
                if (value == DBNull.Value)
                    return null;
                return (string)value;
            }

            public override object Deserialize(string text)
            {
                return text;
            }
        }

        /// <summary>
        /// Basic serializer for boolean type.
        /// </summary>
        private class BooleanSerializer : ValueSerializer
        {
            public override string Serialize(object value)
            {
                // Convert.ToBoolean treats null as false, so null serializes as "False"; empty
                // text deserializes to null.
                return Convert.ToBoolean(value).ToString();
            }

            public override object Deserialize(string text)
            {
                return string.IsNullOrEmpty(text) ? (object)null : bool.Parse(text);
            }
        }

        /// <summary>
        /// Basic serializer for 8-bit unsigned integer (byte) type.
        /// </summary>
        private class ByteSerializer : ValueSerializer
        {
            public override string Serialize(object value)
            {
                // The numeric serializers use the invariant culture in both directions so the text
                // does not depend on the machine's locale. Convert turns null into 0, and empty
                // text deserializes to null.
                return Convert.ToByte(value).ToString(CultureInfo.InvariantCulture);
            }

            public override object Deserialize(string text)
            {
                return string.IsNullOrEmpty(text) ? (object)null : byte.Parse(text, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Basic serializer for 16-bit unsigned integer type.
        /// </summary>
        internal class UInt16Serializer : ValueSerializer
        {
            public override string Serialize(object value)
            {
                return Convert.ToUInt16(value).ToString(CultureInfo.InvariantCulture);
            }

            public override object Deserialize(string text)
            {
                return string.IsNullOrEmpty(text) ? (object)null : UInt16.Parse(text, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Basic serializer for 16-bit signed integer (short) type.
        /// </summary>
        private class Int16Serializer : ValueSerializer
        {
            public override string Serialize(object value)
            {
                return Convert.ToInt16(value).ToString(CultureInfo.InvariantCulture);
            }

            public override object Deserialize(string text)
            {
                return string.IsNullOrEmpty(text) ? (object)null : short.Parse(text, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Basic serializer for 32-bit signed integer (int) type.
        /// </summary>
        private class Int32Serializer : ValueSerializer
        {
            public override string Serialize(object value)
            {
                return Convert.ToInt32(value).ToString(CultureInfo.InvariantCulture);
            }

            public override object Deserialize(string text)
            {
                return string.IsNullOrEmpty(text) ? (object)null : int.Parse(text, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Basic serializer for 32-bit unsigned integer type.
        /// </summary>
        internal class UInt32Serializer : ValueSerializer
        {
            public override string Serialize(object value)
            {
                return Convert.ToUInt32(value).ToString(CultureInfo.InvariantCulture);
            }

            public override object Deserialize(string text)
            {
                return string.IsNullOrEmpty(text) ? (object)null : UInt32.Parse(text, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Basic serializer for 64-bit signed integer (long) type.
        /// </summary>
        private class Int64Serializer : ValueSerializer
        {
            public override string Serialize(object value)
            {
                return Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture);
            }

            public override object Deserialize(string text)
            {
                return string.IsNullOrEmpty(text) ? (object)null : Int64.Parse(text, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Basic serializer for 64-bit unsigned integer type.
        /// </summary>
        internal class UInt64Serializer : ValueSerializer
        {
            public override string Serialize(object value)
            {
                return Convert.ToUInt64(value).ToString(CultureInfo.InvariantCulture);
            }

            public override object Deserialize(string text)
            {
                return string.IsNullOrEmpty(text) ? (object)null : UInt64.Parse(text, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Basic serializer for single-precision floating point (float) type.
        /// </summary>
        private class SingleSerializer : ValueSerializer
        {
            public override string Serialize(object value)
            {
                return Convert.ToSingle(value).ToString(CultureInfo.InvariantCulture);
            }

            public override object Deserialize(string text)
            {
                return (string.IsNullOrEmpty(text)) ? (object)null : float.Parse(text, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Basic serializer for double-precision floating point (double) type.
        /// </summary>
        private class DoubleSerializer : ValueSerializer
        {
            public override string Serialize(object value)
            {
                return Convert.ToDouble(value).ToString(CultureInfo.InvariantCulture);
            }

            public override object Deserialize(string text)
            {
                return string.IsNullOrEmpty(text) ? (object)null : double.Parse(text, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Basic serializer for generic arrays of any dimension.
        /// </summary>
        /// <typeparam name="T">
        /// The type param of the array.
        /// </typeparam>
        public class ArraySerializer<T> : ValueSerializer
        {
            public override string Serialize(object value)
            {
                // One- and two-dimensional arrays use the typed overloads; any other rank, or a
                // null value, falls back to the untyped Array path.
                if (value != null && value.GetType() == typeof(T[]))
                    return ArrayStringSerializer<T>.ToString((T[]) value);
                if (value != null && value.GetType() == typeof(T[,]))
                    return ArrayStringSerializer<T>.ToString((T[,]) value);

                return ArrayStringSerializer.ToString(value as Array);
            }

            public override object Deserialize(string text)
            {
                // Deserialization always uses the one-dimensional FromString, whatever rank was
                // serialized.
                return ArrayStringSerializer<T>.FromString(text);
            }
        }

        /// <summary>
        /// Basic serializer for string array type.
        /// </summary>
        private class StringArraySerializer : ValueSerializer
        {
            public override string Serialize(object value)
            {
                var array = (string[])value;
                // Null serializes as "{}", which deserializes to an array holding one empty
                // string, not to null.
                return "{" + (array != null ? string.Join(",", array) : string.Empty) + "}";
            }

            public override object Deserialize(string text)
            {
                var trimmedText = text.Trim();
                if (!trimmedText.StartsWith("{") || !trimmedText.EndsWith("}"))
                    throw new FormatException("Must start and end with curly braces.");

                // StringSplitOptions.None keeps empty entries, so ",," gives three items. Strings
                // that contain commas do not round-trip.
                return trimmedText.Substring(1, trimmedText.Length - 2).Split(new[] { "," }, StringSplitOptions.None);
            }
        }

        /// <summary>
        /// Basic serializer for Pair&lt;T, S&gt; arrays.
        /// </summary>
        /// <typeparam name="T">
        /// The type param of the first value.
        /// </typeparam>
        /// <typeparam name="S">
        /// The type param of the second value.
        /// </typeparam>
        private class ArrayPairSerializer<T, S> : ValueSerializer where S : struct
        {
            private readonly PairSerializer<T, S> pairSerializer = new PairSerializer<T, S>();
            public override string Serialize(object value)
            {
                return ArrayStringSerializer<Pair<T, S>>.ToString((Pair<T, S>[]) value, pairSerializer);
            }

            public override object Deserialize(string text)
            {
                return ArrayStringSerializer<Pair<T, S>>.FromString(text, pairSerializer);
            }
        }


        /// <summary>
        /// Basic serializer for Pair&lt;T, S&gt; types.
        /// </summary>
        /// <typeparam name="T">
        /// The type param of the first value.
        /// </typeparam>
        /// <typeparam name="S">
        /// The type param of the second value.
        /// </typeparam>
        private class PairValueSerializer<T, S> : ValueSerializer where S : struct
        {
            private readonly PairSerializer<T, S> serializer = new PairSerializer<T, S>();
            public override string Serialize(object value)
            {
                return serializer.ToString((Pair<T, S>) value);
            }

            public override object Deserialize(string text)
            {
                return serializer.FromString(text);
            }
        }

        /// <summary>
        /// Basic serializer for System.Version type.
        /// </summary>
        private class VersionSerializer : ValueSerializer
        {
            public override string Serialize(object value)
            {
                // All defined components are written, so "1.2.3" comes back as "1.2.3".
                return ((Version)value).ToString();
            }

            public override object Deserialize(string text)
            {
                return new Version(text);
            }
        }

        /// <summary>
        /// Basic serializer for System.DateTimeOffset type.
        /// </summary>
        private class DateTimeOffsetSerializer : ValueSerializer
        {
            public override string Serialize(object value)
            {
                // The "u" format ends in Z but does not convert to UTC itself. On parsing,
                // AssumeUniversal applies only to text that has no offset.
                return ((DateTimeOffset) value).ToString("u", CultureInfo.InvariantCulture);
            }

            public override object Deserialize(string text)
            {
                return DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
            }
        }


        /// <summary>
        /// Registers a specialized value serializer.
        /// </summary>
        /// <param name="type">
        /// The data type to be serialized.
        /// </param>
        /// <param name="ser">
        /// The serializer.
        /// </param>
        public static void RegisterSerializer(Type type, ValueSerializer ser)
        {
            // TryAdd keeps an existing entry, so registering a type a second time has no effect
            // until it is unregistered.
            Serializers.TryAdd(type, ser);
        }

        /// <summary>
        /// Unregisters a specialized value serializer.
        /// </summary>
        /// <param name="type">
        /// The data type of the serializer.
        /// </param>
        public static void UnregisterSerializer(Type type)
        {
            ValueSerializer tempValueSerializer;
            Serializers.TryRemove(type, out tempValueSerializer);
        }

        /// <summary>
        /// Creates a serializer for the requested data type.
        /// </summary>
        /// <remarks>
        /// A dummy serializer will be returned if no specialized serializer exists.
        /// </remarks>
        /// <param name="type">
        /// The requested data type to be serialized.
        /// </param>
        /// <returns>
        /// The correct serializer for the requested data type.
        /// </returns>
        public static ValueSerializer CreateSerializer(Type type)
        {
            if (type == null) throw new ArgumentNullException("type");
            // Registered and cached serializers take priority over the generic Pair handling and
            // the enum fallback below.
            if (Serializers.ContainsKey(type))
                return Serializers[type];

            // Pair types are matched by generic type name. One serializer is built and cached per
            // closed Pair type. The nonpublic constructor flag is passed to
            // Activator.CreateInstance.
            if (type.IsArray && type.GetElementType().IsGenericType && type.GetElementType().Name == "Pair`2")
            {
                var elementType = type.GetElementType();
                var ser = (ValueSerializer)Activator.CreateInstance(typeof(ArrayPairSerializer<,>).MakeGenericType(elementType.GetGenericArguments()), true);
                Serializers.TryAdd(type, ser);
                return ser;
            }

            if (type.Name == "Pair`2")
            {
                var ser = (ValueSerializer)Activator.CreateInstance(typeof(PairValueSerializer<,>).MakeGenericType(type.GetGenericArguments()), true);
                Serializers.TryAdd(type, ser);
                return ser;
            }

            if (type.IsEnum)
            {
                return new EnumSerializer(type);
            }

            // A new fallback is returned on each call and is not cached, so a later
            // RegisterSerializer for this type still takes effect.
            return new DummySerializer(type);
        }

        public static bool Contains(Type type)
        {
            return Serializers.ContainsKey(type);
        }
    }
}
