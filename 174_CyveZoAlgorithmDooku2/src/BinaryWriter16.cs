/*
 * Packs 4-bit values into a fixed-length array of 16-bit shorts, least significant bit first. Each
 * Write4Bit call pushes four bits into a 16-slot bool buffer. When the buffer fills, it becomes
 * the next short in the array. Flush stores a partly filled buffer, and GetStream returns the
 * array.
 */
using System.Collections;

namespace CyveZo.Algorithm.Dooku2
{
    public class BinaryWriter16
    {
        private const int Length = 16;
        private bool[] _curByte = new bool[Length];
        private byte _curBitIndex;
        private BitArray _ba;
        private readonly short[] _s;
        private int _sIndex;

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
            _curBitIndex += 1;
            if (_curBitIndex == Length)
            {
                _s[_sIndex++] = ConvertToShort(_curByte);
                _curBitIndex = 0;
                _curByte = new bool[Length];
            }
        }

        /// <summary>
        /// BitArray index 0 is the least significant bit of the byte, so only the low four bits are
        /// written, lowest first; e.g. 0x0B writes true, true, false, true.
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

        /// <summary>
        /// Slot i adds 1 &lt;&lt; i, so true at slots 0 and 2 gives 5.
        /// </summary>
        private static short ConvertToShort(bool[] booleans)
        {
            short val = 0;
            byte j = 0;
            for (var i = 0; i < Length; i++)
            {
                if (booleans[i]) val += (short)(1 << j);
                j++;
            }
            return val;
        }
    }
}
