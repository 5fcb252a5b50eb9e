namespace CyveZo.Ratatosk.Communication
{
	using System;

	/// <summary>
	/// Describes a <see cref="GattCharacteristicStrategy"/> description
	/// </summary>
	internal class GattCharacteristicStrategyDescription : CommunicationStrategyDescription<GattCharacteristicStrategy>
	{
		/// <summary>
		/// Constructor for the <see cref="GattCharacteristicStrategyDescription"/> class
		/// </summary>
		/// <param name="type"></param>
		/// <param name="att"></param>
		public GattCharacteristicStrategyDescription(Type type, ImplementsCommunicationStrategyAttribute att)
			: base(type, att)
		{
			// At most one GATT characteristic strategy per tuple, as for boot and connection
			// strategies.
			CanBeOnlyOnePerTuple = true;
		}
	}
}
