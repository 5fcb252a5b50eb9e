namespace CyveZo.Fuse3.Native.Common
{
    /// <summary>
    /// The MONITOR_DPI_TYPE values of shcore's GetDpiForMonitor.
    /// </summary>
    public enum DpiType
    {
        Effective = 0,
        Angular = 1,
        Raw = 2,
    }
}
