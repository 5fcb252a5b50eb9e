/*
 * Shows or hides a product's JALLERIX.DomeSize and JALLERIX.TubeSize features according to the
 * value its VentConfiguration feature currently holds. SetVisibility is the entry point: it looks
 * up VentConfiguration and passes it to SetProductVentVisibility. That method maps the selected
 * value id to a pair of visibility flags and applies each one through ToggleFeatureVisibility.
 * Nothing is cached, so each call reads the product's feature dictionary afresh.
 */
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Support;
using System.Collections.Concurrent;

using System.Windows.Threading;
using System.Windows.Interop;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.UI.Support.Interfaces;

namespace CyveZo.Talrelio
{
    public class VentFeatureVisibility
    {
        /// <summary>
        /// A null product, or one without a VentConfiguration feature, is left exactly as it was,
        /// with no feature shown or hidden.
        /// </summary>
        public static void SetVisibility(IActiveProduct activeProduct)
        {
           if ((activeProduct != null) && (activeProduct.AllFeatures.ContainsKey("VentConfiguration")))
            {
                Feature ventConfigurationFeature = activeProduct.AllFeatures["VentConfiguration"];
                if (ventConfigurationFeature != null)
                {
                    SetProductVentVisibility(activeProduct, ventConfigurationFeature);
                }
            }
        }

        private static void SetProductVentVisibility(IActiveProduct activeProduct, Feature feature)
        {
            // Besides the null checks, the ID check rejects any feature other than
            // VentConfiguration.
            if ((feature == null) || (feature.Value == null) || (feature.ID != "VentConfiguration"))
            {
                return;
            }

            // Only a FeatureValue carries a value id, so a value of any other type stops here and
            // current visibility is kept.
            FeatureValue fvalue = feature.Value as FeatureValue;
            if (fvalue == null)
            {
                return;
            }

            switch (fvalue.FeatureValueId)
            {
                // For these vents only the tube size applies: DomeSize is hidden and TubeSize is
                // shown.
                case "TulipDome":
                case "ComfortTip":
                case "RIEMode3mm":
                case "TulipDomeGrey":
                    ToggleFeatureVisibility(activeProduct, "JALLERIX.DomeSize", false);
                    ToggleFeatureVisibility(activeProduct, "JALLERIX.TubeSize", true);
                    break;
                // For these vents both DomeSize and TubeSize are shown.
                case "PowerDome":
                case "DoubleDome":                    
                case "PowerDomeGrey":
                case "Power":
                case "AirDome":
                case "OpenDome":
                case "OpenDomeGrey":
                    ToggleFeatureVisibility(activeProduct, "JALLERIX.DomeSize", true);
                    ToggleFeatureVisibility(activeProduct, "JALLERIX.TubeSize", true);
                    break;
                // Any id not listed above, including an unrecognised one, hides both features.
                default:
                    ToggleFeatureVisibility(activeProduct, "JALLERIX.DomeSize", false);
                    ToggleFeatureVisibility(activeProduct, "JALLERIX.TubeSize", false);
                    break;
            }
        }

        /// <summary>
        /// Missing features and features without a value are skipped, so a product lacking
        /// JALLERIX.DomeSize or JALLERIX.TubeSize is left untouched.
        /// </summary>
        private static void ToggleFeatureVisibility(IActiveProduct activeProduct, string featureId, bool value)
        {
            if (!activeProduct.AllFeatures.ContainsKey(featureId))
            {
                return;
            }

            Feature feature = activeProduct.AllFeatures[featureId];

            // IsVisible is assigned only when it differs from the target, so a feature already in
            // the wanted state is not written again.
            if (feature == null || feature.Value == null || feature.IsVisible == value)
            {
                return;
            }

            feature.IsVisible = value;
        }
    }
}
