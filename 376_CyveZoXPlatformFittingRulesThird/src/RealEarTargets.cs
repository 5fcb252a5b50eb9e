namespace CyveZo.XPlatform.FittingRules.ThirdParty
{
    /// <summary>
    /// Real-ear target the NAL-NL2 library computes: insertion gain or aided gain.
    /// </summary>
    public enum RealEarTargets
    {
        InputMeasurement,
        AidedGain
    }
}
