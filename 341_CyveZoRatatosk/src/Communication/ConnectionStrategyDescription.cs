namespace CyveZo.Ratatosk.Communication
{
	using System;

	/// <summary>
	/// Describes a <see cref="ConnectionStrategy"/> strategy
	/// </summary>
	internal class ConnectionStrategyDescription : CommunicationStrategyDescription<ConnectionStrategy>
	{
		/// <summary>
		/// Constructor for the ConnectionStrategyDescription class
		/// </summary>
		/// <param name="type"></param>
		/// <param name="attribute"></param>
		public ConnectionStrategyDescription(Type type, ImplementsCommunicationStrategyAttribute attribute)
			: base(type, attribute)
		{
			// Only one connection strategy is allowed per platform/device/protocol tuple.
			CanBeOnlyOnePerTuple = true;
		}
	}
}
