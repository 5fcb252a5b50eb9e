namespace CyveZo.Fuse2.Counseling.Models
{
    using CyveZo.XPlatform.Common;

    /// <summary>
    /// Model which contains demo sounds info.
    /// </summary>
    public class SoundInfo
    {
        /// <summary>
        /// Gets or sets the sound name.
        /// </summary>
        /// <value>
        /// The sound name.
        /// </value>
        public ObjectName Name { get; set; }

        /// <summary>
        /// Gets or sets the sound path.
        /// </summary>
        /// <value>
        /// The sound path.
        /// </value>
        public string Path { get; set; }
    }
}
