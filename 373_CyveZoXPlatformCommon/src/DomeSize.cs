namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Size of a dome earpiece.
    /// </summary>
    public enum DomeSize
    {
        Small,
        Medium,
        Large
    }
}
