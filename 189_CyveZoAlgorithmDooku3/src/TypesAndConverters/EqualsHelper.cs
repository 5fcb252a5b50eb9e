/*
 * Rotates an int's 32 bits left by positions modulo 32; for example 0x80000001 rotated by 1 gives
 * 3.
 */
namespace CyveZo.Algorithm.Dooku3.TypesAndConverters
{
    using System;

    public class EqualsHelper
    {
        public static int ShiftAndWrap(int value, int positions)
        {
            positions = positions & 0x1F;
            var number = BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);
            // When positions is 0 the shift count 32 is masked to 0, so wrapped equals number and
            // the value comes back unchanged.
            var wrapped = number >> (32 - positions);
            return BitConverter.ToInt32(BitConverter.GetBytes((number << positions) | wrapped), 0);
        }
    }
}
