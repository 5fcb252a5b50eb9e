namespace CyveZo.Fuse2.Counseling.Models
{
    using CyveZo.XPlatform.Common;
    using CyveZo.XPlatform.Curves;

    /// <summary>
    /// Model which contains information about demo audiogram.
    /// </summary>
    public class SampleAudiogram
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>
        /// The ID.
        /// </value>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the sample audiogram name.
        /// </summary>
        /// <value>
        /// The sample audiogram name.
        /// </value>
        public ObjectName SampleAudiogramName { get; set; }

        /// <summary>
        /// Gets or sets the sample values.
        /// </summary>
        /// <value>
        /// The sample values.
        /// </value>
        public AudiogramCurve SampleValues { get; set; }

        /// <summary>
        /// Gets or sets the demo audiogram type.
        /// </summary>
        /// <value>
        /// The demo audiogram type.
        /// </value>
        public string Type { get; set; }
    }
}
