namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// The states of a guided or manual flow, and the states before it is known; Guided is the default value.
    /// </summary>
    public enum GpsState
    {
        Guided,
        Manual,
        NotChecked,
        NotDetermined
    }
}
