using CyveZo.Ratatosk.Product;

namespace CyveZo.Fuse.DeviceAccessLayer
{
    /// <summary>
    /// The enabled and read-only states the device manager reads on an instrument property, in this
    /// version's terms (its property has neither).
    /// </summary>
    internal static class HearingInstrumentPropertyExtensions
    {
        extension(HearingInstrumentProperty property)
        {
            /// <summary>
            /// Enabled while some value is allowed: no list of allowed values, or a list that is not empty.
            /// </summary>
            public bool IsEnabled => property.AllowedValues == null || property.AllowedValues.Length > 0;

            /// <summary>
            /// Every property of this version is written through its desired property; none is read-only.
            /// </summary>
            public bool IsReadOnly => false;
        }
    }
}
