namespace CyveZo.Ratatosk.Communication
{
	/// <summary>
	/// This is the base class for a strategy for formalizing other node addresses
	/// </summary>
	public abstract class ConnectNetworkStrategy : CommunicationStrategy
	{
		/// <summary>
		/// Triggered when <see cref="Channel.SetOtherNetworkAddress"/> method is called.
		/// </summary>
		/// <param name="side"></param>
		/// <param name="otherAddress"></param>
		public abstract void SetOtherNetworkAddress(Side side, FittingNetworkAddress otherAddress);

		/// <summary>
		/// This method should be used to check of whether this node is connected to others in a system
		/// </summary>
		/// <param name="side"></param>
		/// <returns><see langword="True" /> if connected</returns>
		public abstract bool PollNetworkStatus(Side side);
	}
}
