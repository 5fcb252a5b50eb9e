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
        DynEVipplATC,
        Unspecified,
        Prescribed,
        PassThrough,
        Linear,
        Bilinear,
        NalNl1,
        NalNl2,
        NalNl2Ns,
        DslV51,
        DslV51ExtBandwidth,
        DslV51ExtBwFhm,
        DslV51ExtBwSf2,
        DslV51ExtBwNear,
        DslV51ExtBwDist,
        PorpV5,
        PorpV6,
        VCUA,
        VCUB,
        Visser,
        Sic2012,
        PedNoah,
        Libby80,
        Cochlea,
        Bernafon
    }
}
