namespace CyveZo.XPlatform.FittingRules.Interfaces
{
    /// <summary>
    /// Hearing-aid experience of the client as the NAL prescriptions take it.
    /// </summary>
    public enum NAL_Experience
    {
        Experience,
        FirstTimeAid,
    }
}
