namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// Values are explicit and Unknown is zero, the default before any consent page is fetched.
    /// </summary>
    public enum ConsentCloudStatus
    {
        /// <summary>
        /// Stating default value
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Consent page has been downloaded, but not yet submitted
        /// </summary>
        Downloaded = 1,
        /// <summary>
        /// Consent page has been submitted.  If Downloaded and then Submitted later on, close of fitting window should update this value
        /// </summary>
        Submitted = 2,
    }
}
