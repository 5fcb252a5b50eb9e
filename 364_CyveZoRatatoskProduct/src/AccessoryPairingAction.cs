namespace CyveZo.Ratatosk.Product
{
    using System;

    /// <summary>
    /// Describes what pairing action to perform on an accessory
    /// </summary>
    [Serializable]
    public enum AccessoryPairingAction
    {
        /// <summary>
        /// Indicates that the action should be aligned to the other side
        /// </summary>
        Any,

        /// <summary>
        /// Indicates that no action should be performed
        /// </summary>
        Ignore,

        /// <summary>
        /// Indicates that the accessory should be paired
        /// </summary>
        Pair,

        /// <summary>
        /// Indicates that the accessory should be removed
        /// </summary>
        Unpair,

        /// <summary>
        /// Indicates that the accessory is in paired state
        /// </summary>
        Paired,

        /// <summary>
        /// Indicates that the accessory is cleared (default content)
        /// </summary>
        IsCleared,

        /// <summary>
        /// Indicates that the accessory is disabled
        /// </summary>
        IsDisabled,



        Keep
    }
}
