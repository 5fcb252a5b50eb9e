namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Input levels (curve configuration) the targets are computed for.
    /// </summary>
    public enum PowerBands
    {
        OnePowerBand_50 = 1,
        OnePowerBand_65 = 2,
        OnePowerBand_70 = 4,
        OnePowerBand_80 = 8,
        OnePowerBand_90 = 16,
        TwoPowerBands_5080 = 9,
        ThreePowerBands_507090 = 21,
        ThreePowerBands_506580 = 11,
        Musical = 22,
        BCenter11 = 32,
        Unknown = -1,
        BTE = 64,
        HA3Final = 65,
        HA3NC = 66,
        HA3P_NC = 67,
        HA3Preset = 68,
        HA4Final = 69,
        HA4NC = 70,
        HA4Preset = 71,
        ExtendedBandwidth = HA4Preset + 1,
        Single = 73,
        Dual = 74,
        Wl4Wi70_Class3 = 75,
        Moderate2MP = 76,
        MPBFlex = 77,
        HFC = 78
    }
}
