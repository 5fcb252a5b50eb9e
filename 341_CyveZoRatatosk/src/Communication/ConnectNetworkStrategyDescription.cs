namespace CyveZo.Ratatosk.Communication
{
	using System;

	/// <summary>
	/// Describes a <see cref="ConnectNetworkStrategy"/> strategy
	/// </summary>
	internal class ConnectNetworkStrategyDescription : CommunicationStrategyDescription<ConnectNetworkStrategy>
	{
		/// <summary>
		/// Constructor for the <see cref="ConnectNetworkStrategyDescription"/> class
		/// </summary>
		/// <param name="type"></param>
		/// <param name="attribute"></param>
		public ConnectNetworkStrategyDescription(Type type, ImplementsCommunicationStrategyAttribute attribute)
			: base(type, attribute)
		{
		}

		/// <summary>
		/// Constructor for the <see cref="ConnectNetworkStrategyDescription"/> class
		/// </summary>
		/// <param name="type"></param>
		public ConnectNetworkStrategyDescription(Type type)
			: base(type)
		{
		}
	}
}
