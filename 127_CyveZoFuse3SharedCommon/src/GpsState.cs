namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// Two states of a guided or manual flow; Guided is the default value.
    /// </summary>
    public enum GpsState
    {
        Guided,
        Manual
    }
}
