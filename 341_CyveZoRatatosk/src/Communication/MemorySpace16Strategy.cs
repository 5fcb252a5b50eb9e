namespace CyveZo.Ratatosk.Communication
{
	/// <summary>
	/// Shared by implementations supporting 16bit addresses
	/// </summary>
	public abstract class MemorySpace16Strategy : MemorySpaceStrategy<short>
	{
	}
}
