namespace CyveZo.XPlatform.FittingRules.Interfaces
{
    /// <summary>
    /// Language group of the client, for the NAL prescriptions.
    /// </summary>
    public enum NAL_Language
    {
        English,
        Language50to86,
        Language105,
        ADULT
    }
}
