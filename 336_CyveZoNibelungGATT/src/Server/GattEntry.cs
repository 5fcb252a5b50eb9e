using System;
using System.Globalization;
using System.Linq;
using CyveZo.Nibelung.Communication.Base.GATT;

namespace CyveZo.Nibelung.GATT.Server
{
    /// <summary>
    /// One attribute of the GATT server database: its type, value, access properties and, for a
    /// service declaration, the last handle of the service.
    /// </summary>
    public class GattEntry
    {
        static readonly BTUUID PrimaryServiceUuid = new BTUUID("0x2800");
        static readonly BTUUID CharacteristicUuid = new BTUUID("0x2803");

        public BTUUID Type { get; private set; }

        public byte[] Value { get; set; }

        public CharProperties Properties { get; private set; }

        /// <summary>Last handle of the group this entry starts (a service's end handle).</summary>
        public ushort EndHandle { get; private set; }

        public int MaxValueSize { get; private set; }

        public bool FixedSize { get; private set; }

        public bool AuthenticationRequired { get; private set; }

        public int RequiredKeySize { get; private set; }

        public bool IsPrimaryServiceType() => Type == PrimaryServiceUuid;

        public static GattEntry PrimaryService(ushort endHandle, BTUUID serviceUuid)
        {
            return new GattEntry { Type = PrimaryServiceUuid, Value = serviceUuid.AsCanonicalBytes(), Properties = CharProperties.Read, EndHandle = endHandle };
        }

        /// <summary>A characteristic declaration: properties, value handle and type of the value.</summary>
        public static GattEntry CharacteristicDefinition(ushort valueHandle, CharProperties properties, BTUUID uuid)
        {
            var value = new[] { (byte)properties }.Concat(BitConverter.GetBytes(valueHandle)).Concat(uuid.AsCanonicalBytes()).ToArray();
            return new GattEntry { Type = CharacteristicUuid, Value = value, Properties = CharProperties.Read };
        }

        /// <summary>A characteristic value; a negative maxValueSize takes the size of the value.</summary>
        public static GattEntry CharacteristicValue(BTUUID uuid, CharProperties properties, byte[] value, int maxValueSize, bool fixedSize)
        {
            return new GattEntry { Type = uuid, Value = value, Properties = properties, MaxValueSize = maxValueSize < 0 ? value.Length : maxValueSize, FixedSize = fixedSize };
        }

        /// <summary>
        /// Reads one line of a database file: handle;type;properties;value;endHandle;maxValueSize;fixedSize;authenticationRequired;requiredKeySize
        /// (numbers and value in hex, flags as true/false), e.g. "0x0001;0x2800;02;0018;0x0005;2;false;false;0".
        /// </summary>
        public static GattEntry FromString(string line, out int handle)
        {
            if (line == null) throw new ArgumentNullException(nameof(line));

            var fields = line.Split(';').Select(f => f.Trim()).ToArray();
            if (fields.Length != 9)
            {
                throw new FormatException($"GATT database line needs 9 fields: '{line}'");
            }

            handle = ParseHex(fields[0]);
            return new GattEntry
            {
                Type = new BTUUID(fields[1]),
                Properties = (CharProperties)ParseHex(fields[2]),
                Value = Enumerable.Range(0, fields[3].Length / 2).Select(i => byte.Parse(fields[3].Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)).ToArray(),
                EndHandle = (ushort)ParseHex(fields[4]),
                MaxValueSize = int.Parse(fields[5], CultureInfo.InvariantCulture),
                FixedSize = bool.Parse(fields[6]),
                AuthenticationRequired = bool.Parse(fields[7]),
                RequiredKeySize = int.Parse(fields[8], CultureInfo.InvariantCulture)
            };
        }

        static int ParseHex(string text)
        {
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(2);
            }

            return int.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            var value = string.Concat(Value.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
            return $"0x{Type};{(byte)Properties:X2};{value};0x{EndHandle:X4};{MaxValueSize};{FixedSize};{AuthenticationRequired};{RequiredKeySize}";
        }
    }
}
