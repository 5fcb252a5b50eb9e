namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Input level of a target or gain curve; the levels above Unknown are the ones curves are kept for.
    /// </summary>
    public enum InputLevel
    {
        None = -1,
        Unknown = 0,
        Soft = 1,
        Medium = 2,
        Loud = 3,
        Seventy_dB = 4,
        Aggregated = 5,
        MPO = 6,
        Quiet,
        UserLevel,
        Background,
        Ltass65,
        All,
    }
}
