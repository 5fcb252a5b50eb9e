/*
 * Tracks whether an update is not downloaded, downloading or already downloaded.
 */
namespace WebUpdater
{
    public enum DownloadState
    {
        NotDownloaded,
        Downloading,
        Downloaded          
    }
}
