namespace CyveZo.Fuse3.Analytics.System.Common
{
    /// <summary>
    /// The location service a public address is looked up with.
    /// </summary>
    public enum IpLookupType
    {
        IpStack,
        IpApi,
    }
}
