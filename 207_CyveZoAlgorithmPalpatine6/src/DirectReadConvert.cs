using System;
using System.Collections.Generic;

namespace CyveZo.Algorithm.Palpatine6
{
    /// <summary>
    /// The purpose of this class is to help formatting data that is direct reads from
    /// the Hardware. 
    /// It is necessary as the reads occurs as bytearrays which are implemented in C
    /// as 16 bit values causing potenctial wrong transfers which can be seen as
    /// 32bit values read with direct read.
    /// 
    /// There are typically three solutions to this problem. Bypass it, transform it before 
    /// the transfer, transform it after the transfer.
    /// 
    /// This class transforms after the transfer.
    /// 
    /// </summary>
    public static class DirectReadConvert
    {
        /// <summary>
        /// Byte 0 is the low byte and byte 1 the high byte, e.g. {0x34, 0x12} gives 0x1234. Bytes
        /// are unsigned, so only the cast to short makes {0xFF, 0xFF} come out as -1. Bytes past
        /// index 1 are ignored.
        /// </summary>
        public static short CombineBytesToShort( IList<byte> bytesIn )
        {
            // This is the most general of all the methods as it is converting bytes to a single shortvalue
            return (short)(bytesIn[1] << (8) | bytesIn[0]);
        }

        public static short[] CombineBytesToShort( IList<byte> bytesIn, int arrayLength )
        {
            short[] shortArray = new short[arrayLength];

            // The count is divided with integer division, so an odd trailing byte is ignored: 5
            // bytes pass with arrayLength 2.
            if (arrayLength != bytesIn.Count / 2)
            {
                throw new ArgumentException( string.Format( System.Globalization.CultureInfo.InvariantCulture, "Expected array length does not match the input array." ) );
            }

            int bytesIndex = 0;
            for (int i = 0; i < arrayLength; i++)
            {
                // Each pair is low byte first, the same order as the single-value overload.
                shortArray[i] = (short)(bytesIn[bytesIndex + 1] << (8) | bytesIn[bytesIndex + 0]);

                bytesIndex = bytesIndex + 2;
            }

            return shortArray;
        }

        public static int CombineShortsToInt( IList<short> shortsIn )
        {
            // The casts to ushort stop a negative low word from sign-extending over the high half,
            // e.g. {-1, 0} gives 0x0000FFFF = 65535. Element 1 is the high word.
            int intValue = ((ushort)shortsIn[1] << 16 | (ushort)shortsIn[0]);

            return intValue;
        }

        public static int[] CombineShortsToInt( IList<short> shortsIn, int arrayLength )
        {
            int[] intArray = new int[arrayLength];

            int shortsIndex = 0;
            for (int i = 0; i < arrayLength; i++)
            {
                // Here the first short of each pair is the high word, the opposite of the
                // single-value overload. The input count is not checked, so a short input throws
                // on indexing.
                intArray[i] = ((ushort)shortsIn[shortsIndex] << 16 | (ushort)shortsIn[shortsIndex + 1]);

                shortsIndex = shortsIndex + 2;
            }

            return intArray;
        }
    }
}
