namespace CyveZo.Ratatosk.Product
{
    using System;

    /// <summary>
    /// Defines the preset categories that a FittableDevice can contain.
    /// </summary>
    [Serializable]
    public enum PresetCategory
    {
        /// <summary>
        /// Illegal, only used for exception handling.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Category for a standard preset, used in all products.
        /// </summary>
        NormalPreset = 1,

        /// <summary>
        /// Category for a DAI preset, used in some for advanced products with digital audio input (DAI).
        /// </summary>
        DaiPreset = 2,

        /// <summary>
        /// Category for autophone presets, used in some advanced products.
        /// </summary>
        AutoPhonePreset = 3,

        /// <summary>
        /// Category for Stationary Auditory Streamer presets
        /// </summary>
        SasPreset = 4,

        /// <summary>
        /// Category for Bluetooth Bridge presets
        /// </summary>
        BtbPreset = 5,
    };
}
