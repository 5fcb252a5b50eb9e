using System;

namespace CyveZo.Fuse2.RemoteFineTuning.Models
{
    /// <summary>
    /// Fitting Model.
    /// </summary>
    public class FittingModel
    {
        /// <summary>
        /// Right fitting block
        /// </summary>
        public Byte[]? RightFittingBlock { get; set; }

        /// <summary>
        /// Left fitting block
        /// </summary>
        public Byte[]? LeftFittingBlock { get; set; }

        /// <summary>
        /// Gets or sets left p2code.
        /// </summary>
        public Object? LeftFittingData { get; set; }

        /// <summary>
        /// Gets or sets right p2code.
        /// </summary>
        public Object? RightFittingData { get; set; }

    }
}
