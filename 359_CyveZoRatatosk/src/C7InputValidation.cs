/*
 * Checks the arguments for work on count elements of an array that start at offset. The array must
 * be non-null, count must be at least 1, and offset and address must not be negative. count plus
 * offset must fit in the array. Any failed check throws an exception; nothing is returned.
 */
using System;

namespace CyveZo.Ratatosk
{
    static class C7InputValidation
    {
        public static void Validate(int count, Array array, int address, int offset)
        {
            if (array == null)
            {
                throw new ArgumentNullException("Array");
            }
            if (count < 1)
            {
                throw new ArgumentOutOfRangeException("count" + " cannot be less than 1" + string.Format(" - argument was: {0}", count));
            }
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset cannot be less than 0");
            }
            if (address < 0)
            {
                throw new ArgumentOutOfRangeException("address cannot be less than 0");
            }
            // Equality passes. For example, count 4 at offset 6 in a 10-element array is accepted
            // because 10 > 10 is false, but offset 7 throws.
            if (count + offset > array.Length)
            {
                throw new ArgumentException(string.Format("{0} + {1} must be less than array size: (count+offset) > array.Length = {2} > {3}", "count", "offset", count + offset, array.Length));
            }
        }
    }
}
