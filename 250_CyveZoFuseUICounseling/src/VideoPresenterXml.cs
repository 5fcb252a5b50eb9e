namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// Names for video presenters. Inherited names also apply.
    /// </summary>
    public class VideoPresenterXml : AssetPresenterXml
    {
        /// <summary>
        /// VideInfo for the Presenter, StringID access to Video.
        /// </summary>
        public const string VideoInfoElement = "VideoInfo";

        /// <summary>
        /// StringID of the Video.
        /// </summary>
        public const string VideoNameAttribute = "VideoName";
    }
}
