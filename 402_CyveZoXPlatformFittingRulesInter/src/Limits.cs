namespace CyveZo.XPlatform.FittingRules.Interfaces
{
    /// <summary>
    /// How the prescription limits output.
    /// </summary>
    public enum Limits
    {
        None,
        OfHearingAid,
        Normal,
        PlusTen,
        Unlimited,
        NoLimit,
        ProprietaryLimit,
        UCL
    }
}
