namespace CyveZo.XPlatform.FittingRules.Interfaces
{
    /// <summary>
    /// Where the hearing aid microphone sits.
    /// </summary>
    public enum MicPositions
    {
        Standard,
        Front,
        Ear
    }
}
