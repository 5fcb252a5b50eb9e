namespace CyveZo.Ratatosk.Communication
{
	/// <summary>
	/// Shared by implementations supporting 24bit addresses
	/// </summary>
	public abstract class MemorySpace24Strategy : MemorySpaceStrategy<int>
	{
	}
}
