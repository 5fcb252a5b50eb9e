/*
 * Writes an address into a ByteBuffer as one address-type byte followed by its address bytes, and
 * reads that same layout back.
 */
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Core;
using Nibelung.Domain;

namespace Nibelung.CPD.Helpers
{
    internal static class ByteBufferExtensions
    {
        public static ByteBuffer AddAddress(this ByteBuffer bb, Address value)
        {
            bb.AddBytes(new[] {(byte) value.AddressType});
            bb.AddBytes(((AddressWithoutType) value).ToByteArray());
            return bb;
        }

        public static Address ReadAddress(this ByteBuffer bb)
        {
            // Reads the type byte first and then MacAddress.SIZE bytes, the same order in which
            // AddAddress writes them.
            return new Address((AddressType)bb.ReadByte(), bb.ReadBytes(MacAddress.SIZE));
        }
    }
}
