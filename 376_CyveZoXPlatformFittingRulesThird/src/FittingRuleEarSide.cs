namespace CyveZo.XPlatform.FittingRules.ThirdParty
{
    /// <summary>
    /// Where the NAL-NL2 library's targets are referenced (its target type code).
    /// </summary>
    public enum FittingRuleEarSide
    {
        Real_Ear,
        Real_Ear_Aided,
        Coupler,
        Ear_Simulator
    }
}
