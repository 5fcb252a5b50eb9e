namespace CyveZo.Ratatosk.Communication
{
	/// <summary>
	/// Shared by implementations supporting 64bit addresses
	/// </summary>
	public abstract class MemorySpace64Strategy : MemorySpaceStrategy<long>
	{
	}
}
