/*
 * Reads a run of primitive values from a BinaryReader into a new array whose element type is
 * chosen at run time. Each element uses the BinaryReader method for that type, so an int array of
 * length 3 consumes 12 bytes and a decimal array consumes 16 bytes per element.
 */
using System;
using System.IO;
using JetBrains.Annotations;

namespace CyveZo.Ratatosk
{
    public static class BinaryReaderExtensions
    {
        [NotNull]
        public static Array ReadIntoArray(this BinaryReader r, Type elementType, int length)
        {
            // Array.CreateInstance rejects a negative length; with length 0 the loop never runs,
            // so even an unsupported elementType returns an empty array.
            var result = Array.CreateInstance(elementType, length);
            for (var i = 0; i < length; i++)
            {
                // The type test repeats for every element and matches types exactly, so enums and
                // nullable types reach the exception below.
                if (elementType == typeof (byte))
                {
                    result.SetValue(r.ReadByte(), i);
                }
                else if (elementType == typeof (short))
                {
                    result.SetValue(r.ReadInt16(), i);
                }
                else if (elementType == typeof (ushort))
                {
                    result.SetValue(r.ReadUInt16(), i);
                }
                else if (elementType == typeof (int))
                {
                    result.SetValue(r.ReadInt32(), i);
                }
                else if (elementType == typeof (uint))
                {
                    result.SetValue(r.ReadUInt32(), i);
                }
                else if (elementType == typeof (long))
                {
                    result.SetValue(r.ReadInt64(), i);
                }
                else if (elementType == typeof (ulong))
                {
                    result.SetValue(r.ReadUInt64(), i);
                }
                else if (elementType == typeof(decimal))
                {
                    result.SetValue(r.ReadDecimal(), i);
                }
                else if (elementType == typeof (float))
                {
                    result.SetValue(r.ReadSingle(), i);
                }
                else if (elementType == typeof (double))
                {
                    result.SetValue(r.ReadDouble(), i);
                }
                else if (elementType == typeof(bool))
                {
                    result.SetValue(r.ReadBoolean(), i);
                }
                else
                {
                    // Raised on the first element; if the stream ends midway, the reader's
                    // exception propagates and the bytes already read stay consumed.
                    throw new ArgumentException(string.Format("Reading bytes into arrays of type {0} is not handled", elementType));
                }
            }
            return result;
        }
    }
}
