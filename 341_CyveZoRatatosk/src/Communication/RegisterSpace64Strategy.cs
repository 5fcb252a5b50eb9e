namespace CyveZo.Ratatosk.Communication
{
	/// <summary>
	/// Defines a Register 64 bit strategy
	/// </summary>
	public abstract class RegisterSpace64Strategy : RegisterSpaceStrategy<long>
	{
	}
}
