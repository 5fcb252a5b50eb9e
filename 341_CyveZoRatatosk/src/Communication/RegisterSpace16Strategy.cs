namespace CyveZo.Ratatosk.Communication
{
	/// <summary>
	/// Defines a Register 16 bit strategy
	/// </summary>
	public abstract class RegisterSpace16Strategy : RegisterSpaceStrategy<short>
	{
	}
}
