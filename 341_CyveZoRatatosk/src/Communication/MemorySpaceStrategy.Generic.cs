namespace CyveZo.Ratatosk.Communication
{
	using System;
	using System.Security.Permissions;

	/// <summary>
	/// This is the base class for a memory strategy
	/// </summary>
	/// <remarks>
	/// Note that Data is always divided into bytes and LSB is the first byte.
	/// </remarks>
	public abstract class MemorySpaceStrategy<T> : MemorySpaceStrategy where T : struct
	{
		/// <summary>
		/// Called when one wants to read from the memory
		/// </summary>
		/// <param name="side"></param>
		/// <param name="address"></param>
		/// <param name="array"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public abstract void Read(Side side, int address, T[] array, int offset, int count);

		/// <summary>
		/// Called when one wants to write to the memory
		/// </summary>
		/// <param name="side"></param>
		/// <param name="address"></param>
		/// <param name="array"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public abstract void Write(Side side, int address, T[] array, int offset, int count);

		/// <summary>
		/// Ctor for the <see cref="MemorySpaceStrategy{T}"/> class.
		/// </summary>
		protected MemorySpaceStrategy()
		{
			// The struct constraint alone admits any value type, so only these four element types
			// are allowed. A ushort or custom struct compiles but throws from every derived
			// constructor. When created through Activator, the ArgumentException arrives wrapped
			// in a TargetInvocationException.
			if (typeof(T) != typeof(byte) && typeof(T) != typeof(short) && typeof(T) != typeof(int) && typeof(T) != typeof(long))
			{
				throw new ArgumentException(string.Format("{0} does not support {1}", typeof(MemorySpaceStrategy).Name, typeof(T)));
			}
		}
	}

}
