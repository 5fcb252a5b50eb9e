/*
 * Guard methods that throw standard exceptions carrying messages from Resources and return with no
 * effect when the input passes.
 */
using System;
using System.Diagnostics;
using CyveZo.Ratatosk.Communication.Properties;

namespace CyveZo.Ratatosk
{
    public static class Validator
    {
        public static void ValidateArray(Array array, int offset, int count)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }
            if (array.Rank != 1)
            {
                throw new RankException(Resources.SingleDimensionalArrayRequired);
            }
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), offset, Resources.NonNegativeNumberRequired);
            }
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count), count, Resources.NonNegativeNumberRequired);
            }
            // Subtracting instead of adding offset and count keeps the check clear of int
            // overflow. For example, with Length 10 and offset 8, a count of 3 gives 2 < 3 and
            // throws, while a count of 2 passes.
            if (array.Length - offset < count)
            {
                throw new ArgumentException(Resources.InvalidArrayOffsetLength);
            }
        }

        public static void ValidateNotDisposed(bool disposed)
        {
            if (disposed)
            {
                // StackFrame(1) is the method that called this one, so the message names the
                // caller's declaring type rather than Validator.
                throw new ObjectDisposedException(new StackFrame(1).GetMethod().DeclaringType.FullName);
            }
        }

        internal static void ValidateSpaceAndAddress(string parameter, string parameterName, int address)
        {
            // An empty or null name is reported under the caller-given parameterName, and zero is
            // a valid address.
            if (string.IsNullOrEmpty(parameter))
            {
                throw new ArgumentException(Resources.NonEmptyStringRequired, parameterName);
            }
            if (address < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(address), address, Resources.NonNegativeNumberRequired);
            }
        }
    }
}
