namespace CyveZo.XPlatform.CommonDataFormatAPI
{
    /// <summary>
    /// Defines package data typs
    /// </summary>
    public enum PackageDataType : short
    {
        /// <summary>
        /// Undefined = -1 sits below the valid range that starts at 0. The underlying type is
        /// short.
        /// </summary>
        Undefined = -1,
        RemoteServiceRequest = 0,
        RemoteFirmwareUpdate = 1,
        RemoteFineTuning = 2,
        RemoteContent = 3
    }
}
