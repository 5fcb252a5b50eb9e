namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Environment IDs a hearing instrument program can hold; short, as the environment
    /// descriptions store them.
    /// </summary>
    public enum HIProgramEnvironmentID : short
    {
        ModeOff = 0
    }
}
