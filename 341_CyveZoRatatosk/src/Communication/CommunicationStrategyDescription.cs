namespace CyveZo.Ratatosk.Communication
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Strategies.Description;
	using Strategies.HiCommandingService;

	/// <summary>
	/// Strategy descriptions
	/// </summary>
	internal abstract class CommunicationStrategyDescription
	{
		/// <summary>
		/// Constructor for the CommunicationStrategyDescription
		/// </summary>
		/// <param name="type"></param>
		protected CommunicationStrategyDescription(Type type)
		{
			Type = type;
		}

		/// <summary>
		/// Iterator method: the missing-attribute exceptions are raised only when the result is
		/// enumerated, not when this is called.
		/// </summary>
		internal static IEnumerable<CommunicationStrategyDescription> CreateDescriptions(Type type)
		{
			// Order matters. Detection and commanding strategies carry their own attribute kinds
			// and are handled first. Any other type must carry
			// ImplementsCommunicationStrategyAttribute.
			if (type.IsSubclassOf(typeof(DetectPlatformStrategy)))
			{
				// The inherit flag is false, so attributes on a base class are not seen. Each
				// concrete strategy must carry its own.
				var attributes = type.GetCustomAttributes(typeof(ImplementsDetectPlatformStrategyAttribute), false) as ImplementsDetectPlatformStrategyAttribute[];
				if (attributes.Length == 0)
				{
					throw new CommunicationTypeException("Missing attributes on class {0}.", type);
				}
				foreach (var att in attributes)
				{
					yield return new DetectStrategyDescription(type, att);
				}
			}
			else if (type.IsSubclassOf(typeof(FittingNodeDetectionStrategy)))
			{
				var attributes = type.GetCustomAttributes(typeof(ImplementsFittingNodeDetectionStrategyAttribute), false) as ImplementsFittingNodeDetectionStrategyAttribute[];
				if (attributes.Length == 0)
				{
					throw new CommunicationTypeException("Missing attributes on class {0}.", type);
				}
				foreach (var att in attributes)
				{
					yield return new FittingNodeDetectionStrategyDescription(type, att);
				}
			}
            else if (type.IsSubclassOf(typeof(HiCommandingServiceStrategy)))
            {
	            var attributes = type.GetCustomAttributes(typeof(ImplementsCommunicationStrategyAttribute), false) as ImplementsCommunicationStrategyAttribute[];
	            if (attributes.Length == 0)
	            {
		            throw new CommunicationTypeException("Missing attributes on class {0}.", type);
	            }
	            foreach (var att in attributes)
	            {
		            yield return new HiCommandingServiceStrategyDescription(type, att);
	            }
            }
            else
			{
				var attributes = type.GetCustomAttributes(typeof(ImplementsCommunicationStrategyAttribute), false) as ImplementsCommunicationStrategyAttribute[];
				if (attributes.Length == 0)
				{
					throw new CommunicationTypeException("Missing attributes on class {0}.", type);
				}
				foreach (var att in attributes)
				{
					yield return CreateDescription(type, att);
				}
			}
		}

		/// <summary>
		/// Maps the base strategy kind to its description. IsSubclassOf excludes the kind itself,
		/// so only derived types match, and an unmatched type throws.
		/// </summary>
		private static CommunicationStrategyDescription CreateDescription(Type type, ImplementsCommunicationStrategyAttribute att)
		{
			if (type.IsSubclassOf(typeof(BootStrategy)))
			{
				return new BootStrategyDescription(type, att);
			}
			if (type.IsSubclassOf(typeof(ConnectionStrategy)))
			{
				return new ConnectionStrategyDescription(type, att);
			}
			if (type.IsSubclassOf(typeof(MemorySpaceStrategy)))
			{
				return new MemorySpaceStrategyDescription(type, att);
			}
			if (type.IsSubclassOf(typeof(ExecuteFromAddressStrategy)))
			{
				return new ExecuteStrategyDescription(type, att);
			}
			if (type.IsSubclassOf(typeof(RegisterSpaceStrategy)))
			{
				return new RegisterSpaceStrategyDescription(type, att);
			}
			if (type.IsSubclassOf(typeof(CheckHashStrategy)))
			{
				return new CheckHashStrategyDescription(type, att);
			}
			if (type.IsSubclassOf(typeof(ConnectNetworkStrategy)))
			{
				return new ConnectNetworkStrategyDescription(type, att);
			}
			if (type.IsSubclassOf(typeof(GattCharacteristicStrategy)))
			{
				return new GattCharacteristicStrategyDescription(type, att);
			}
			if (type.IsSubclassOf(typeof(HiCommandingServiceStrategyDescription)))
			{
				return new HiCommandingServiceStrategyDescription(type, att);
			}
			throw new CommunicationTypeException("Unknown strategy type {0}.", type);
		}

		/// <summary>
		/// Creates a strategy instance
		/// </summary>
		/// <param name="device"></param>
		internal virtual CommunicationStrategy CreateStrategyInstance(CommunicationDevice device)
		{
			// Requires a public constructor taking only the device, otherwise Activator throws
			// MissingMethodException. A type not derived from CommunicationStrategy yields null
			// through the as-cast.
			return Activator.CreateInstance(this.Type, new object[]
				{
					device
				}) as CommunicationStrategy;
		}

		/// <summary>
		/// Creates a strategy instance and provides a platform for the created strategy
		/// </summary>
		internal virtual CommunicationStrategy CreateStrategyInstance(CommunicationDevice device, Platform platform)
		{
			// Any public two-parameter constructor selects the (device, platform) call. Otherwise
			// the platform is dropped and a one-parameter constructor must exist.
			return this.Type.GetConstructors().Any(c => c.GetParameters().Length == 2)
				       ? Activator.CreateInstance(this.Type, new object[]
					       {
						       device, platform
					       }) as CommunicationStrategy
				       : Activator.CreateInstance(this.Type, new object[]
					       {
						       device
					       }) as CommunicationStrategy;
		}

		/// <summary>
		/// Gets the strategy type for this strategy
		/// </summary>
		public Type StrategyType { get; protected set; }

		/// <summary>
		/// Gets or sets the tape out version.
		/// </summary>
		/// <value>The tape out version.</value>
		public byte TapeOutVersion { get; protected set; }
		/// <summary>
		/// Gets or sets the minor version.
		/// </summary>
		/// <value>The minor version.</value>
		public byte MinorVersion { get; protected set; }
		/// <summary>
		/// Gets the tuple this strategy applies to
		/// </summary>
		public PlatformDeviceTuple Tuple { get; protected set; }
		/// <summary>
		/// Gets a value indicating whether only one can be used pr. tuple
		/// </summary>
		public bool CanBeOnlyOnePerTuple { get; protected set; }

		/// <summary>
		/// Gets the type implementing this communication strategy
		/// </summary>
		public Type Type { get; protected set; }

		/// <summary>
		/// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
		{
			// Equality covers strategy kind, both version filters, implementing type and the
			// one-per-tuple flag. Tuple does not take part.
			var other = obj as CommunicationStrategyDescription;
			if (other == null)
			{
				return false;
			}
			return other.StrategyType == StrategyType
				&& other.TapeOutVersion == TapeOutVersion
				&& other.MinorVersion == MinorVersion
				&& other.Type == Type
				&& other.CanBeOnlyOnePerTuple == CanBeOnlyOnePerTuple;
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>
		/// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
		/// </returns>
		public override int GetHashCode()
		{
			// Hashes exactly the members Equals compares, so equal descriptions always hash alike.
			return HashUtility.CombineHashValues(Type.GetHashCode(), StrategyType.GetHashCode(), TapeOutVersion.GetHashCode(), MinorVersion.GetHashCode(), CanBeOnlyOnePerTuple.GetHashCode());
		}

	}
}
