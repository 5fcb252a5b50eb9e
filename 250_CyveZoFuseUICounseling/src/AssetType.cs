namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// The kind of a counseling asset, which picks the folder its file is in.
    /// </summary>
    public enum AssetType
    {
        Image,
        Video,
        Audio
    }
}
