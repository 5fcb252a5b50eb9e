namespace CyveZo.Ratatosk.Communication
{
	using System.Security.Permissions;

	/// <summary>
	/// Strategy to check hash of current image in device
	/// </summary>
	public abstract class CheckHashStrategy : CommunicationStrategy
	{
		/// <summary>
		/// Checks the device hash to the one calculated from the device content.
		/// </summary>
		/// <param name="side"></param> 
		/// <returns>true if equal</returns>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public abstract bool CheckHash(Side side);
	}
}
