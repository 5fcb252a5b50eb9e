namespace CyveZo.Ratatosk.Communication
{
	using System;

	/// <summary>
	/// Defines a Detect strategy description
	/// </summary>
	internal class DetectStrategyDescription : CommunicationStrategyDescription<DetectPlatformStrategy>
	{
		/// <summary>
		/// Gets the attached priority
		/// </summary>
		internal int Priority { get; private set; }

		/// <summary>
		/// Constructor for the DetectStrategyDescription class
		/// </summary>
		/// <param name="type"></param>
		/// <param name="attribute"></param>
		public DetectStrategyDescription(Type type, ImplementsDetectPlatformStrategyAttribute attribute)
			: base(type)
		{
			// Only the priority and the tuple device come from the attribute. No
			// ImplementsCommunicationStrategyAttribute is read for detection strategies.
			Priority = attribute.Sequence;
			// Don't care about platform here.... and the architecture will always be our "own" architecture
			Tuple = new PlatformDeviceTuple(null, attribute.DeviceType, Protocols.DetectionDefaultDetectionProtocols);
		}
	}
}
