namespace CyveZo.Ratatosk.Product
{
    using System;

    /// <summary>
    /// Enum for differentiating between String, Binary and Numeric GATT entries
    /// </summary>
    [Serializable]
    public enum GattEntryType
    {
        /// <summary>
        /// GATT entry of type String
        /// </summary>
        String,

        /// <summary>
        /// GATT entry of type Numeric (all integer types)
        /// </summary>
        Numeric,

        /// <summary>
        /// GATT entry of type Binary
        /// </summary>
        Binary,
    }
}
