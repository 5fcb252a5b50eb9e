namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Coupler the targets and measurements refer to.
    /// </summary>
    public enum CouplerTypes
    {
        InsertionGain,
        TwoCCGain,
        Coupler_OES,
        _1CC,
        _2CC,
        EarSimulator,
        Flat_2cc,
        HA2Comply = Flat_2cc + 1,
        Oes,
        Illumigear,
        NotSpecified,
        Both,
        Custom,
        NotRequired,
        CouplerUponInitialhit,
        Auto,
        Real,
    }
}
