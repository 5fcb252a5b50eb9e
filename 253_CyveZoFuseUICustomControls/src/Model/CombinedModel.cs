using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.Support.Models;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// One row of the beeps and volume-control screens (used by the beeps view models): a
    /// feature's left and right models under one title, and the row nested under it (Child).
    /// </summary>
    public class CombinedModel : PresentationBase
    {
        public CombinedModel(ObjectName title)
        {
            Title = title;
        }

        /// <summary>The row of a feature on both sides, titled by the feature's name.</summary>
        public CombinedModel(FeatureModel left, FeatureModel right)
        {
            LeftFeature = left;
            RightFeature = right;
            FeatureModel model = left ?? right;
            Title = model != null ? model.Name : null;
        }

        public ObjectName Title { get; set; }

        public FeatureModel LeftFeature { get; set; }

        public FeatureModel RightFeature { get; set; }

        public CombinedModel Child { get; set; }

        public bool HasChildren
        {
            get { return Child != null; }
        }

        /// <summary>On when a side's feature is on; set, it turns both sides' features on or off.</summary>
        public bool IsEnabled
        {
            get { return (LeftFeature != null && LeftFeature.IsEnabled) || (RightFeature != null && RightFeature.IsEnabled); }
            set
            {
                if (LeftFeature != null)
                    LeftFeature.IsEnabled = value;
                if (RightFeature != null)
                    RightFeature.IsEnabled = value;
                RaisePropertyChanged("IsEnabled");
            }
        }

        public FeatureModel GetFeatureOnSide(EarSide side)
        {
            if (side == EarSide.LEFT_EAR)
                return LeftFeature;
            if (side == EarSide.RIGHT_EAR)
                return RightFeature;
            return null;
        }
    }
}
