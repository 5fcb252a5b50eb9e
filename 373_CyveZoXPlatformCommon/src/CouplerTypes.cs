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
        CC_2 = _2CC,
        EarSimulator,
        IEC711 = EarSimulator,
        Standard_2cc = _2CC,
        Flat_2cc,
        TwoCC = _2CC,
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
        couplerBTE = _2CC,
        couplerITE = EarSimulator
    }
}
