using System.IO;


namespace CyveZo.Ratatosk.DwarfParser
{
    /// <summary>
    /// Decodes unsigned and signed LEB128 encoded values from a stream.
    /// </summary>
    internal static class LEB128
    {
        public static ulong ParseULEB128(Stream stream)
        {
            ulong result = 0;
            int shift = 0;
            ulong b;

            do
            {
                b = (ulong)stream.ReadByte();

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
                result |= (long)((b & 0x7f) << shift);
                shift += 7;
            }
            while ((b & 0x80) != 0);

            if (shift < size && (b & 0x40) != 0)
                result |= -(1L << shift);

            return result;
        }
    }
}
