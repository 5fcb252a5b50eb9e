using System.Security.Cryptography;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// The CRC-32 checksum (polynomial 0x04C11DB7, reflected, initial and final value 0xFFFFFFFF) as a hash
    /// algorithm. The hash is the checksum's four bytes, least significant first, so that
    /// BitConverter.ToUInt32(hash, 0) gives the checksum.
    /// </summary>
    public sealed class Crc32 : HashAlgorithm
    {
        private static readonly uint[] Table = CreateTable();

        private uint crc;

        public Crc32()
        {
            HashSizeValue = 32;
            Initialize();
        }

        public override void Initialize()
        {
            crc = 0xFFFFFFFF;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            for (var i = ibStart; i < ibStart + cbSize; i++)
            {
                crc = (crc >> 8) ^ Table[(crc ^ array[i]) & 0xFF];
            }
        }

        protected override byte[] HashFinal()
        {
            var value = crc ^ 0xFFFFFFFF;
            Initialize();
            return new[] { (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24) };
        }

        /// <summary>
        /// The CRC-32 of the bytes for the given generator polynomial and initial value, most
        /// significant bit first, with no final XOR.
        /// </summary>
        public static uint Compute(uint initial, uint polynomial, byte[] bytes)
        {
            var crc = initial;
            foreach (var b in bytes)
            {
                crc ^= (uint)b << 24;
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc & 0x80000000) != 0 ? (crc << 1) ^ polynomial : crc << 1;
                }
            }

            return crc;
        }

        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }

                table[n] = c;
            }

            return table;
        }
    }
}
