namespace CyveZo.Ratatosk.Communication
{
	/// <summary>
	/// Shared by implementations supporting 48bit addresses
	/// </summary>
	public abstract class MemorySpace48Strategy : MemorySpaceStrategy<long>
	{
	}
}
