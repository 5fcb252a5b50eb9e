using System;
using System.Collections.Generic;
using CyveZo.Ratatosk.Communication;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.Ratatosk
{
	///<summary>
	/// <see cref="MemoryBlock48"/> represents a 48bit memory block.
	/// Used to create normal 48 bit memories like Coeff48, "Xram48/Yram48" Memory Spaces, etc
	/// Will be placed in 6-8 bytes alligned memory arrays or registers
	/// Are now presented as long[] instead of byte[][]
	/// </summary>
	public class MemoryBlock48 : MemoryBlock64
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MemoryBlock48"/> class.
		/// </summary>
		/// <param name="memorySpace">The memory space that the block uses.</param>
		/// <param name="address">The start address of the memory block.</param>
		/// <param name="data">The data.</param>
		public MemoryBlock48(MemorySpace memorySpace, int address, long[] data) :
			base(memorySpace, address, data)
		{
		}

		/// <summary>
		/// Splits 48-bit memory block into two 24-bit memories
		/// </summary>
		public override IEnumerable<MemoryBlock> Split()
		{
			// Only Xyram48 holds paired 24-bit words; others yield nothing.
			if (MemorySpace.Name != "Xyram48") 
				yield break;

			var dataXy = (long[])Data;
			var xData = new int[dataXy.Length];
			var yData = new int[dataXy.Length];

			for (int i = 0; i < dataXy.Length; i++)
			{
                var word = BitConverter.GetBytes(dataXy[i]);
                // Bytes 3 to 5 are X and bytes 0 to 2 are Y.
                xData[i] = Convert.ToInt32(word.GetNumber(3, 3));
                yData[i] = Convert.ToInt32(word.GetNumber(0, 3));
			}
			yield return new MemoryBlock24(new MemorySpace("Xram24", 3), Address, xData);
			yield return new MemoryBlock24(new MemorySpace("Yram24", 3), Address, yData);
		}
	}
}
