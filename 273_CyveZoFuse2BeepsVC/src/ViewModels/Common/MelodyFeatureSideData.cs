/*
 * Merges a left and a right melody feature into one record. The left feature wins: when it is
 * present, its category, feature ID and title string ID are used, and MelodyFeature points at it.
 * Otherwise the right feature supplies all four. Both side features are kept as given.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.BeepsVC.ViewModels.Common
{
    public class MelodyFeatureSideData
    {
        public IMelodyFeature? LeftMelodyFeature { get; set; }
        public IMelodyFeature? RightMelodyFeature { get; set; }
        public IMelodyFeature? MelodyFeature { get; set; }
        public MelodyFeatureCategory MelodyCategory { get; private set; }
        public string? FeatureID { get; private set; }
        public ObjectName? Title { get; private set; }

        public MelodyFeatureSideData(IMelodyFeature? leftMelodyFeature, IMelodyFeature? rightMelodyFeature,IStringServiceManager stringService)
        {
            LeftMelodyFeature = leftMelodyFeature;
            RightMelodyFeature = rightMelodyFeature;
            // At least one feature must be non-null: with both null, reading MelodyCategory
            // throws. Title is null when no string service is passed.
            MelodyCategory = (leftMelodyFeature == null ? rightMelodyFeature.MelodyCategory : leftMelodyFeature.MelodyCategory);
            FeatureID = leftMelodyFeature == null ? rightMelodyFeature?.FeatureID : leftMelodyFeature?.FeatureID;
            Title = stringService?.GetString(leftMelodyFeature == null ? rightMelodyFeature?.FeatureStringId : leftMelodyFeature?.FeatureStringId);

            MelodyFeature = leftMelodyFeature == null ? rightMelodyFeature : leftMelodyFeature;
        }
    }
}
