namespace DRANOZA.DevOps.Agents.JALLERIX.Models
{
    /// <summary>
    /// Outcome of one download: the local file it was written to, the server's event id and, when it
    /// did not finish, whether it was cancelled or which error stopped it.
    /// </summary>
    public class DownloadInfo
    {
        public string EventId { get; set; }

        public string LocalFileName { get; set; }

        public long ContentLength { get; set; }

        public bool DownloadCancelled { get; set; }

        /// <summary>
        /// HTTP status code of a failed download; 0 when the server was not reached or the download succeeded.
        /// </summary>
        public int DownloadError { get; set; }

        public string DownloadUnhandledError { get; set; }
    }
}
