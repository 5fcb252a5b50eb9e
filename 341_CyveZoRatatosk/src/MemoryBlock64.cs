using System;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk
{
	/// <summary>
	/// Represents a 64-bit memory block. 
	/// Even when a data item is of a type using less bits (8,24,32) 
	/// attributes for the neighbour field must be ZERO!
	/// </summary>
	public class MemoryBlock64 : MemoryBlock<Int64>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MemoryBlock64"/> class.
		/// </summary>
		/// <param name="memorySpace">The memory space that the block uses.</param>
		/// <param name="address">The start address of the memory block.</param>
		/// <param name="data">The data.</param>
		public MemoryBlock64(MemorySpace memorySpace, int address, long[] data) : 
			base(memorySpace, address, data)
		{
		}

		/// <summary>
		/// Reads the data from the specified channel.
		/// </summary>
		/// <param name="channel">The channel used to communicate with the chip.</param>
		public override void Read(Channel channel)
		{
			// Also serves 48-bit blocks, which inherit this class.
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
			// A MemoryBlock48 merged here comes back as MemoryBlock64.
			return new MemoryBlock64(MemorySpace, Address, Merge(memoryBlock));
		}
	}
}
