namespace CyveZo.Ratatosk.Communication
{
	/// <summary>
	/// Shared by implementations supporting 8bit addresses
	/// </summary>
	public abstract class MemorySpace8Strategy : MemorySpaceStrategy<byte>
	{
	}
}
