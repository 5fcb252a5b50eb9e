using System;
using CyveZo.Ratatosk.Communication.Properties;

namespace CyveZo.Ratatosk
{
	/// <summary>
	/// typed version of MemoryBlock 
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public abstract class MemoryBlock<T> : MemoryBlock where T : struct
	{
		private T[] referencedData;

		/// <summary>
		/// Initializes a new instance of the <see cref="MemoryBlock{T}"/> class.
		/// </summary>
		/// <param name="memorySpace">The memory space that the block uses.</param>
		/// <param name="address">The start address of the memory block.</param>
		/// <param name="data"></param>
		protected MemoryBlock(MemorySpace memorySpace, int address, T[] data)
			: base(memorySpace, address)
		{
			if (data != null)
			{
				// Keeps a copy for reading and writing and remembers the caller's array so SetData
				// can copy results back.
				TypedData = new T[data.Length];
				Array.Copy(data, TypedData, TypedData.Length);
				referencedData = data;
			}
			else
			{
				// A null array gives an empty block with nothing to copy back to.
				TypedData = new T[] { };
				referencedData = null;
			}
		}

		/// <summary>
		/// Gets or sets the data array.
		/// </summary>
		/// <value>
		/// The data.
		/// </value>
		public override Array Data
		{
			get { return TypedData; }
			set
			{
				// Copies only TypedData.Length items; a shorter value throws, and a longer value
				// is cut off.
				Array.Copy(value, TypedData, TypedData.Length);
				referencedData = (T[])value;
			}
		}

		/// <summary>
		/// Gets or sets the data.
		/// </summary>
		/// <value>
		/// The data.
		/// </value>
		protected T[] TypedData { get; set; }

		/// <summary>
		/// Merges the typed version of data
		/// </summary>
		/// <param name="memoryBlock">The memory block.</param>
		/// <returns></returns>
		protected T[] Merge(MemoryBlock memoryBlock)
		{
			if (memoryBlock == null)
			{
				throw new ArgumentNullException("memoryBlock");
			}

			// Spaces must be the same instance.
			if (MemorySpace != memoryBlock.MemorySpace)
			{
				throw new ArgumentException(Resources.MemoryBlocksHaveDifferentMemorySpaces, "memoryBlock");
			}

			// The second block must start right after the last word of this one.
			if ((Address + Data.Length) != memoryBlock.Address)
			{
				throw new ArgumentException(Resources.MemoryBlocksNotConsecutive, "memoryBlock");
			}

			var result = new T[Data.Length + memoryBlock.Data.Length];
			Array.Copy(Data, result, Data.Length);
			Array.Copy(memoryBlock.Data, 0, result, Data.Length, memoryBlock.Data.Length);
			return result;
		}

		/// <summary>
		/// Make way to update the source pointer
		/// </summary>
		protected internal void SetData()
		{
			// Changes the source array, not just this block.
			if (referencedData != null)
			{
				TypedData.CopyTo(referencedData, 0);
			}
		}
	}
}
