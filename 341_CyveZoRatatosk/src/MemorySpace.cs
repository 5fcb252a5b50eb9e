using System;
using CyveZo.Ratatosk.Communication.Properties;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Defines a memory space
    /// </summary>
    [Serializable]
    public class MemorySpace : IEquatable<MemorySpace>
    {
        /// <summary>
        /// Gets the base address of the memory field
        /// </summary>
        ///<remarks> Base address can never be lesser than actual start of address 
        /// For eg. MADC_ATB address space(0x0-2) has a base address space of 0
        /// if specific address(for instance AccelRawOut(0x01)) needs to be read
        /// we should enter at least 0x1 as address and 2 (2-0+1) as count
        /// so base address will take care of this parameter to align the address with the size and start of the addresspace.</remarks>
        public int BaseAddress { get; set; }

        /// <summary>
        /// Rejects a null or empty name and a word size of zero or less. Word sizes above 8 pass
        /// here but make CreateArray throw InvalidOperationException, and make CreateMemoryBlock
        /// and FormatArray throw too.
        /// </summary>
        public MemorySpace(string name, int wordSize)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            if (name.Length == 0)
            {
                throw new ArgumentException(Resources.NonEmptyStringRequired, nameof(name));
            }
            if (wordSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(wordSize), wordSize, Resources.PositiveNumberRequired);
            }

            Name = name;
            WordSize = wordSize;
        }

        /// <summary>
        /// Gets the name of the memory space
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the word size of the memory space
        /// </summary>
        /// <remarks>
        /// This is a number from 1 to 8. The value 0 is reserved for the case when size is undefined.
        /// </remarks>
        public int WordSize { get; private set; }

        /// <summary>
        /// Gets the word size of the memory space aligned to fit standard type size
        /// </summary>
        public int AlignedWordSize
        {
            // Rounds the word size up to the next CLR integer width. For example, a 3-byte word is
            // held in 4 bytes and sizes 5 to 7 in 8 bytes. Any size above 8 also returns 8.
            get
            {
                switch (WordSize)
                {
                case 1:
                    return 1;
                case 2:
                    return 2;
                case 3:
                case 4:
                    return 4;
                default:
                    return 8;
                }
            }
        }

        /// <summary>
        /// Creates a new array of the type appropriate for this memory space
        /// </summary>
        public Array CreateArray(int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count), count, Resources.NonNegativeNumberRequired);
            }
            // Element types follow AlignedWordSize, so a 3-byte space gives int[] and a 6-byte
            // space gives long[].
            switch (WordSize)
            {
            case 1:
                return new byte[count];
            case 2:
                return new short[count];
            case 3:
            case 4:
                return new int[count];
            case 5:
            case 6:
            case 7:
            case 8:
                return new long[count];
            default:
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Creates a MemoryBlock with the appropriate type
        /// </summary>
        /// <param name="address">Address of the block in memory</param>
        /// <param name="array">Array of data; type must be appropriate for the memory space you are writing to</param>
        public MemoryBlock CreateMemoryBlock(int address, Array array)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }
            // Sizes 5 and 7 have no block type, so they fall to the NotSupportedException even
            // though CreateArray accepts them.
            switch (WordSize)
            {
            case 1:
                ValidateArray(array, typeof(byte));
                // The block receives a copy, so later changes to the caller's array do not reach
                // it.
                var copy8 = new byte[array.Length];
                array.CopyTo(copy8, 0);
                return new MemoryBlock8(this, address, copy8);
            case 2:
                ValidateArray(array, typeof(short));
                var copy16 = new short[array.Length];
                array.CopyTo(copy16, 0);
                return new MemoryBlock16(this, address, copy16);
            case 3:
                ValidateArray(array, typeof(int));
                var copy24 = new int[array.Length];
                array.CopyTo(copy24, 0);
                return new MemoryBlock24(this, address, copy24);
            case 4:
                ValidateArray(array, typeof(int));
                var copy32 = new int[array.Length];
                array.CopyTo(copy32, 0);
                return new MemoryBlock32(this, address, copy32);
            case 6:
                ValidateArray(array, typeof(long));
                var copy48 = new long[array.Length];
                array.CopyTo(copy48, 0);
                return new MemoryBlock48(this, address, copy48);
            case 8:
                ValidateArray(array, typeof(long));
                var copy64 = new long[array.Length];
                array.CopyTo(copy64, 0);
                return new MemoryBlock64(this, address, copy64);
            default:
                throw new NotSupportedException("Only memory spaces with word size = 1, 2, 3, 4, 6 or 8 are supported.");
            }
        }

        /// <summary>
        /// Formats a byte array to the appropriate type of array
        /// </summary>
        /// <param name="data">A raw byte array of data</param>
        /// <returns>Array with the appropriate type for this memory space</returns>
        public Array FormatArray(byte[] data)
        {
            // Sizes 3 and 6 are packed with no padding, so they go through
            // GetArrayFromUnpaddedBytes instead of a fixed-width reinterpretation.
            switch (WordSize)
            {
            case 1:
                return data;
            case 2:
                return data.GetInt16Array();
            case 3:
                return (int[])data.GetArrayFromUnpaddedBytes(WordSize);
            case 4:
                return data.GetInt32Array();
            case 6:
                return (long[])data.GetArrayFromUnpaddedBytes(WordSize);
            case 8:
                return data.GetInt64Array();
            default:
                throw new ArgumentException("Conversion of this type not supported for this memory space."); 
            }
        }

        private static void ValidateArray(Array array, Type type)
        {
            // Compares the exact element type. For a 3-byte space a uint[] is rejected just like a
            // byte[] would be.
            if (array.GetType().GetElementType() != type)
            {
                throw new ArgumentException("Wrong type of array, we expect array of: " + type);
            }
        }

        /// <summary>
        /// Determines whether the specified System.Object is equal to the current System.Object.
        /// Overridden to make sure we have value equality, not default referrence equality.
        /// </summary>
        /// <param name="obj">The System.Object to compare with the current System.Object.</param>
        /// <returns>true if the specified System.Object is equal to the current System.Object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as MemorySpace);
        }

        /// <summary>
        /// Serves as a hash function for a particular type
        /// Overridden to make sure we have value equality, not default referrence equality.
        /// </summary>
        /// <returns>A hash code for the current System.Object.</returns>
        public override int GetHashCode()
        {
            // Uses the same two fields as Equals, so equal spaces always hash alike. BaseAddress
            // is left out of both.
            return Name.GetHashCode() ^ WordSize;
        }

        /// <summary>
        /// Determines whether the specified <see cref="MemorySpace" /> is equal to the current <see cref="MemorySpace" />. 
        /// Implemented for performance reasons.
        /// </summary>
        /// <param name="other">The <see cref="MemorySpace" /> to compare with the current <see cref="MemorySpace" />.</param>
        /// <returns>true if the specified <see cref="MemorySpace" /> is equal to the current <see cref="MemorySpace" />; otherwise, false.</returns>
        public bool Equals(MemorySpace other)
        {
            if (other == null)
            {
                return false;
            }

            // BaseAddress does not take part, so two spaces that differ only in base address
            // compare equal.
            return Name == other.Name && WordSize == other.WordSize;
        }
        
        /// <summary>
        /// Determines whether the left <see cref="MemorySpace" /> is equal to the right <see cref="MemorySpace" />. 
        /// </summary>
        /// <param name="left">The left <see cref="MemorySpace" />.</param>
        /// <param name="right">The right <see cref="MemorySpace" />.</param>
        /// <returns>true if the left <see cref="MemorySpace" /> is equal to the right <see cref="MemorySpace" />; otherwise, false.</returns>
        public static bool operator ==(MemorySpace left, MemorySpace right)
        {
            // Checks reference equality first, so two null operands are equal. The object casts
            // below stop this operator from calling itself.
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (((object)left == null) || ((object)right == null))
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Determines whether the left <see cref="MemorySpace" /> is not equal to the right <see cref="MemorySpace" />. 
        /// </summary>
        /// <param name="left">The left <see cref="MemorySpace" />.</param>
        /// <param name="right">The right <see cref="MemorySpace" />.</param>
        /// <returns>true if the left <see cref="MemorySpace" /> is not equal to the right <see cref="MemorySpace" />; otherwise, false.</returns>
        public static bool operator !=(MemorySpace left, MemorySpace right)
        {
            return !(left == right);
        }
        
        /// <summary>
        /// Returns the name of the memory space
        /// </summary>
        /// <returns>The name of the memory space</returns>
        public override string ToString()
        {
            return Name;
        }
    }
}
