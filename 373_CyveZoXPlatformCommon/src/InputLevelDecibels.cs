namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Input sound level of a gain curve, valued in dB SPL.
    /// </summary>
    public enum InputLevelDecibels
    {
        Undefined = 0,
        DB50 = 50,
        DB65 = 65,
        DB80 = 80,
        ALL_IN_ONE_NO_SEPARATE_CURVES = 255,
        Medium = 70,
        VeryLoud = 90,
        Background,
        Moderate,
        ModerateHearingImpaired
    }
}
