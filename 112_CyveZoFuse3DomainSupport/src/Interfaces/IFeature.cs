using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.DomainSupport.Interfaces
{
    public interface IFeature
    {
        string FeatureID { get; set; }

        FeatureDataType DataType { get; set; }

        object FeatureValue { get; set; }

        object Clone();
    }
}
