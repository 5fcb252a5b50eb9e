/*
 * Ties each description to its strategy base type TStrategy and, when an attribute is given,
 * copies its version match bytes and builds the platform, device and protocol tuple from it.
 */
namespace CyveZo.Ratatosk.Communication
{
	using System;

	/// <summary>
	/// Description for a communication strategy
	/// </summary>
	internal abstract class CommunicationStrategyDescription<TStrategy> : CommunicationStrategyDescription
		where TStrategy : CommunicationStrategy
	{
		internal CommunicationStrategyDescription(Type type)
			: base(type)
		{
			// StrategyType is the generic base such as BootStrategy, while Type holds the concrete
			// implementing class; Equals compares both.
			this.StrategyType = typeof(TStrategy);
		}

		internal CommunicationStrategyDescription(Type type, ImplementsCommunicationStrategyAttribute attribute)
			: this(type)
		{
			MinorVersion = attribute.MinorVersionMatch;
			TapeOutVersion = attribute.TapeOutVersion;
			Tuple = new PlatformDeviceTuple(attribute.PlatformType, attribute.DeviceType, attribute.Protocol);
		}
	}
}
