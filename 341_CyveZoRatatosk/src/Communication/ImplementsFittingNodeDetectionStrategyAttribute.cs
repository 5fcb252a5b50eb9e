namespace CyveZo.Ratatosk.Communication
{
    using System;
    using Strategies.HiCommandingService;

    /// <summary>
    /// Offers specialized communication specific constraint for a platform.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class ImplementsFittingNodeDetectionStrategyAttribute : Attribute
    {

		/// <summary>
		/// Initializes a new instance of the <see cref="ImplementsFittingNodeDetectionStrategyAttribute"/> class.
		/// </summary>
		/// <param name="protocol">The communication protocols supported for exact communication device and platform detection.</param>
		public ImplementsFittingNodeDetectionStrategyAttribute(Protocols protocol)
        {
        	// These protocols become the tuple protocols of the description. This attribute
        	// carries no version filter.
        	this.SupportedProtocols = protocol;
			// Defaults to the base types, so an attribute that sets neither property still yields
			// a tuple naming concrete device and platform types. Set the properties to narrow the
			// match.
			this.CommunicationDeviceType = typeof(CommunicationDevice);
	        this.PlatformType = typeof(Platform);
        }

		/// <summary>
		/// Gets the communication protocols supported for communication device and platform detection.
		/// </summary>
		public Protocols SupportedProtocols { get; }

		/// <summary>
		/// The type of <see cref="CommunicationDevice" /> to use for this strategy. If null <see cref="CommunicationDevice"/> should be assumed.
		/// </summary>
		public Type CommunicationDeviceType { get; set; }

        /// <summary>
        /// The type of <see cref="Platform"/> to use for this strategy. If null <see cref="Platform" /> should be assumed.
        /// </summary>
        public Type PlatformType { get; set; }
    }

}
