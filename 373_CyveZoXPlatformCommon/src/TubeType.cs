namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Tube of the hearing aid.
    /// </summary>
    public enum TubeType
    {
        Thin,
        Closed,
        Custom
    }
}
