/*
 * Shows or hides the JALLERIX.DomeSize and JALLERIX.TubeSize features according to the selected
 * VentConfiguration value. Two public entry points take the features either from an IActiveProduct
 * or from a bare feature dictionary; both look up VentConfiguration and pass it with the
 * dictionary to SetVentVisibility. That method maps the value's FeatureValueId to a visibility
 * pair and applies it through ToggleFeatureVisibility. No state is kept between calls.
 */
using System.Collections.Generic;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeatures;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// Static-only helper with no fields; every call works solely on the dictionary it is given.
    /// </summary>
    public class VentFeatureVisibility
    {
        /// <summary>
        /// Sets the visibility of Vent features required for PPC and IDO based on the VentConfiguration Feature Value Ratatosk ID. 
        /// </summary>
        /// <param name="activeProduct"> An active product object. </param>
        public static void SetVisibility(IActiveProduct activeProduct)
        {
            // The ContainsKey check comes before the indexer so a product without a
            // VentConfiguration feature is left unchanged instead of raising KeyNotFoundException.
            if (activeProduct != null && activeProduct.AllFeatures.ContainsKey("VentConfiguration"))
            {
                var featureVentConfiguration = activeProduct.AllFeatures["VentConfiguration"];

                if (featureVentConfiguration != null)
                {
                    SetVentVisibility(activeProduct.AllFeatures, featureVentConfiguration);
                }
            }
        }

        /// <summary>
        /// Sets the visibility of Vent features required for PPC and IDO based on the VentConfiguration Feature Value Ratatosk ID. 
        /// Used as a fallback mechanism to set visibility when the device does not return the Z-limits.
        /// </summary>
        /// <param name="features"> An active product's FeatureSet. </param>
        public static void SetVisibilityFromFeatureSet(Dictionary<string, Feature> features)
        {
            if (features != null && features.ContainsKey("VentConfiguration"))
            {
                var featureVentConfiguration = features["VentConfiguration"];

                if (featureVentConfiguration != null)
                {
                    SetVentVisibility(features, featureVentConfiguration);
                }
            }
        }

        private static void SetVentVisibility(Dictionary<string, Feature> features, Feature feature)
        {
            const string FeatureDomeSizeID = "JALLERIX.DomeSize";
            const string FeatureTubeSizeID = "JALLERIX.TubeSize";

            // The switch compares FeatureValueId against the quoted values, and several constant
            // names differ from the IDs they hold, e.g. Power_6mm matches "RIEMode3mm" and Closed
            // matches "PowerDome".
            const string Open_1mm = "TulipDome";
            const string Open_6mm = "ComfortTip";
            const string Power = "Power";
            const string Power_6mm = "RIEMode3mm";
            const string Closed = "PowerDome";
            const string Transitional_1mm = "DoubleDome";
            const string Transitional_6mm = "TulipDomeGrey";
            const string OpenDomeDye = "OpenDomeGrey";
            const string PowerDomeDye = "PowerDomeGrey";
            const string AirDome = "AirDome";
            const string OpenDome = "OpenDome";

            // The ID check rejects any feature other than VentConfiguration, even though both
            // callers already fetched it by that key.
            if (features == null || feature == null || feature.Value == null || feature.ID != "VentConfiguration")
            {
                return;
            }

            var featureValueVentConfiguration = feature.Value as FeatureValue;

            if (featureValueVentConfiguration == null)
            {
                return;
            }

            // Example: "ComfortTip" (Open_6mm) hides dome size and shows tube size; "PowerDome"
            // (Closed) shows both; any unlisted ID, including a null one, falls to default and
            // hides both.
            switch (featureValueVentConfiguration.FeatureValueId)
            {
                // hide size 
                case Open_1mm:
                case Open_6mm:
                case Power_6mm:
                case Transitional_6mm:
                    ToggleFeatureVisibility(features, FeatureDomeSizeID, false);
                    ToggleFeatureVisibility(features, FeatureTubeSizeID, true);
                    break;

                // Show size and tube size
                case Closed:
                case Transitional_1mm:
                case PowerDomeDye:
                case Power:
                case AirDome:
                case OpenDome:
                case OpenDomeDye:
                    ToggleFeatureVisibility(features, FeatureDomeSizeID, true);
                    ToggleFeatureVisibility(features, FeatureTubeSizeID, true);
                    break;

                default:
                    ToggleFeatureVisibility(features, FeatureDomeSizeID, false);
                    ToggleFeatureVisibility(features, FeatureTubeSizeID, false);
                    break;
            }
        }

        /// <summary>
        /// Missing target features are skipped silently, so a product lacking dome or tube size
        /// still gets the other one updated.
        /// </summary>
        private static void ToggleFeatureVisibility(Dictionary<string, Feature> features, string featureId, bool value)
        {
            if (features == null || !features.ContainsKey(featureId))
            {
                return;
            }

            Feature feature = features[featureId];
            // A target whose Value is null keeps its current visibility, and IsVisible is written
            // only when it actually changes.
            if (feature != null && feature.Value != null && feature.IsVisible != value)
            {
                feature.IsVisible = value;
            }
        }
    }
}
