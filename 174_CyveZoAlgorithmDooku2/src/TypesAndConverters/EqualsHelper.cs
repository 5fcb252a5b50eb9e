/*
 * Rotates the bits of a 32-bit signed integer to the left.
 */
namespace CyveZo.Algorithm.Dooku2.TypesAndConverters
{
    /// <summary>
    /// Equals helper class.
    /// </summary>
    public class EqualsHelper
    {
        public static int ShiftAndWrap(int value, int positions)
        {
            // Only the low five bits count, so a count of 33 acts as 1.
            positions = positions & 0x1F;

            // Save the existing bits
            var uvalue = System.BitConverter.ToUInt32(System.BitConverter.GetBytes(value), 0);
            // Keeps the top bits that wrap to the bottom. For example, 0x80000001 rotated by 1
            // gives 0x00000003.
            var existingBits = uvalue >> 32 - positions;

            // Reinterpreting the bytes gives back a signed value with no overflow check.
            return System.BitConverter.ToInt32(System.BitConverter.GetBytes((uvalue << positions) | existingBits), 0);
        }
    }
}
