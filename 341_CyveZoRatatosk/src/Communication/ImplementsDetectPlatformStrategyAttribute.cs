namespace CyveZo.Ratatosk.Communication
{
	using System;

	/// <summary>
	/// This class is used to indicate that a Detect Platform Strategy can be used to detect a platform
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
	public sealed class ImplementsDetectPlatformStrategyAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ImplementsDetectPlatformStrategyAttribute"/> class.
		/// </summary>
		/// <param name="deviceType">Type of the device.</param>
		/// <param name="sequence">The sequence.</param>
		public ImplementsDetectPlatformStrategyAttribute(Type deviceType, int sequence)
		{
			// Sequence becomes DetectStrategyDescription.Priority, and the device type becomes the
			// tuple device with no platform involved.
			this.DeviceType = deviceType ?? throw new ArgumentNullException("deviceType");
			this.Sequence = sequence;
		}

		/// <summary>
		/// Gets the type of the device.
		/// </summary>
		/// <value>The type of the device.</value>
		public Type DeviceType { get; }

		/// <summary>
		/// Gets the sequence.
		/// </summary>
		/// <value>The sequence.</value>
		public int Sequence { get; }


	}
}
