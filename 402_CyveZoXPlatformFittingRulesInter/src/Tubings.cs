namespace CyveZo.XPlatform.FittingRules.Interfaces
{
    /// <summary>
    /// Tubing between the hearing aid and the ear.
    /// </summary>
    public enum Tubings
    {
        Standard,
        V13,
        Custom,
        Double,
        Thin,
        StandardSlimTip
    }
}
