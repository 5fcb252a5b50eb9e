namespace CyveZo.Ratatosk.Communication
{
	/// <summary>
	/// Shared by implementations supporting 32bit addresses
	/// </summary>
	public abstract class MemorySpace32Strategy : MemorySpaceStrategy<int>
	{
	}
}
