namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Kind of gain the targets are given in.
    /// </summary>
    public enum GainTypes
    {
        REIG = 0,
        REAG,
        _2CCCoupler,
        EarSimulator,
        LowGain
    }
}
