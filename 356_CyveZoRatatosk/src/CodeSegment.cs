/*
 * Holds one block of loadable words as an Array whose element type comes from its MemorySpace. A
 * segment can be built from an ELF program header, from raw bytes, from a serialized MemoryBlock,
 * or by copying another segment. Header-built segments with file contents get their Data only when
 * Read is called. Headers with no file contents are zero-filled at construction.
 */
using System;

namespace CyveZo.Ratatosk
{
	/// <summary>
	/// A chunk of code that will be loaded into the MLC.
	/// After the contents of this were read from the ELF it will be aligned for the MLC's alignment.
	/// </summary>
	internal class CodeSegment : ICloneable
	{
		private readonly ElfProgramHeader eph;

		private CodeSegment()
		{
		}

		/// <summary>
		/// Copies Data deeply, so the copy can change without affecting the source. The program
		/// header is not carried over.
		/// </summary>
		public static CodeSegment CreateFromOther(CodeSegment other)
		{
			var copy = new CodeSegment
			{
				MemorySpace = other.MemorySpace,
				StartAddress = other.StartAddress,
				IsBssSection = other.IsBssSection,
				Data = other.MemorySpace.CreateArray(other.Data.Length),
			};
			Array.Copy(other.Data, copy.Data, other.Data.Length);
			return copy;
		}

		/// <summary>
		/// Creator for empty placeholder memory in RAM.
		/// </summary>
		internal CodeSegment(ElfProgramHeader eph)
		{
			this.eph = eph;
			MemorySpace = eph.MemorySpace;
			StartAddress = eph.WordAddress;
			// A header with no file bytes but a nonzero memory size describes zero-initialized
			// memory.
			IsBssSection = (eph.p_filesz == 0) && (eph.p_memsz != 0);
			if (eph.p_filesz == 0 && (eph.MemorySpace != null))
			{
				// The element count is the memory size divided by the word size used in the ELF.
				// For example, p_memsz 64 with 2-byte ELF words gives 32 elements.
				var size = (int) ((ulong) eph.p_memsz/(ulong) eph.WordSizeInElf);
				Data = MemorySpace.CreateArray(size);
				for (var i = 0; i < size; i++)
				{
					switch (this.MemorySpace.WordSize)
					{
						case 1:	Data.SetValue((byte) 0, i); break;
						case 2:	Data.SetValue((short) 0, i); break;
						case 3:
						case 4:	Data.SetValue(0, i); break;
						default: Data.SetValue((long) 0, i); break;
					}
				}
			}
		}

		internal CodeSegment(MemorySpace memorySpace, int startAddress, byte[] bytes)
			: this(memorySpace, startAddress, bytes, false)
		{
		}


		internal CodeSegment(MemorySpace memorySpace, int startAddress, byte[] bytes, bool isBssSection)
		{
			MemorySpace = memorySpace;
			StartAddress = startAddress;
			IsBssSection = isBssSection;
			// Only whole words are kept. For example, 10 bytes with an AlignedWordSize of 4 give 2
			// elements, and the last 2 bytes are dropped.
			Data = MemorySpace.CreateArray(bytes.Length / AlignedWordSize);
			for (var i = 0; i < bytes.Length / AlignedWordSize; i++)
			{
				Data.SetValue(bytes.GetNumber(i * AlignedWordSize, AlignedWordSize), i);
			}
		}

		internal CodeSegment(MemoryBlock block)
		{
			MemorySpace = block.MemorySpace;
			StartAddress = block.Address;
			IsBssSection = false;
			Data = MemorySpace.CreateArray(block.Data.Length);
			// Copies raw bytes into an array with the same element count, so block.Data and the
			// new array are expected to share the same element size.
			Buffer.BlockCopy(block.Data, 0, Data, 0, Buffer.ByteLength(block.Data));
		}

		public bool IsBssSection { get; private set; }

		public int StartAddress { get; private set; }

		public Array Data { get; private set; }

		public MemorySpace MemorySpace { get; private set; }

		public int AlignedWordSize => MemorySpace.AlignedWordSize;

		internal void Read(EndianBinaryReader r, ElfParserInfo info)
		{
			// Seeks to the segment's offset in the file before any word is read.
			r.BaseStream.Position = (long) eph.p_offset;
			var i = 0;
			var pfCount = Convert.ToInt32(eph.p_filesz)/eph.WordSizeInElf;
			Data = MemorySpace.CreateArray(pfCount);
			while (i < pfCount)
			{
				var word = r.ReadVariableLengthUnsignedWord(MemorySpace.WordSize, eph.WordSizeInElf, info, eph.MemorySpace);
				// The narrowing casts keep only the low bits, so for 2-byte words the value 0xFFFF
				// is stored as -1.
				switch (MemorySpace.WordSize)
				{
					case 1: Data.SetValue((byte) word, i); break;
					case 2: Data.SetValue((short) (ushort) word, i); break;
					case 3:
					case 4: Data.SetValue((int) (uint) word, i); break;
					default: Data.SetValue((long) (ulong) word, i); break;
				}
				i++;
			}
		}

		public object Clone()
		{
			return CreateFromOther(this);
		}

		public override string ToString()
		{
			return $"StartAddress={StartAddress}, Size={Data.Length}";
		}
	}
}
