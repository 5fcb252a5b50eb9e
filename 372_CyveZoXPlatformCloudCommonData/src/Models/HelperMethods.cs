/*
 * Bit-field helpers. AppProgramDataModel uses them to split packed gain bytes into signed 4-bit
 * values, and the remaining methods set, read or mask bits in integers. GetHighBits and both
 * GetLowBits overloads first isolate bits, then decode them through FromBits.
 */
using System;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    public class HelperMethods
    {
        public static Int16 GetLowBits(byte value, int numberOfBits, int position)
        {
            int shiftWidth = 8 - numberOfBits;
            int v1 = (byte)(value << shiftWidth) >> shiftWidth;
            // shift to required position
            byte v2 = (byte)(v1 << position);
            return FromBits(v2);
        }

        public static Int16 GetHighBits(byte value, int numberOfBits)
        {
            byte v = (byte)(value >> (8 - numberOfBits));
            return FromBits(v);
        }

        public static Int16 FromBits(byte value)
        {
            // For inputs 0 to 15 this reads a 4-bit two's-complement value. For example, 0x0E
            // gives 1 * -8 + 6 = -2, and 0x07 gives 7. So GetHighBits(0xE3, 4) yields -2.
            return (Int16)(((value >> 3) * -8) + (value & 0x07));
        }

        public static Int16 GetLowBits(byte value, int numberOfBits)
        {
            byte mask = (byte)((1 << (numberOfBits)) - 1);
            return (Int16)FromBits((byte)((value) & mask));
        }

        public static uint GetBitsValue(bool flag, int position)
        {
            int val1 = flag ? 1 : 0;
            return (uint)(val1 << position);
        }

        public static uint GetMaskedUintValue(int value, int numberOfBits, int position)
        {
            uint mask = (uint)((1UL << ((int)numberOfBits)) - 1);
            return ((uint)(value >> ((int)position)) & mask);
        }

        public static bool GetBoolValue(int value, int position)
        {
            return ((value & (1 << position)) != 0);
        }

    }
}
