namespace CyveZo.Ratatosk.Communication
{
	using System.Security.Permissions;

	/// <summary>
	/// Defines that a platform can execute from an address
	/// </summary>
	public abstract class ExecuteFromAddressStrategy : CommunicationStrategy
	{
		/// <summary>
		/// Executes the device from an address
		/// </summary>
		/// <param name="side"></param>
		/// <param name="address"></param>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public abstract void ExecuteFromAddress(Side side, int address);
	}
}
