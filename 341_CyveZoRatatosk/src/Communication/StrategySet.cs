namespace CyveZo.Ratatosk.Communication
{
	using System;
	using System.Collections.Generic;
	using Strategies.HiCommandingService;

	/// <summary>
	/// Represents a set of strategies to be used when communicating.
	/// </summary>
	public class StrategySet
	{
		/// <summary>
		/// Keyed by space name using the default ordinal, case-sensitive string comparison. The
		/// getters below throw rather than return null for a missing name.
		/// </summary>
		private readonly Dictionary<string, MemorySpaceStrategy> memorySpaceStrategies = new Dictionary<string, MemorySpaceStrategy>();
		private readonly Dictionary<string, RegisterSpaceStrategy> registerSpaceStrategies = new Dictionary<string, RegisterSpaceStrategy>();
		private readonly Dictionary<string, CheckHashStrategy> checkHashStrategies = new Dictionary<string, CheckHashStrategy>();

        /// <summary>
        /// Gets the <see cref="BootStrategy"/> set for the channel
		/// </summary>
        public BootStrategy BootStrategy { get; internal set; }

		/// <summary>
		/// Gets the <see cref="ConnectionStrategy"/> set for the channel.
		/// </summary>
		public ConnectionStrategy ConnectionStrategy { get; internal set; }

		/// <summary>
		/// Gets the <see cref="ExecuteFromAddressStrategy"/> set for the channel
		/// </summary>
		public ExecuteFromAddressStrategy ExecuteFromAddressStrategy { get; internal set; }

		/// <summary>
		/// Gets the <see cref="ConnectNetworkStrategy"/> set for the channel
		/// </summary>
		public ConnectNetworkStrategy ConnectNetworkStrategy { get; internal set; }

		/// <summary>
		/// Gets the <see cref="FittingNodeDetectionStrategy"/> set for the channel
		/// </summary>
		public FittingNodeDetectionStrategy FittingNodeDetectionStrategy { get; internal set; }

        /// <summary>
        /// Gets the <see cref="HiCommandingServiceStrategy"/> set for the channel
        /// </summary>
        public HiCommandingServiceStrategy HiCommandingServiceStrategy { get; internal set; }

		/// <summary>
		/// Gets the <see cref="MemorySpaceStrategy"/> set for the channel.
		/// </summary>
		public Dictionary<string, MemorySpaceStrategy> MemorySpaceStrategies => this.memorySpaceStrategies;

		/// <summary>
		/// Gets the <see cref="RegisterSpaceStrategy"/> set for the channel.
		/// </summary>
		public Dictionary<string, RegisterSpaceStrategy> RegisterSpaceStrategies => this.registerSpaceStrategies;

		/// <summary>
		/// Gets the <see cref="CheckHashStrategy"/> set for the channel.
		/// </summary>
		public Dictionary<string, CheckHashStrategy> CheckHashStrategies => this.checkHashStrategies;

		/// <summary>
		/// Contains the <see cref="GattCharacteristicStrategy"/> set for the channel
		/// </summary>
		public GattCharacteristicStrategy BleStrategy { get; internal set; }

		/// <summary>
		/// Matches T by exact type, not assignability. Asking for a concrete subclass throws
		/// NotImplementedException even if the stored strategy is of that type, while an unset slot
		/// throws CommunicationTypeException.
		/// </summary>
		internal T GetStrategy<T>() where T : CommunicationStrategy
		{
			T result;
			if (typeof(T) == typeof(ConnectionStrategy))
			{
				result = this.ConnectionStrategy as T;
			}
			else if (typeof(T) == typeof(ConnectNetworkStrategy))
			{
				result = this.ConnectNetworkStrategy as T;
			}
			else if (typeof(T) == typeof(GattCharacteristicStrategy))
			{
				result = this.BleStrategy as T;
			}
			else if (typeof(T) == typeof(BootStrategy))
			{
				result = this.BootStrategy as T;
			}
			else if (typeof(T) == typeof(ExecuteFromAddressStrategy))
			{
				result = this.ExecuteFromAddressStrategy as T;
			}
			else if (typeof(T) == typeof(FittingNodeDetectionStrategy))
			{
				result = this.FittingNodeDetectionStrategy as T;
            }
            else if (typeof(T) == typeof(HiCommandingServiceStrategy))
			{
				result = HiCommandingServiceStrategy as T;
            }
			else
			{
				throw new NotImplementedException("Strategy not supported in Channel: " + typeof(T).Name);
			}
			// Separates "this platform lacks the strategy" from the unknown-type case above.
			if (result == null)
			{
				throw new CommunicationTypeException("This platform does not support this operation.");
			}
			return result;
		}

		/// <summary>
		/// A missing name throws InvalidOperationException. A stored strategy of another kind, such
		/// as an 8-bit space requested as MemorySpace16Strategy, throws CommunicationTypeException.
		/// A null name throws from the dictionary lookup.
		/// </summary>
		internal T GetMemorySpaceStrategy<T>(string memorySpace) where T : MemorySpaceStrategy
		{
			MemorySpaceStrategy strategy;
			if (!MemorySpaceStrategies.TryGetValue(memorySpace, out strategy))
			{
				throw new InvalidOperationException("Strategy for memory space '" + memorySpace + "' not found");
			}
			var tstrategy = (strategy as T);
			if (tstrategy == null)
			{
				throw new CommunicationTypeException("Cannot perform communication. No communication strategy" +
				                                     " has been defined for the desired operation ({0} : {1})", memorySpace, typeof(T).Name);
			}
			return tstrategy;
		}

		internal T GetRegisterSpaceStrategy<T>(string registerSpace) where T : RegisterSpaceStrategy
		{
			RegisterSpaceStrategy strategy;
			if (!RegisterSpaceStrategies.TryGetValue(registerSpace, out strategy))
			{
				throw new InvalidOperationException("Strategy for register space '" + registerSpace + "' not found");
			}
			var tstrategy = (strategy as T);
			if (tstrategy == null)
			{
				throw new CommunicationTypeException("Cannot perform communication. No communication strategy " +
				                                     "has been defined for the desired operation ({0} : {1})", registerSpace, typeof(T).Name);
			}
			return tstrategy;
		}

		/// <summary>
		/// Unlike the memory and register lookups, the result is returned without a type check.
		/// </summary>
		internal CheckHashStrategy GetCheckHashStrategy(string memorySpace)
		{
			CheckHashStrategy result;
			if (!CheckHashStrategies.TryGetValue(memorySpace, out result))
			{
				throw new InvalidOperationException("Checking hash is not supported by " + memorySpace);
			}
			return result;
		}

		/// <summary>
		/// Any exception from GetStrategy, including the unknown-type case, is reported as false.
		/// </summary>
		internal bool IsStrategySupported<T>() where T : CommunicationStrategy
		{
			try
			{
				GetStrategy<T>();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
