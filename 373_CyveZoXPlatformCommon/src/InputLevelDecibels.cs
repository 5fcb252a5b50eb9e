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
        Loud = DB80,
        Medium = 70,
        None = Undefined,
        Quiet = DB50,
        Soft = DB65,
        VeryLoud = 90,
        Background,
        Moderate,
        ModerateHearingImpaired
    }
}
