namespace CyveZo.XPlatform.FittingRules.Interfaces
{
    /// <summary>
    /// Tubing as the NAL prescriptions take it.
    /// </summary>
    public enum NAL_Tubing
    {
        Deep,
        CROS,
        Closed,
        Double,
        Slim,
        Angled,
        MixedSlim,
        Ring,
        Short,
        Tubing_1_0_Flange,
        Custom
    }
}
