namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// The base fitting rule a rule preference or stored fitting rule is derived from.
    /// </summary>
    public enum FittingRuleTypes
    {
        NalPediatric,
        Lgdi,
        LgdiD,
        LgdiDh,
        LgdiS,
        LgdiH,
        BFLLL,
        BFULL,
        DynEVipplATC
    }
}
