namespace CyveZo.Ratatosk.Communication
{
	using System;
	using CyveZo.Ratatosk.Communication.Properties;

	/// <summary>
	/// Used to tag a communication strategy for discovery
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
	public sealed class ImplementsCommunicationStrategyAttribute : Attribute
	{
		/// <summary>
		/// Device type, platform type and protocols become the PlatformDeviceTuple of each
		/// description built from this attribute. A class may carry several attributes, and each
		/// one yields its own description.
		/// </summary>
		readonly Type deviceType;
		readonly Type platformType;
		readonly Protocols protocols;
		string spaceName = String.Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="ImplementsCommunicationStrategyAttribute"/> class.
		/// </summary>
		/// <param name="deviceType">Type of the device.</param>
		/// <param name="platformType">Type of the platform.</param>
		/// <param name="protocols"></param>
		public ImplementsCommunicationStrategyAttribute(Type deviceType, Type platformType, Protocols protocols)
		{
			// Null types are rejected here, so every description built from this attribute has a
			// non-null device and platform type.
			this.deviceType = deviceType ?? throw new ArgumentNullException(nameof(deviceType));
			this.platformType = platformType ?? throw new ArgumentNullException(nameof(platformType));
			this.protocols = protocols;

			TapeOutVersion = 255; //match anything
			MinorVersionMatch = 255; //match anything
		}

		/// <summary>
		/// Gets the type of the device.
		/// </summary>
		/// <value>The type of the device.</value>
		public Type DeviceType
		{
			get { return this.deviceType; }
		}

		/// <summary>
		/// Gets the type of the platform.
		/// </summary>
		/// <value>The type of the platform.</value>
		public Type PlatformType
		{
			get { return this.platformType; }
		}

		/// <summary>
		/// Gets the protocol
		/// </summary>
		/// <value>The protocol.</value>
		public Protocols Protocol
		{
			get { return this.protocols; }
		}

		/// <summary>
		/// Gets or sets the tape out version.
		/// </summary>
		/// <remarks>Indicates that the communication strategy matches only specific tape out versions</remarks>
		public byte TapeOutVersion { get; set; }

		/// <summary>
		/// Gets or sets the minor version match.
		/// </summary>
		/// <remarks>Indicates that the communication strategy matches only specific minor versions</remarks>
		public byte MinorVersionMatch { get; set; }

		/// <summary>
		/// Gets or sets the name of the space.
		/// </summary>
		/// <remarks>Some strategies have multiple name spaces and this specifies the name space of this strategy</remarks>
		/// <value>The name of the space.</value>
		public string SpaceName
		{
			get { return this.spaceName; }
			// Null is stored as empty, so the descriptions that require a space name only need to
			// test for empty.
			set { this.spaceName = value ?? string.Empty; }
		}

	}
}
