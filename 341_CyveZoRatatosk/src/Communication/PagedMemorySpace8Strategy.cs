namespace CyveZo.Ratatosk.Communication
{
	/// <summary>
	/// Shared by implementation supporting 8bit addresses with a pages.<br />
	/// Used when reading and writing to memory is required to be executed with pages.
	/// </summary>
	public abstract class PagedMemorySpace8Strategy : MemorySpace8Strategy
	{
		/// <summary>
		/// Writes the data to the device, the data will be one page
		/// </summary>
		/// <param name="side"></param>
		/// <param name="address"></param>
		/// <param name="data"></param>
		public abstract void WriteFullPage(Side side, int address, byte[] data);
	}
}
