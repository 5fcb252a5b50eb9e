/*
 * Plain data holder for one feature's two identifiers and its string value.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public class FeatureModel : IFeatureModel
    {
        public string FeatureId { get; set; }

        public string FeatureStringId { get; set; }

        public string Value { get; set; }
    }
}
