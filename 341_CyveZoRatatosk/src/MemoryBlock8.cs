using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk
{
	/// <summary>
	/// Represents a 8-bit memory block
	/// </summary>
	public class MemoryBlock8 : MemoryBlock<byte>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MemoryBlock8"/> class.
		/// </summary>
		/// <param name="memorySpace">The memory space that the block uses.</param>
		/// <param name="address">The start address of the memory block.</param>
		/// <param name="data">The data.</param>
		public MemoryBlock8(MemorySpace memorySpace, int address, byte[] data) : base(memorySpace, address, data)
		{
		}

		/// <summary>
		/// Reads the data from the specified channel.
		/// </summary>
		/// <param name="channel">The channel used to communicate with the chip.</param>
		public override void Read(Channel channel)
		{
			// The channel fills the internal copy, then SetData writes it back to the source
			// array.
			channel.Read(MemorySpace.Name, Address, TypedData);
			SetData();
		}

		/// <summary>
		/// Writes data to the specified channel.
		/// </summary>
		/// <param name="channel">The channel used to communicate with the chip.</param>
		public override void Write(Channel channel)
		{
			channel.Write(MemorySpace.Name, Address, TypedData);
		}

		/// <summary>
		/// Merges this memory block and the specified memory block if possible.
		/// To be able to merge they need to be of the same memory space type and block 
		/// size and be consecutive in memory.
		/// </summary>
		/// <param name="memoryBlock">The memory block to merge with.</param>
		/// <returns>The resulting merged memory block.</returns>
		public override MemoryBlock MergeWith(MemoryBlock memoryBlock)
		{
			// The merged block holds a fresh array and no source array.
			return new MemoryBlock8(MemorySpace, Address, Merge(memoryBlock));
		}
	}
}
