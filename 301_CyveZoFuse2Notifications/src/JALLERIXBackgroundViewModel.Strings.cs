namespace CyveZo.Fuse2.Notifications;

public partial class JALLERIXBackgroundViewModel
{
    /// <summary>
    /// String ids the background view shows; it shows no text of its own.
    /// </summary>
    private static class DesignTimeStringIDs
    {
    }
}
