namespace CyveZo.Ratatosk.Product
{
    using System;

    /// <summary>
    /// Specifies the value format for GATT values.  It can be the current value, the default value, or both.
    /// </summary>
    [Serializable]
    public enum GattValueType
    {
        /// <summary>
        /// Indicates no values (only useful for querying the GattDefintions list)
        /// </summary>
        None = 0,

        /// <summary>
        /// This value indicates that only the GATT current value should be used
        /// </summary>
        ValueOnly = 1,

        /// <summary>
        /// This value indicates that only the GATT default value should be used
        /// </summary>
        DefaultValueOnly = 2,

        /// <summary>
        /// This value indicates that both the GATT current and default values should be returned
        /// </summary>
        Both = 3,
    }
}
