namespace CyveZo.Fuse.DeviceManager.UI.Common
{
    /// <summary>
    /// Progress of a factory or firmware reset.
    /// </summary>
    public enum ResetStatus
    {
        NotReady,
        InProgress,
        Success,
        Failed
    }
}
