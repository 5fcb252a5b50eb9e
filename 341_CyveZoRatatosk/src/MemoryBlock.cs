using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using CyveZo.Ratatosk.Communication.Properties;
using MoreLinq;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.Ratatosk
{
	/// <summary>
	/// Base class of the typed version MemoryBlock&lt;T&gt; that describes a set of consecutive memory locations.
	/// Merging is only allowed between MemoryBlocks within the same memory space and block size 
	/// (8, 16, 24, 32, 48, 64). The memory blocks must be consecutive. Please note that some chips may have 
	/// different memory spaces are alias of each other (like coefficient and scratch memory when doing RMW). That means that it
	/// does not make sense to compare memory spaces between different chips or even within the same chip!
	/// </summary>
	public abstract class MemoryBlock
	{
		/// <summary>
		/// The highest expansion ratio the deflate format can reach between compressed and decompressed data.
		/// </summary>
		private const int MaxDeflateExpansionRatio = 1032;

		/// <summary>
		/// Initializes a new instance of the <see cref="MemoryBlock"/> class.
		/// </summary>
		/// <param name="memorySpace">The memory space that the block uses.</param>
		/// <param name="address">The start address of the memory block.</param>
		protected MemoryBlock(MemorySpace memorySpace, int address)
		{
			MemorySpace = memorySpace;
			Address = address;
		}

		/// <summary>
		/// Gets or sets the data array of the memory block. The underlying type 
		/// of the actual memory block can be any primitive number type.
		/// </summary>
		/// <value>
		/// The data.
		/// </value>
		public abstract Array Data { get; set; }

		/// <summary>
		/// Gets or sets the start address of the memory block.
		/// </summary>
		public int Address { get; set; }

		/// <summary>
		/// Gets or sets the memory space that the block uses.
		/// </summary>
		public MemorySpace MemorySpace { get; set; }

		/// <summary>
		/// Merges this memory block and the specified memory block if possible.
		/// To be able to merge they need to be of the same memory space type and block 
		/// size and be consecutive in memory.
		/// </summary>
		/// <param name="memoryBlock">The memory block to merge with.</param>
		/// <returns>The resulting merged memory block.</returns>
		public abstract MemoryBlock MergeWith(MemoryBlock memoryBlock);

		/// <summary>
		/// Reads the memory block data from the specified channel.
		/// </summary>
		/// <param name="channel">The channel used to communicate with the chip.</param>
		public abstract void Read(Channel channel);

		/// <summary>
		/// Writes the memory block data to the specified channel.
		/// </summary>
		/// <param name="channel">The channel used to communicate with the chip.</param>
		public abstract void Write(Channel channel);

		/// <summary>
		/// Creates a memory type from a byte array.
		/// </summary>
		/// <param name="memorySpace">The memory space that the block uses.</param>
		/// <param name="address">The start address of the memory block.</param>
		/// <param name="array">The packed data</param>
		/// <returns>The memory block.</returns>
		public static MemoryBlock CreateFromData(MemorySpace memorySpace, int address, byte[] array)
		{
			// Word size picks the block type; 3 and 6 byte words are stored unpadded and widened
			// to int and long.
			switch (memorySpace.WordSize)
			{
				case 1:
					return new MemoryBlock8(memorySpace, address, array);

				case 2:
					// Splits the bytes into word-sized chunks, e.g. 4 bytes give two shorts.
					return new MemoryBlock16(memorySpace, address, array.Convert(s => BitConverter.ToInt16(s, 0)));

				case 3:
					return new MemoryBlock24(memorySpace, address, (int[])BufferExtensions.GetArrayFromUnpaddedBytes(array, memorySpace.WordSize));

				case 4:
					return new MemoryBlock32(memorySpace, address, array.Convert(s => BitConverter.ToInt32(s, 0)));

				case 6:
					return new MemoryBlock48(memorySpace, address, (long[])BufferExtensions.GetArrayFromUnpaddedBytes(array, memorySpace.WordSize));

				case 8:
					return new MemoryBlock64(memorySpace, address, array.Convert(s => BitConverter.ToInt64(s, 0)));

				default:
					throw new NotSupportedException(string.Format("Unsupported memory space type! Name: '{0}', word size: {1}",
																  memorySpace.Name, memorySpace.WordSize));
			}
		}

		/// <summary>
		/// Creates a memory type from an array.
		/// </summary>
		/// <param name="memorySpace">The memory space that the block uses.</param>
		/// <param name="address">The start address of the memory block.</param>
		/// <param name="array">The data.</param>
		/// <returns>The memory block.</returns>
		public static MemoryBlock CreateFromData(MemorySpace memorySpace, int address, Array array)
		{
			// Validates before the memory space picks the typed block for the array.
			if (memorySpace == null)
			{
				throw new ArgumentNullException("memorySpace");
			}

			if (address < 0)
			{
				throw new ArgumentOutOfRangeException("address", "Address must be non-negative.");
			}

			if (array == null)
			{
				throw new ArgumentNullException("array");
			}

			return memorySpace.CreateMemoryBlock(address, array);
		}

		/// <summary>
		/// Creates a not typed memory type.
		/// </summary>
		/// <param name="memorySpace">The memory space that the block uses.</param>
		/// <param name="address">The start address of the memory block.</param>
		/// <param name="count">The amount of memory to allocate.</param>
		/// <returns>The memory block.</returns>
		public static MemoryBlock CreateMemoryBlock(MemorySpace memorySpace, int address, int count)
		{
			if (memorySpace == null)
			{
				throw new ArgumentNullException("memorySpace");
			}

			if (address < 0)
			{
				throw new ArgumentOutOfRangeException("address", "Address must be non-negative.");
			}

			// A count of zero is allowed and gives an empty block.
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException("count", "Count must be non-negative.");
			}

			switch (memorySpace.WordSize)
			{
				case 1:
					return new MemoryBlock8(memorySpace, address, new byte[count]);
				case 2:
					return new MemoryBlock16(memorySpace, address, new short[count]);
				case 3:
					return new MemoryBlock24(memorySpace, address, new int[count]);
				case 4:
					return new MemoryBlock32(memorySpace, address, new int[count]);
				case 6:
					return new MemoryBlock48(memorySpace, address, new long[count]);
				case 8:
					return new MemoryBlock64(memorySpace, address, new long[count]);
				default:
					throw new NotSupportedException(string.Format("Unsupported memory space type! Name: '{0}', word size: {1}",
																  memorySpace.Name, memorySpace.WordSize));
			}
		}

		/// <summary>
		/// Deserializes the memory blocks from the specified string containing an XML structure, 
		/// and returns a sequence of strongly typed memory blocks.
		/// </summary>
		/// <param name="blocks">The XML serialized memory blocks.</param>
		/// <returns>A sequence of typed memory blocks.</returns>
		public static IEnumerable<MemoryBlock> DeSerialize(XElement blocks)
		{
			return blocks.Descendants("MemoryBlock").Select(DeSerialize2);
		}

		/// <summary>
		/// Deserializes a single memory block from its XML element.
		/// </summary>
		/// <param name="block">The XML serialized memory block.</param>
		/// <returns>A typed memory block.</returns>
		private static MemoryBlock DeSerialize2(XElement block)
		{
			var ms = new MemorySpace(block.GetAttributeWithCheck("MemorySpace").Value, int.Parse(block.GetAttributeWithCheck("WordSize").Value));

			// Skips the "0x" prefix written by Serialize before parsing hex.
			var address = int.Parse(block.GetAttributeWithCheck("Address").Value.Substring(2), NumberStyles.AllowHexSpecifier);
			var dataBase64 = Convert.FromBase64String(block.GetElementWithCheck("Data").Value);
			byte[] data;

			// First byte is the encoding: 0 raw, 1 deflate with 16-bit length, 4 deflate with
			// 32-bit length. Serialize writes only 0 and 4.
			switch (dataBase64[0])
			{
				case 0:
					data = ExArray.GetRange(dataBase64, 1, dataBase64.Length - 1);
					break;

				case 1:
					int length = BitConverter.ToUInt16(dataBase64, 1);
					data = DecompressData(dataBase64, length, 2);
					break;

				case 4:
					length = (int)BitConverter.ToUInt32(dataBase64, 1);
					data = DecompressData(dataBase64, length, 4);
					break;

				default:
					throw new CommunicationException("Encoding type not handled: " + dataBase64[0]);
			}

			return CreateFromData(ms, address, data);
		}


		/// <summary>
		/// Decompresses the data array cut and padded to length
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="length">Length of the data.</param>
		/// <param name="sizeOffset">Length of the compress info.</param>
		/// <returns></returns>
		private static byte[] DecompressData(byte[] data, int length, int sizeOffset)
		{
			if (length == 0)
			{
				// A 16-bit length of 0 stands for 65536, since that cannot fit in a ushort.
				length += ushort.MaxValue + 1;
			}

			var compressedLength = data.Length - sizeOffset - 1;
			// Rejects lengths that deflate could not reach from this much input, so a corrupt
			// header cannot force a huge buffer.
			if (length < 0 || (long)length > (long)compressedLength * MaxDeflateExpansionRatio)
			{
				throw new CommunicationException("Invalid data length: " + length);
			}

			// Rounds the buffer up to the next 256 bytes, e.g. 300 gives 512; a multiple of 256
			// still gets one page extra.
			var buffer = new byte[((length >> 8) + 1) << 8];

			using (var stream = new MemoryStream(data))
			{
				// Skips the encoding byte and the length field.
				stream.Seek(sizeOffset + 1, SeekOrigin.Begin);

				using (var compressionStream = new DeflateStream(stream, CompressionMode.Decompress))
				{
					DeflateStreamHelper.Read(buffer, compressionStream, length);
					return ExArray.GetRange(buffer, 0, length);
				}
			}
		}

		/// <summary>
		/// Serializes the specified memory blocks as an XML string containing the serialized data, 
		/// type information, memory space, address and block size.
		/// </summary>
		/// <param name="blocks">The blocks to get contents and meta data form.</param>
		/// <returns>The XML serialized memory blocks.</returns>
		public static XElement Serialize(IEnumerable<MemoryBlock> blocks)
		{
			return new XElement("MemoryBlocks", blocks.Select(block => Serialize(block)));
		}

		/// <summary>
		/// Serializes the size, contents and meta data of the memory block as an XML string.
		/// </summary>
		/// <param name="block">The MemoryBlock to serialize.</param>
		/// <returns>The XML serialized memory block.</returns>
		private static XElement Serialize(MemoryBlock block)
		{
			return new XElement("MemoryBlock",
				new XAttribute("MemorySpace", block.MemorySpace.Name),
				new XAttribute("WordSize", block.MemorySpace.WordSize),
				new XAttribute("Address", "0x" + block.Address.ToString("x6")),
				new XAttribute("Length", "0x" + block.Data.Length.ToString("x4")),
				Serialize2(block)
			);
		}

		/// <summary>
		/// Serializes the contents of the memory block as a compressed data element.
		/// </summary>
		/// <param name="block">The MemoryBlock to serialize.</param>
		/// <returns>The XML serialized data.</returns>
		private static XElement Serialize2(MemoryBlock block)
		{
			// Trying to perform compaction of the data
			using (var compressed = new MemoryStream())
			using (var compressionStream = new DeflateStream(compressed, CompressionMode.Compress, true))
			{
				var data = block.GetBytes();
				compressionStream.Write(data, 0, data.Length);
				// Closed before reading the stream so the deflate output is flushed; leaveOpen
				// keeps compressed usable.
				compressionStream.Close();

				var sizeOfCompressed = compressed.ToArray();
				byte[] comprpressedContent;
				// Stores the data raw when header plus compressed data would be larger than the
				// input, as with small blocks.
				if (sizeOfCompressed.Length + sizeof(uint) + 1 > data.Length) // Handling small in -> out error
				{
					comprpressedContent = new byte[1 + data.Length];
					comprpressedContent[0] = 0;
					data.CopyTo(comprpressedContent, 1);
				}
				else
				{
					comprpressedContent = new byte[5 + sizeOfCompressed.Length];
					comprpressedContent[0] = 4;

					// Length field is 4 bytes after the type byte, matching encoding 4 in
					// DeSerialize2.
					BitConverter.GetBytes((uint)data.Length).CopyTo(comprpressedContent, 1);
					sizeOfCompressed.CopyTo(comprpressedContent, 5);
				}
				return new XElement("Data", new XText(Convert.ToBase64String(comprpressedContent, Base64FormattingOptions.InsertLineBreaks)));
			}
		}

		/// <summary>
		/// Gets or sets the data at the specified index.
		/// </summary>
		/// <param name="index">The index of the item to access.</param>
		/// <returns>The value at the specified index.</returns>
		public object this[int index]
		{
			get
			{
				// Index is an absolute address; Address maps it to array position, so indexes
				// below Address fail.
				return Data.GetValue(index - Address);
			}

			set
			{
				Data.SetValue(value, index - Address);
			}
		}

		/// <summary>
		/// Returns the individual bytes packed in 8, 16, 24(3 bytes), 32 or 48(6 bytes) bits as a byte array
		/// as specified in the memory space
		/// </summary>
		/// <returns></returns>
		public byte[] GetBytes()
		{
			var wordSize = MemorySpace.WordSize;
			switch (wordSize)
			{
				case 1:
					// Returns the stored array itself, not a copy.
					return (byte[])Data;

				case 2:
					// Take(wordSize) drops the padding bytes, so 3 and 6 byte words come out
					// unpadded, e.g. 10 words of 3 bytes give 30 bytes.
					return ((short[])Data).SelectMany(d => BitConverter.GetBytes(d).Take(wordSize)).ToArray();

				case 3:
				case 4:
					return ((int[])Data).SelectMany(d => BitConverter.GetBytes(d).Take(wordSize)).ToArray();

				case 6:
				case 8:
					return ((long[])Data).SelectMany(d => BitConverter.GetBytes(d).Take(wordSize)).ToArray();

				default:
					throw new NotSupportedException("Only 1,2,3,4,6 and 8 byte sized blocks are supported");
			}
		}

		/// <summary>
		/// Splits this instance into an array of sub blocks.
		/// Splitting is only allowed between MemoryBlocks within the same memory space and block 
		/// size (8, 16, 24, 32, 48, 64) 
		/// </summary>
		/// <returns>The resulting array splitted memory blocks.</returns>
		public virtual IEnumerable<MemoryBlock> Split()
		{
			// Base blocks cannot be split and yield nothing.
			yield break;
		}

		/// <summary>
		/// Packs MemoryBlocks of the same memorySpace to the greater possible MemoryBlock.<para/>
		/// Creates MemoryBlocks of the same type from each consecutive blocks in the given list.
		/// </summary>
		public static IEnumerable<MemoryBlock> Pack(IEnumerable<MemoryBlock> blocks)
		{
			if (blocks == null)
			{
				throw new ArgumentNullException("blocks");
			}
			var mergeAbleBlocks = blocks as MemoryBlock[] ?? blocks.ToArray();
			// Spaces are compared by reference, as in Merge, so equal names with separate
			// instances are packed apart.
			var memorySpaces = mergeAbleBlocks.DistinctBy(block => block.MemorySpace).Select(block => block.MemorySpace).OrderBy(mem => mem.Name).ToArray();

			var result = new List<MemoryBlock>();
			foreach (var selectedMemorySpace in memorySpaces)
			{
				var innerResult = new List<MemoryBlock>();
				// Sorting by address lets each block merge only with the one before it.
				var spacedBlocks = mergeAbleBlocks.Where(block => block.MemorySpace == selectedMemorySpace).OrderBy(block => block.Address).ToArray();
				MemoryBlock current = null;
				foreach (var memoryBlock in spacedBlocks)
				{
					if (current == null)
					{
						// A new block is made so the input blocks are not changed by merging.
						current = CreateFromData(memoryBlock.MemorySpace, memoryBlock.Address, memoryBlock.Data);
					}
					else
					{
						// Only directly adjacent blocks merge; gaps or overlaps start a new block.
						if (current.Address + current.Data.Length == memoryBlock.Address)
						{
							current = current.MergeWith(memoryBlock);
						}
						else
						{
							innerResult.Add(current);
							current = CreateFromData(memoryBlock.MemorySpace, memoryBlock.Address, memoryBlock.Data);
						}
					}
				}
				// Adds the last open block; an empty space list gives an empty result.
				if (current != null)
				{
					innerResult.Add(current);
				}
				result.AddRange(innerResult);
			}
			return result;
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents this instance.</returns>
		public override string ToString()
		{
			return $"MemoryBlock: Address={Address}, MemorySpace={MemorySpace.Name}, Data.Size={Data?.Length}";
		}
	}
}
