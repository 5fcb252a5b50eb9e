namespace CyveZo.Fuse.Domain.DomainSupport
{
    /// <summary>
    /// Used to aggregate any MediaPlayers that may
    /// exist into a single entity..
    /// </summary>
    public interface IMediaPlayerProvider
    {
        /// <summary>
        /// Stops all MediaPlayers that may exist.
        /// </summary>
        void StopPlaying();
    }
}
