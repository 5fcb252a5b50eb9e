using System;
using System.Text;

namespace CyveZo.Algorithm.Core.TypesAndConverters
{
    public class EqualsHelper
    {
        /// <summary>
        /// Rotates bits left. ShiftAndWrap(1, 1) is 2 and ShiftAndWrap(int.MinValue, 1) is 1.
        /// </summary>
        public static int ShiftAndWrap(int value, int positions)
        {
            // Counts wrap modulo 32. With 0 positions, C# treats the shift by 32 as a shift by 0,
            // so OR-ing gives back the value unchanged.
            positions &= 31;

            // Save the existing bit pattern, but interpret it as an unsigned integer.
            var number = BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);

            // Preserve the bits to be discarded.
            var wrapped = number >> (32 - positions);

            // Shift and wrap the discarded bits.
            return BitConverter.ToInt32(BitConverter.GetBytes((number << positions) | wrapped), 0);
        }
    }
}
