/*
 * Declares the read-write shape of a feature, matching the base feature class member for member,
 * so code can work with features without knowing the concrete type. It carries no serialization
 * attributes, so XML names come only from the implementing classes; FeatureValues is still typed
 * as a list of the concrete FeatureValueSerializable.
 */
using System.Collections.Generic;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingDataSerializable.FeatureValue;

namespace CyveZo.XPlatform.FittingDataSerializable.Feature.Interfaces
{
    public interface IFeatureSerializable
    {    
        string CurrentFeatureValue { get; set; }
        FeatureDataType DataType { get; set; }
        bool Enabled { get; set; }
        string FeatureID { get; set; }
        FeatureRestrictionType FeatureRestriction { get; set; } 
        string FeatureStringId { get; set; }
        string FeatureToolTipId { get; set; }
        FeatureTypes FeatureType { get; set; }

        List<FeatureValueSerializable> FeatureValues { get; set; }
        string InitialFitDefaultFeatureValue { get; set; }
        bool IsMixInFeature { get; set; }
        bool IsRftRestricted { get; set; }
        bool IsVisible { get; set; }
        int MinimumMajorVersion { get; set; }
        bool NeedsBinaural { get; set; }
        bool NeedsGNRec { get; set; }
        string OffValue { get; set; }
        string RatatoskID { get; set; }
        bool SupportsSurround { get; set; }
        UICategories UICategory { get; set; }
    }
}
