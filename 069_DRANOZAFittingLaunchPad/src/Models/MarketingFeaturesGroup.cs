/*
 * Names a group of catalog features for display together.
 */
namespace DRANOZA.Fitting.LaunchPad.Models
{
    public class MarketingFeaturesGroup
    {
        public string GroupName { get; set; } = string.Empty;

        public List<CatalogFeature> Features { get; set; } = new List<CatalogFeature>();
        public MarketingFeaturesGroup(string groupName, List<CatalogFeature> featurePairs)
        {
            GroupName = groupName;
            // The caller's list is stored as is, not copied.
            Features = featurePairs;
        }
    }
}
