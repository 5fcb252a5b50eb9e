namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// Provides constants for the objectids API
    /// </summary>
    public class RatatoskExceptions
    {
        /// <summary>
        /// Provides the object id for no hi attached exception
        /// </summary>
        public const string NoHiAttached = "No Hi connected";
    }
}
