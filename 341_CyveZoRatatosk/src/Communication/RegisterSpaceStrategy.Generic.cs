namespace CyveZo.Ratatosk.Communication
{
	using System;
	using System.Security.Permissions;

	/// <summary>
	/// This is the base class for a register space strategy
	/// </summary>
	public abstract class RegisterSpaceStrategy<T> : RegisterSpaceStrategy where T : struct
	{
		/// <summary>
		/// Called when one wants to read the register
		/// </summary>
		/// <param name="side"></param>
		/// <param name="address"></param>
		/// <returns></returns>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public abstract T Read(Side side, int address);

		/// <summary>
		/// Called when one wants to write the register
		/// </summary>
		/// <param name="side"></param>
		/// <param name="address"></param>
		/// <param name="value"></param>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public abstract void Write(Side side, int address, T value);

		/// <summary>
		/// Ctor for the <see cref="RegisterSpaceStrategy{T}"/> class.
		/// </summary>
		protected RegisterSpaceStrategy()
		{
			// Same rule as memory strategies: only byte, short, int or long pass. Any other value
			// type compiles but fails when the derived strategy is constructed.
			if (typeof(T) != typeof(byte) && typeof(T) != typeof(short) && typeof(T) != typeof(int) && typeof(T) != typeof(long))
			{
				throw new ArgumentException(string.Format("{0} does not support {1}", typeof(RegisterSpaceStrategy).Name, typeof(T)));
			}
		}
	}
}
