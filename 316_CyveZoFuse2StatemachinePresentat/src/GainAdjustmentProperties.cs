using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    /// <summary>
    /// Contains the gain adjustment properties of the product
    /// </summary>
    public class GainAdjustmentProperties(PropertyValue bandQuantity, PropertyValue maxGain, PropertyValue maxOutput)
    {
        /// <summary>
        /// The max number of band this product has.
        /// </summary>
        public PropertyValue BandQuantity { get; } = bandQuantity;

        /// <summary>
        /// The max gain this product is capable of.
        /// </summary>
        public PropertyValue MaxGain { get; } = maxGain;

        /// <summary>
        /// The maximum output this product is capable of.
        /// </summary>
        public PropertyValue MaxOutput { get; } = maxOutput;

        /// <summary>
        /// Used for logging and display; relies on each PropertyValue's own ToString.
        /// </summary>
        public override string ToString()
        {
            return $"BandQuantity: {BandQuantity} MaxGain: {MaxGain} MaxOutput: {MaxOutput}";
        }
    }
}
