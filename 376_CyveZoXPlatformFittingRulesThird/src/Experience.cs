namespace CyveZo.XPlatform.FittingRules.ThirdParty
{
    /// <summary>
    /// Experience code the NAL-NL2 library takes: 0 first-time user, 1 experienced user.
    /// </summary>
    public enum Experience
    {
        Inexperienced = 0,
        Experienced = 1
    }
}
