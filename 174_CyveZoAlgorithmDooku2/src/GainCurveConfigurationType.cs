namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Defines compression channel layout.
    /// </summary>
    public enum GainCurveConfigurationType
    {
        /// <summary>
        /// The compressor has only one power band.
        /// </summary>
        OnePowerBand,
        /// <summary>
        /// The compressor has two power bands (50, 80).
        /// </summary>
        TwoPowerBands_50_80,
        /// <summary>
        /// The compressor has three power bands (50, 70, 90).
        /// </summary>
        ThreePowerBands_50_70_90,
        /// <summary>
        /// The compressor has three power bands (50, 65, 80).
        /// </summary>
        ThreePowerBands_50_65_80
    }
}
