/*
 * Packs 4-bit values into an array of 16-bit words, filling each word from its least significant
 * bit upward, so four nibbles make one word. The caller sizes the array in words up front. Flush
 * stores the partly filled word, with its unwritten bits zero.
 */
namespace CyveZo.Algorithm.Dooku1
{
    using System.Collections;
    using System.Collections.Generic;

    public class BinaryWriter16
    {
        const int Length = 16;
        private byte _curBitIndex = 0;
        private BitArray _ba;
        private readonly short[]  _s;
        private int _sIndex = 0;
        private bool[] _curByte = new bool[Length];

        public BinaryWriter16(int length)
        {
            _s = new short[length];
            _sIndex = 0;
        }

        public void Flush()
        {
            _s[_sIndex++] = ConvertToShort(_curByte);
        }

        public short[] GetStream()
        {
            return _s;
        }

        private void Write(bool value)
        {
            _curByte[_curBitIndex] = value;

            _curBitIndex++;

            if (_curBitIndex == Length)
            {
                _s[_sIndex++] = ConvertToShort(_curByte);
                _curBitIndex = 0;
                _curByte = new bool[Length];
            }
        }

        /// <summary>
        /// Only the low four bits of value are written. Example: Write4Bit(0x3), then
        /// Write4Bit(0xA), then Flush gives 0x00A3.
        /// </summary>
        public void Write4Bit(byte value)
        {
            _ba = new BitArray(new[] { value });
            for (byte i = 0; i < 4; i++)
            {
                Write(_ba[i]);
            }

            _ba = null;
        }

        private static short ConvertToShort(IReadOnlyList<bool> booleans)
        {
            short returnValue = 0;
            short iterationCount = 0;

            for (var i = 0; i < Length; i++)
            {
                // Setting bit 15 makes the resulting short negative.
                if (booleans[i]) returnValue |= (short)(1 << iterationCount);
                iterationCount++;
            }

            return returnValue;
        }
    }



}
