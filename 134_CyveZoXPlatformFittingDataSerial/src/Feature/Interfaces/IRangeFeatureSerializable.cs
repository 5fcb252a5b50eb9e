namespace CyveZo.XPlatform.FittingDataSerializable.Feature.Interfaces
{
    /// <summary>
    /// Common implementations for classes with a minimum, maximum and step size, e.g. volume and hearing profile accuracy.
    /// </summary>
    public interface IRangeFeatureSerializable : IFeatureSerializable
    {
        /// <summary>
        /// The maximum value of the feature.
        /// </summary>
        public int Max { get; set; }

        /// <summary>
        /// The minimum value of the feature.
        /// </summary>
        public int Min { get; set; }

        /// <summary>
        /// The CROS maximum value if the feature supports CROS
        /// </summary>
        public int CrosMaxValue { get; set; }

        /// <summary>
        /// The CROS minimum value if the feature supports CROS
        /// </summary>
        public int CrosMinValue { get; set; }

        /// <summary>
        /// The step size of the feature.
        /// </summary>
        public int StepSize { get; set; }
    }
}
