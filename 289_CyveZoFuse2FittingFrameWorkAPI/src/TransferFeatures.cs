/*
 * Copies one feature's state onto another, matching an object-typed value to the destination's own
 * entry by id. The lookup helpers serve the copy and treat a null list as empty.
 */
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal static class TransferFeatures
    {
        internal static void CopyFeatureValue(Fuse3.DomainSupport.Feature featureSrc, Fuse3.DomainSupport.Feature featureDest)
        {
            if (featureSrc == null || featureDest == null)
            {
                return;
            }

            // A source value that is not a FeatureValue (a bool, or null) is copied as is. A
            // FeatureValue is replaced by the destination's own entry with the same
            // FeatureValueId, not by the source's object.
            Fuse3.DomainSupport.FeatureValue featureValueSrc = featureSrc.FeatureValue as Fuse3.DomainSupport.FeatureValue;

            if (featureValueSrc == null)
            {
                featureDest.FeatureValue = featureSrc.FeatureValue;
            }
            else
            {
                if (HaveFeatureValue(featureDest.FeatureValues, featureValueSrc.FeatureValueId))
                {
                    featureDest.FeatureValue = GetFeatureValue(featureDest.FeatureValues, featureValueSrc.FeatureValueId);
                }
                else
                {
                    // When the destination does not offer this id, its current value is kept and
                    // only a log entry is written. The flags below are copied either way.
                    CyveZoLogger.Instance.Log($"CopyFeatureValue: Not setting Value={featureSrc.FeatureValue} on " +
                        $"{featureSrc.FeatureID} as it's not allowed on destination", Category.Exception);
                }
            }

            featureDest.Enabled = featureSrc.Enabled;
            featureDest.IsVisible = featureSrc.IsVisible;
            featureDest.UIEnabled = featureSrc.UIEnabled;
        }

        internal static FeatureValue GetFeatureValue(List<FeatureValue> featureValues, string featureValueId)
        {
            if (featureValues == null)
            {
                return null;
            }

            // Null entries are skipped, and when ids are duplicated the first match wins.
            return featureValues.FirstOrDefault(fv => fv != null && fv.FeatureValueId == featureValueId);
        }

        internal static bool HaveFeatureValue(List<FeatureValue> featureValues, string featureValueId)
        {
            if (featureValues == null)
            {
                return false;
            }

            return featureValues.FirstOrDefault(fv => fv != null && fv.FeatureValueId == featureValueId) != null;
        }

        /// <summary>
        /// Null gives false; otherwise it mirrors NeedsBinaural.
        /// </summary>
        internal static bool IsBassValue(FeatureValue featureValue)
        {
            if (featureValue == null)
            {
                return false;
            }

            return featureValue.NeedsBinaural;
        }
    }
}
