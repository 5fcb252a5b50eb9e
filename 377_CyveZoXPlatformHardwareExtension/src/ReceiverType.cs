namespace CyveZo.XPlatform.HardwareExtensions
{
    /// <summary>
    /// Defines the REM product family and variant compatible with the HI device
    /// </summary>
    public enum ReceiverType : byte
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 0xFF,

		/// <summary>
		/// Receiver-In-Ear Receiver
		/// </summary>
		RIE = 0,

		/// <summary>
		/// Variable Receiver-In-Ear Receiver
		/// </summary>
		VRIE = 2,

		/// <summary>
		/// Micro-Receiver-In-Ear Receiver
		/// </summary>
		MIE = 3,

		/// <summary>
		/// Mainstream Receiver-In-Ear Receiver
		/// </summary>
		MaRIE = 5,

		/// <summary>
		/// Mainstream Variable Receiver-In-Ear Receiver
		/// </summary>
		MaVRIE = 7,
      
        /// <summary>
        /// AoCC Receiver
        /// </summary>
        AoCC = 8,
        /// <summary>
        /// Constant-age receiver
        /// </summary>
        ConstantAge = 9,
        TwinFlex = 10,
        Baha = 11,
        UniversalPower = 12,
        CIC = 13
    }
}
