namespace CyveZo.XPlatform.FittingRules.ThirdParty
{
    /// <summary>
    /// Which gain the NAL-NL2 library is asked for (its selection code).
    /// </summary>
    public enum Gains
    {
        RIG_Insertion,
        REAG_Aided,
        PureTone_Target,
        ES_Gain_after_Experience_Change
    }
}
