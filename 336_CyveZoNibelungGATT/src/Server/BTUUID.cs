using System;
using System.Linq;
using Nibelung.Domain;

namespace CyveZo.Nibelung.GATT.Server
{
    /// <summary>
    /// An attribute type of the GATT server database: a 16- or 128-bit Bluetooth UUID, given and
    /// compared in the byte order ATT sends it (least significant byte first).
    /// </summary>
    public sealed class BTUUID : IEquatable<BTUUID>
    {
        readonly Uuid _uuid;

        /// <summary>From text: "0x2800", "2800" or a 128-bit guid.</summary>
        public BTUUID(string uuid)
        {
            _uuid = Uuid.Create(uuid);
        }

        /// <summary>From the bytes of an ATT PDU (2 or 16 of them, least significant first).</summary>
        public BTUUID(byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            _uuid = data.Length == 16 ? Uuid.Create(data.Reverse().ToArray()) : Uuid.Create(data);
        }

        public bool IsShort => !_uuid.Is128Bit;

        /// <summary>The bytes as ATT sends them.</summary>
        public byte[] AsCanonicalBytes()
        {
            var bytes = _uuid.ToByteArray();
            return _uuid.Is128Bit ? bytes.Reverse().ToArray() : bytes;
        }

        public bool Equals(BTUUID other) => !ReferenceEquals(other, null) && _uuid == other._uuid;

        public override bool Equals(object obj) => Equals(obj as BTUUID);

        public override int GetHashCode() => _uuid.GetHashCode();

        public static bool operator ==(BTUUID left, BTUUID right) => ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);

        public static bool operator !=(BTUUID left, BTUUID right) => !(left == right);

        public override string ToString() => _uuid.ToString();
    }
}
