using CyveZo.Fuse.DomainFeature.Interfaces;

namespace CyveZo.Fuse.DomainFeatures
{
    /// <summary>
    /// One feature of both ears side by side (used by 001's
    /// advanced-feature page and surround-sound evaluator): the left and right instrument's
    /// feature of the same ID, either absent where that ear lacks it.
    /// </summary>
    public class CombinedFeature
    {
        public string ID { get; set; }

        public IFeature LeftFeature { get; set; }

        public IFeature RightFeature { get; set; }

        /// <summary>
        /// Shown while either ear's feature is.
        /// </summary>
        public bool IsVisible
        {
            get { return (LeftFeature != null && LeftFeature.IsVisible) || (RightFeature != null && RightFeature.IsVisible); }
        }

        /// <summary>
        /// Both ears hold the feature with equal values.
        /// </summary>
        public bool IsIdentical
        {
            get { return LeftFeature != null && RightFeature != null && Equals(LeftFeature.Value, RightFeature.Value); }
        }
    }
}
