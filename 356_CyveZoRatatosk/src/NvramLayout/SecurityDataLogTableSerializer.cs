using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Used to serialize and deserialize a <see cref="SecurityDataLoggingInfo[]"/> into and from a <see cref="string"/>.
    /// </summary>
    public class SecurityDataLogTableSerializer : ValueSerializer,
                                                  IStringSerializer<IEnumerable<SecurityDataLoggingInfo>>
    {
        /// <summary>
        /// Converts a <see cref="SecurityDataLoggingInfo[]"/> into its string representation.
        /// </summary>
        /// <param name="value">The object to convert.</param>
        /// <returns>The string representation of the <see cref="object"/>.</returns>
        public override string Serialize(object value)
        {
            // The cast throws if the value is not an enumerable of SecurityDataLoggingInfo.
            return ToString((IEnumerable<SecurityDataLoggingInfo>)value);
        }

        /// <summary>
        /// Converts a string into a <see cref="SecurityDataLoggingInfo[]"/>.
        /// </summary>
        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        /// <summary>
        /// Converts the specified <see cref="SecurityDataLoggingInfo[]"/> into its string representation.
        /// </summary>
        /// <param name="table">The hardware layout item collection to convert.</param>
        /// <returns>The string representation of the specified HardwareLayoutItemCollection.</returns>
        public string ToString(IEnumerable<SecurityDataLoggingInfo> table)
        {
            if (table == null)
            {
                throw new ArgumentNullException("table");
            }

            var list = new List<byte>();

            // Each entry adds 4 bytes, in enumeration order.
            foreach (var entry in table.ToArray())
            {
                list.AddRange(entry.ToBytes());
            }

            return ArrayStringSerializer.ToString(list.ToArray());
        }

        /// <summary>
        /// Converts the specified string into a <see cref="SecurityDataLoggingInfo[]"/>.
        /// </summary>
        /// <param name="text">The string to convert.</param>
        /// <returns>An HardwareLayoutItemCollection.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="text"/> is null.</exception>
        /// <exception cref="System.ArgumentException">
        /// <paramref name="text"/> is empty. -or-
        /// Bad <paramref name="text"/> encoding.
        /// </exception>
        public IEnumerable<SecurityDataLoggingInfo> FromString(string text)
        {
            // A null text throws ArgumentException.
            if (text == null)
            {
                throw new ArgumentException(Resources.NullIsNotValid, "text");
            }

            // An empty string is rejected, so an empty log table does not round-trip.
            if (text.Equals(string.Empty))
            {
                throw new ArgumentException(Resources.NonEmptyStringRequired, "text");
            }

            var ss = (byte[])ArrayStringSerializer.FromString(text, typeof(byte));

            // For example 12 bytes gives 3 entries, while 10 bytes is rejected.
            if (ss.Length % SecurityDataLoggingInfo.SizeInBytes != 0)
            {
                throw new ArgumentException(
                    string.Format(
                        Resources.TableSizeNotMultipleOfEntrySize,
                        "SecurityDataKeyEntry",
                        SecurityDataLoggingInfo.SizeInBytes),
                    "text");
            }

            var list = new List<SecurityDataLoggingInfo>();

            for (var i = 0; i < ss.Length; i += SecurityDataLoggingInfo.SizeInBytes)
            {
                // Every chunk is a full 4-byte entry because the length was checked above.
                var chunk = ExArray.GetRange(ss, i, SecurityDataLoggingInfo.SizeInBytes);
                var entry = SecurityDataLoggingInfo.FromBytes(chunk);
                list.Add(entry);
            }

            return list;
        }
    }
}
