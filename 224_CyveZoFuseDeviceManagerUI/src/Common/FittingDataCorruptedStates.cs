namespace CyveZo.Fuse.DeviceManager.UI.Common
{
    /// <summary>
    /// Ways to recover when fitting data is corrupted.
    /// </summary>
    public enum FittingDataCorruptedStates
    {
        Database,
        Default,
        Copy,
        Reset
    }
}
