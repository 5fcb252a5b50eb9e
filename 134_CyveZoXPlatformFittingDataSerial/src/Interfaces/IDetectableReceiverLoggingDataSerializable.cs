namespace CyveZo.XPlatform.FittingDataSerializable.Interfaces
{
    /// <summary>
    /// Data related to detectable receivers and a fitting error that occurred
    /// </summary>
    public interface IDetectableReceiverLoggingDataSerializable
    {
        /// <summary>
        /// Mie blending factor for the other side.
        /// </summary>
        public string MieBlendingFactorOther { get; set; }

        /// <summary>
        /// Mie blending factor for the own side.
        /// </summary>
        public string MieBlendingFactorOwn { get; set; }

        /// <summary>
        /// Any warnings associated with the calculation of the blending factor, for example, Mie feature NOT_ORIG_MOULD.
        /// </summary>
        public string MieWarning { get; set; }
    }
}
