using System.ComponentModel;

namespace CyveZo.Fuse2.Pediatrics.Support
{
    /// <summary>
    /// Defines which real ear measurements to use when calculating the Pediatrics results
    /// </summary>
    public enum PediatricsUsedMeasurement
    {
        /// <summary>
        /// Descriptions are numeric strings, not display names.
        /// </summary>
        [Description("10143")]
        Predicted,

        [Description("10144")]
        Measured,
    }
}
