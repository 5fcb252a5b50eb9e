/*
 * Flattens a short array into bytes, two per value in BitConverter order, so {1, 2} becomes {1, 0,
 * 2, 0} on a little-endian machine; a null array gives null rather than an empty array.
 */
using System;
using System.Text;

namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// Provides extension methods for arrays
    /// </summary>
    public static class ArrayExtension
    {
        /// <summary>
        /// Converting short[] to byte[] 
        /// </summary>
        public static byte[] ConvertToByteArray(this short[] values)
        {
            byte[] valuesBytes = null;

            if (values != null)
            {
                // The length doubles: ten values need twenty bytes.
                valuesBytes = new byte[values.Length * 2];
                int counter = 0;
                foreach (var v in values)
                {
                    var valueBytes = BitConverter.GetBytes(v);
                    valuesBytes[counter] = valueBytes[0];
                    valuesBytes[counter + 1] = valueBytes[1];
                    counter += 2;
                }
            }

            return valuesBytes;
        }
    }
}
