/*
 * Translates directionality feature value ids between MaRIE and non-MaRIE forms through fixed
 * lookup tables. The direction is chosen from a boolean that says whether MaRIE receiver features
 * are in use. A separate extended table and several predicates cover a lower price point, where
 * MaRIE ids map down to the FocusEar3 or MonitorEar3 values or to an empty id. GetMappedValue
 * looks up a value by id in a Feature. When that lookup fails for a FocusEar5Mie or MonitorEar5Mie
 * origin, it falls back to the FocusEar45 or MonitorEar45 value of the Directionality feature. All
 * state is static and is only read.
 */
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
/// <summary>
    /// Provide mapping from MaRIE to non-MaRIE values while using MaRIE receiver in NON-MaRIE sessions and vice versa
    /// </summary>
    internal static class MaRIEDirectionalityConverter
    {
         /// <summary>
         /// Keys are the MaRIE ids, and each maps to the id of the same name without the Mie
         /// suffix.
         /// </summary>
         private static readonly Dictionary<string, string> _MaRIEToNonMaRIE = new Dictionary<string, string>
        {
            {"FocusEar6Mie", "FocusEar6"},
            {"MonitorEar6Mie", "MonitorEar6"},
            {"FocusEar5Mie", "FocusEar5"},
            {"MonitorEar5Mie", "MonitorEar5"},
            {"SpatialHearingLiteMie", "SpatialHearingLite"},
            {"PinnaRestorationMie", "PinnaRestoration"}
        };

        /// <summary>
        /// Several non-MaRIE ids map to one MaRIE id: FocusEar3, FocusEar45 and FocusEar5 all
        /// become FocusEar5Mie, and the Monitor ids likewise become MonitorEar5Mie, so this table
        /// is not the inverse of the one above.
        /// </summary>
        private static readonly Dictionary<string, string> _NonMaRIEtoMaRIE = new Dictionary<string, string>
        {
            {"FocusEar6", "FocusEar6Mie"},
            {"MonitorEar6", "MonitorEar6Mie"},
            {"FocusEar3", "FocusEar5Mie"},
            {"MonitorEar3", "MonitorEar5Mie"},
            {"FocusEar45", "FocusEar5Mie"},
            {"MonitorEar45", "MonitorEar5Mie"},
            {"FocusEar5", "FocusEar5Mie"},
            {"MonitorEar5", "MonitorEar5Mie"},
            {"SpatialHearingLite", "SpatialHearingLiteMie"},
            {"PinnaRestoration", "PinnaRestorationMie"},
        };

        /// <summary>
        /// Used only for the lower price point; an empty value means the id has no non-MaRIE
        /// counterpart and is dropped.
        /// </summary>
        private static readonly Dictionary<string, string> _MaRIEToNonMaRIEExtended = new Dictionary<string, string>
        {
            { "FocusEar5Mie", "FocusEar3" },
            { "MonitorEar5Mie", "MonitorEar3" },
            { "FocusEar3", "FocusEar3"}, //for Directionality Hide UIC to Show UIC case
            { "MonitorEar3", "MonitorEar3"},//for Directionality Hide UIC to Show UIC case
            { "SpatialHearingLiteMie", string.Empty }
        };

        internal static bool FilterMaRIEorNonMaRIEValues(string featureValueId, bool filterNonMaRIEValuess)
        {
            // With the flag false the id is tested against the MaRIE keys, and with it true
            // against the non-MaRIE keys; for example FocusEar3 passes only when the flag is true.
            if (!filterNonMaRIEValuess)
            {
                return _MaRIEToNonMaRIE.ContainsKey(featureValueId);
            }

            return _NonMaRIEtoMaRIE.ContainsKey(featureValueId);
        }

        internal static bool IsLowerPricePointWithMaRIESupport(Feature feature)
        {
            if (feature?.FeatureValues == null)
            {
                return false;
            }

            // True only when FocusEar3, SpatialHearingLiteMie and FocusEar5Mie are all offered and
            // plain SpatialHearingLite is absent.
            return feature.FeatureValues.FirstOrDefault(fvv => fvv.FeatureValueId == "FocusEar3") != null &&
                   feature.FeatureValues.FirstOrDefault(fvv => fvv.FeatureValueId == "SpatialHearingLite") == null &&
                   feature?.FeatureValues.FirstOrDefault(fvv => fvv.FeatureValueId == "SpatialHearingLiteMie") != null &&
                   feature.FeatureValues.FirstOrDefault(fvv => fvv.FeatureValueId == "FocusEar5Mie") != null;
        }

        internal static string GetLowPricePointMaRIEToNonMaRIEBass(string valueId)
        {
            // The indexer throws KeyNotFoundException for an id outside the extended table, so
            // callers test with ConvertLowPricePointMaRIEToNonMaRIEBass first, as
            // GetMappedValueIdForMaRIELowerPricePoint does.
            return _MaRIEToNonMaRIEExtended[valueId];
        }

        /// <summary>
        /// when non-MaRIE session, map to all non-MaRIE values:
        ///     * FocusEar5Mie -> FocusEar3
        ///     * MonitorEar5Mie -> MonitorEar3
        ///     * FocusEar3 -> FocusEar3
        ///     * MonitorEar3 -> MonitorEar3
        ///     * SpatialHearingLiteMie -> "" (remove)
        /// </summary>
        internal static bool ConvertLowPricePointMaRIEToNonMaRIEBass(bool nonMaRIESession, string valueId)
        {
            // Both conditions must hold, so in a MaRIE session this is false for every id.
            return nonMaRIESession && _MaRIEToNonMaRIEExtended.ContainsKey(valueId);
        }

        internal static Dictionary<string, string> GetMaRIEToFromMapping(bool shouldUseMaRIEReceiverFeatures)
        {
            // Returns the shared table itself, so a caller that changes it changes it for every
            // later call.
            if (!shouldUseMaRIEReceiverFeatures)
            {
                return _MaRIEToNonMaRIE;
            }

            return _NonMaRIEtoMaRIE;
        }

        internal static bool IsMaRIEValueForLowerPricePoint(string currentFeatureValue)
        {
            if (string.IsNullOrEmpty(currentFeatureValue))
            {
                return false;
            }

            // These are exactly the three MaRIE ids that
            // GetMappedBassValueIdForMaRIELowerPricePoint resolves to lower price point
            // counterparts.
            return currentFeatureValue == "SpatialHearingLiteMie" || currentFeatureValue == "MonitorEar5Mie" ||
                   currentFeatureValue == "FocusEar5Mie";
        }

        internal static string GetMappedBassValueIdForMaRIELowerPricePoint(Feature feature, string featureValueId)
        {
            var lowerPricePointFeatureMapping = string.Empty;

            // An empty string means no mapping, both for missing input and for ids that match no
            // branch below.
            if (feature == null || string.IsNullOrEmpty(featureValueId))
            {
                return lowerPricePointFeatureMapping;
            }

            // The two Bass5 MaRIE ids map to their ear-3 forms only when that value exists and is
            // visible.
            if (featureValueId == "FocusEar5Mie" && feature.FeatureValues.FirstOrDefault(fvv => fvv.FeatureValueId == "FocusEar3" && fvv.IsVisible) != null)
            {
                lowerPricePointFeatureMapping = "FocusEar3";
            }
            else if (featureValueId == "MonitorEar5Mie" && feature.FeatureValues.FirstOrDefault(fvv => fvv.FeatureValueId == "MonitorEar3" && fvv.IsVisible) != null)
            {
                lowerPricePointFeatureMapping = "MonitorEar3";
            }
            else if (featureValueId == "SpatialHearingLiteMie" && feature.FeatureValues.FirstOrDefault(fvv => fvv.FeatureValueId == "FocusEar3") != null)
            {
                // SpatialHearingLiteMie needs FocusEar3 to be present, visible or not. It becomes
                // FocusEar3 if that value is visible and otherwise MonitorEar3, whose presence is
                // not tested.
                lowerPricePointFeatureMapping = feature.FeatureValues.FirstOrDefault(fvv => fvv.FeatureValueId == "FocusEar3" && fvv.IsVisible) != null ? "FocusEar3" : "MonitorEar3";
            }

            return lowerPricePointFeatureMapping;
        }

        internal static FeatureValue GetMappedValue(Feature feature, string featureValueId, string origValueId)
          {
              // An exact id match always wins; the fallback is tried only when it is missing and
              // the original id is FocusEar5Mie or MonitorEar5Mie.
              var returnValue = feature.FeatureValues.FirstOrDefault(value => value != null && value.FeatureValueId == featureValueId);
              if (returnValue == null && IsMaRIEBass5(origValueId))
              {
                  returnValue = GetMappedValueForOnlyMaRIEBass5(feature, origValueId);
              }
              return returnValue;
          }

          internal static bool IsMaRIEBass5(string valueId)
          {
              return valueId == "FocusEar5Mie" || valueId == "MonitorEar5Mie";
          }

          internal static FeatureValue GetMappedValueForOnlyMaRIEBass5(Feature feature, string featureValueId)
          {
              // Null is returned for a null feature, for any feature other than Directionality,
              // and for any id other than the two Bass5 MaRIE ids.
              if (feature?.FeatureID != "Directionality" || (featureValueId != "FocusEar5Mie" && featureValueId != "MonitorEar5Mie"))
              {
                  return null;
              }

              // FocusEar5Mie becomes FocusEar45, and MonitorEar5Mie becomes MonitorEar45.
              var mappedString = featureValueId == "FocusEar5Mie" ? "FocusEar45" : "MonitorEar45";
              return feature.FeatureValues.FirstOrDefault(value => value != null && value.FeatureValueId == mappedString);
          }

        internal static string GetMappedValueIdForMaRIELowerPricePoint(bool shouldUseMaRIEReceiverFeatures, bool binauralVisibility, string valueId)
        {
            var mappedValueId = string.Empty;
            // The flag is negated because not using MaRIE receiver features means a non-MaRIE
            // session; for example, with the flag false, FocusEar5Mie maps to FocusEar3 and
            // SpatialHearingLiteMie to an empty id.
            if (ConvertLowPricePointMaRIEToNonMaRIEBass(!shouldUseMaRIEReceiverFeatures, valueId))
            {
                mappedValueId = GetLowPricePointMaRIEToNonMaRIEBass(valueId);

            }
            else if (shouldUseMaRIEReceiverFeatures && binauralVisibility && valueId == "SpatialHearingLiteMie")
            {
                // In a MaRIE session SpatialHearingLiteMie is kept as it is only when binaural
                // visibility is set; every other case leaves the empty id.
                mappedValueId = valueId;
            }


            return mappedValueId;

        }
    }
}
