namespace CyveZo.Ratatosk.Product
{
    using System;

    /// <summary>
    /// This specifies the preset type
    /// </summary>
    [Serializable]
    public enum PresetType
    {    
        /// <summary>The program is stored in no preset.</summary>
        NoPreset = -1,

        /// <summary>
        /// The Basic offline preset; not a real preset.
        /// </summary>
        Offline = 0,

        /// <summary>
        /// The normal preset; these are real presets.
        /// </summary>
        NormalPreset = 1,

        /// <summary>
        /// The auto preset; these are real presets.
        /// </summary>
        AutoPreset = 2,

        /// <summary>
        /// Every preset, normal and auto.
        /// </summary>
        All = 3,

        Omni = 4,

        Directional = 5,

        Auxiliary = 6,

        Unknown = 7
    }
}
