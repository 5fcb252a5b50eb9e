namespace CyveZo.Ratatosk.Communication
{
	using System;

	/// <summary>
	/// Defines a Platform and FittingNode detection strategy
	/// </summary>
	internal class FittingNodeDetectionStrategyDescription : CommunicationStrategyDescription<FittingNodeDetectionStrategy>
	{
		/// <summary>
		/// Constructor for the FittingNodeDetectionStrategyDescription class
		/// </summary>
		/// <param name="type"></param>
		/// <param name="attribute"></param>
		public FittingNodeDetectionStrategyDescription(Type type, ImplementsFittingNodeDetectionStrategyAttribute attribute)
			: base(type)
		{
			// Platform and device types come from the attribute, defaulting to the base types.
			// Several strategies may share a tuple, since the one-per-tuple flag stays false.
			Tuple = new PlatformDeviceTuple(attribute.PlatformType, attribute.CommunicationDeviceType, attribute.SupportedProtocols);
		}
	}
}
