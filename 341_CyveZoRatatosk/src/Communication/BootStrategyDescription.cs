namespace CyveZo.Ratatosk.Communication
{
	using System;

	/// <summary>
	/// Describes a boot communication strategy
	/// </summary>
	internal class BootStrategyDescription : CommunicationStrategyDescription<BootStrategy>
	{
		/// <summary>
		/// Constructor for the BootStrategyDescription class
		/// </summary>
		/// <param name="type"></param>
		/// <param name="attribute"></param>
		public BootStrategyDescription(Type type, ImplementsCommunicationStrategyAttribute attribute)
			: base(type, attribute)
		{
			// At most one boot strategy may serve a platform/device/protocol tuple. The flag also
			// takes part in Equals and GetHashCode.
			CanBeOnlyOnePerTuple = true;
		}
	}
}
