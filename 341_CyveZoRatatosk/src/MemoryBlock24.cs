using System;

namespace CyveZo.Ratatosk
{
	///<summary>
	/// <see cref="MemoryBlock24"/> represents a 24-bit memory block.
	/// Use to to deal with the different Xram, Yram and "Xram24/Yram24" Memory Spaces
	/// To be placed (3 bytes) in a 3-4 bytes alligned array or register 4 bytes alligned
	///</summary>
	public class MemoryBlock24 : MemoryBlock32
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MemoryBlock24"/> class.
		/// </summary>
		/// <param name="memorySpace">The memory space that the block uses.</param>
		/// <param name="address">The start address of the memory block.</param>
		/// <param name="data">The data.</param>
		public MemoryBlock24(MemorySpace memorySpace, int address, int[] data) :
			base(memorySpace, address, data)
		{
		}
	}
}
