namespace CyveZo.XPlatform.FittingRules.Interfaces
{
    /// <summary>
    /// Direction of the incoming sound relative to the client.
    /// </summary>
    public enum Orientations
    {
        Standard,
        Earpiece
    }
}
