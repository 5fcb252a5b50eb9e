/*
 * Decodes LEB128 integers, in which each byte carries seven value bits, lowest group first, and a
 * set high bit means another byte follows. Both methods throw EndOfStreamException if the stream
 * ends before the final byte.
 */
using System.IO;


namespace CyveZo.Ratatosk.DwarfParser
{
    /// <summary>
    /// Decodes unsigned and signed LEB128 encoded values from a stream.
    /// </summary>
    internal static class LEB128
    {
        /// <summary>
        /// For example, the bytes E5 8E 26 decode to 0x65 + (0x0E &lt;&lt; 7) + (0x26 &lt;&lt; 14)
        /// = 624485.
        /// </summary>
        public static ulong ParseULEB128(Stream stream)
        {
            ulong result = 0;
            int shift = 0;
            ulong b;

            do
            {
                b = (ulong)stream.ReadByte();
                if (b == ulong.MaxValue)
                    throw new EndOfStreamException();

                result |= ((b & 0x7f) << shift);
                shift += 7;
            }
            while ((b & 0x80) != 0);

            return result;
        }        

        public static long ParseLEB128(Stream stream)
        {
            long result = 0;
            int shift = 0;
            long b;
            int size = sizeof(long) * 8;

            do
            {
                b = stream.ReadByte();
                if (b == -1)
                    throw new EndOfStreamException();
                result |= (long)((b & 0x7f) << shift);
                shift += 7;
            }
            while ((b & 0x80) != 0);

            // When bit 0x40 of the last byte is set, every bit at and above shift is filled with
            // ones: the single byte 0x7F gives 0x7F | -128 = -1.
            if (shift < size && (b & 0x40) != 0)
                result |= -(1L << shift);

            return result;
        }
    }
}
