namespace CyveZo.Ratatosk.Communication
{
	/// <summary>
	/// Defines an 8-bit register strategy
	/// </summary>
	public abstract class RegisterSpace8Strategy : RegisterSpaceStrategy<byte>
	{
	}
}
