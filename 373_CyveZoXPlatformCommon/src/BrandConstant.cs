namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// The brand a build is made for, by its two-letter code (the guest culture is "gn" followed by
    /// it), or by name.
    /// </summary>
    public enum BrandConstant
    {
        AP,
        RL,
        AG,
        BM,
        CO,
        DV,
        HA,
        IN,
        IS,
        NH,
        RS,
        BT,
        SP,
        Obrirex,
        SmartFitDefault
    }
}
