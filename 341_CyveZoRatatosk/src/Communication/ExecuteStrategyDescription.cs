namespace CyveZo.Ratatosk.Communication
{
	using System;

	/// <summary>
	/// Describes an <see cref="ExecuteFromAddressStrategy"/> strategy
	/// </summary>
	internal class ExecuteStrategyDescription : CommunicationStrategyDescription<ExecuteFromAddressStrategy>
	{
		/// <summary>
		/// Constructor for the <see cref="ExecuteStrategyDescription"/> class.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="attribute"></param>
		public ExecuteStrategyDescription(Type type, ImplementsCommunicationStrategyAttribute attribute)
			: base(type, attribute)
		{
			// At most one execute-from-address strategy per platform/device/protocol tuple, and
			// the flag is part of equality.
			CanBeOnlyOnePerTuple = true;
		}
	}
}
