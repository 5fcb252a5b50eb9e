using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk
{
	///<summary>
	/// <see cref="MemoryBlock32"/> represents a 32-bit memory block 
	/// Used to create the different Xram, Yram Memory Spaces aswell as the normal 
	/// Coeff, XpAhb, Ctrl, Scratch, Program, etc "MemorySpaces".
	/// </summary>
	public class MemoryBlock32 : MemoryBlock<Int32>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MemoryBlock32"/> class.
		/// </summary>
		/// <param name="memorySpace">The memory space that the block uses.</param>
		/// <param name="address">The start address of the memory block.</param>
		/// <param name="data">The data.</param>
		public MemoryBlock32(MemorySpace memorySpace, int address, int[] data) : 
			base(memorySpace, address, data)
		{
		}

		/// <summary>
		/// Reads the data from the specified channel.
		/// </summary>
		/// <param name="channel">The channel used to communicate with the chip.</param>
		public override void Read(Channel channel)
		{
			// Also serves 24-bit blocks, which inherit this class.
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
			// A MemoryBlock24 merged here comes back as MemoryBlock32.
			return new MemoryBlock32(MemorySpace, Address, Merge(memoryBlock));
		}

		/// <summary>
		/// Splits 32-bit memory block into two 16-bit memories
		/// </summary>
		public override IEnumerable<MemoryBlock> Split()
		{
			// Only the Xyram space holds paired words; others yield nothing.
			if (MemorySpace.Name != "Xyram") 
				yield break;

			var dataXy = (int[])Data;
			var xData = new short[dataXy.Length];
			var yData = new short[dataXy.Length];

			for (int i = 0; i < dataXy.Length; i++)
			{
				// Little endian
				var word = BitConverter.GetBytes(dataXy[i]);
				// The upper 16 bits are X and the lower 16 bits Y.
				xData[i] = BitConverter.ToInt16(word, 2);
				yData[i] = BitConverter.ToInt16(word, 0);
			}
			yield return new MemoryBlock16(new MemorySpace("Xram", 2), Address, xData);
			yield return new MemoryBlock16(new MemorySpace("Yram", 2), Address, yData);
		}
	}
}
