using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.DomainSupport.Interfaces
{
    public interface IFeature
    {
        string FeatureID { get; set; }

        string RatatoskID { get; set; }

        FeatureDataType DataType { get; set; }

        object FeatureValue { get; set; }

        object DefaultFeatureValue { get; set; }

        object Clone();

        string FeatureStringId { get; set; }

        bool IsVisible { get; }

        UICategories UICategory { get; set; }

        FeatureRestrictionType FeatureRestriction { get; }

        bool IsMixInFeature { get; }
    }
}
