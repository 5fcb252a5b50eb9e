namespace CyveZo.Ratatosk.Communication
{
	/// <summary>
	/// Defines a register 32 bit strategy
	/// </summary>
	public abstract class RegisterSpace32Strategy : RegisterSpaceStrategy<int>
	{
	}
}
