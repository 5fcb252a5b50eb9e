namespace CyveZo.Ratatosk.Communication
{
	/// <summary>
	/// This is the base class for a register space strategy
	/// </summary>
	public abstract class RegisterSpaceStrategy : CommunicationStrategy
	{
	}
}
