using System;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.ADL;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.RemoteFineTuning
{
    /// <summary>
    /// Contains the ADL properties
    /// </summary>
    public class ADLData
    {
        /// <summary>
        /// Maximum programs ADL supports
        /// </summary>
        const int MaxPrograms = 7;

        /// <summary>
        /// Gets or sets the side.
        /// </summary>
        /// <value>
        /// The side.
        /// </value>
        public EarSide Side { get; set; }

        /// <summary>
        /// Gets or sets the received date.
        /// </summary>
        /// <value>
        /// The received date.
        /// </value>
        public DateTimeOffset ReceivedDate { get; set; }

        /// <summary>
        /// Gets or sets the right properties.
        /// </summary>
        /// <value>
        /// The right properties.
        /// </value>
        public ADLPropertiesBase? RightProperties { get; set; }

        /// <summary>
        /// Gets or sets the left properties.
        /// </summary>
        /// <value>
        /// The left properties.
        /// </value>
        public ADLPropertiesBase? LeftProperties { get; set; }

        /// <summary>
        /// Gets or sets the source type.
        /// </summary>
        /// <value>
        /// The source type.
        /// </value>
        public ADLSourceType SourceType { get; set; }

        /// <summary>
        /// Gets or sets the right program environment identifiers.
        /// </summary>
        /// <value>
        /// The right program environment identifiers.
        /// </value>
        public uint[] RightEnvironmentIds { get; set; }

        /// <summary>
        /// Gets or sets the left program environment identifiers.
        /// </summary>
        /// <value>
        /// The left program environment identifiers.
        /// </value>
        public uint[] LeftEnvironmentIds { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ADLData"/> class.
        /// </summary>
        public ADLData()
        {
            // Starts at the earliest possible date, so a record built without a cloud timestamp
            // never looks newer than a received one.
            ReceivedDate = DateTimeOffset.MinValue;
            SourceType = ADLSourceType.Cloud;
            // Both arrays are pre-sized to MaxPrograms (7) entries of zero, so readers can index
            // them before any package data arrives; a decoded package replaces the whole array and
            // its length then comes from the payload.
            RightEnvironmentIds = new uint[MaxPrograms];
            LeftEnvironmentIds = new uint[MaxPrograms];
        }
    }
}
