/*
 * Rotates a byte array as one continuous bit string, either way, by any bit count, and returns a
 * new array. Negative counts are passed to the opposite method.
 */
namespace DRANOZA.Steganography.Extensions;

public static class ShiftExtensions
{
    public static byte[] CircularShiftLeft(this byte[] bytes, int shift)
    {
        if (shift == 0)
        {
            return (byte[])bytes.Clone();
        }

        if (shift < 0)
        {
            return CircularShiftRight(bytes,
                                      -shift);
        }

        // The count splits into whole bytes and leftover bits; bits pushed past the top of one
        // byte carry into the next index. For [0x81, 0x00] shifted by 1: byte 0 keeps 0x02 and
        // carries 0x01 to index 1, giving [0x02, 0x01]. An empty array skips the loop, so no
        // modulo by zero runs.
        var byteShift = shift / 8;
        var bitShift = shift % 8;
        var inverseTo = 8 - bitShift;

        var result = new byte[bytes.Length];

        for (var i = 0; i < bytes.Length; i++)
        {
            var newIndex = (i + byteShift) % bytes.Length;

            result[newIndex] |= (byte)(bytes[i] << bitShift);
            result[(newIndex + 1) % bytes.Length] |= (byte)(bytes[i] >> inverseTo);
        }

        return result;
    }

    public static byte[] CircularShiftRight(this byte[] bytes, int shift)
    {
        if (shift == 0)
        {
            return (byte[])bytes.Clone();
        }

        if (shift < 0)
        {
            return CircularShiftLeft(bytes,
                                     -shift);
        }

        var byteShift = shift / 8;
        var bitShift = shift % 8;
        var inverseTo = 8 - bitShift;

        var result = new byte[bytes.Length];

        for (var i = bytes.Length - 1; i >= 0; i--)
        {
            // Reducing byteShift by the length, then adding the length, keeps the index
            // non-negative before the modulo.
            var newIndex = (i - byteShift % bytes.Length + bytes.Length) % bytes.Length;
            // This mirrors the left shift: bits fall toward the lower index, and index 0 wraps to
            // the last. Shifting [0x02, 0x01] right by 1 gives back [0x81, 0x00]. When bitShift is
            // 0, the promoted byte shifted by 8 keeps no bits in the cast byte.
            result[newIndex] |= (byte)(bytes[i] >> bitShift);
            result[(newIndex - 1 + bytes.Length) % bytes.Length] |= (byte)(bytes[i] << inverseTo);
        }

        return result;
    }
}
