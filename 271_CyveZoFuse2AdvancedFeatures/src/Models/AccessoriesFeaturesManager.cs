/*
 * Builds per-ear accessory entries from fitting features and appends them to a shared observable
 * collection. The internal AddAccessoryFeature picks one or more fixed feature-ID lists for the
 * given restriction type. For each list, the private overload filters the right and left feature
 * lists to those IDs and builds one SingleSideAccessoriesFeature per side from its mic-level and
 * remote-control subsets. It appends the CombinedFeature only if at least one side produced
 * something. IsAccessoryFeature is a separate predicate that classifies a single feature by ID and
 * restriction.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UI.FeaturesModels;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.AdvancedFeatures.Models
{
    internal class AccessoriesFeaturesManager
    {
        /// <summary>
        /// These IDs are matched exactly in some places and as substrings in others, so changing
        /// them affects both kinds of match.
        /// </summary>
        private const string _MIC_STREAMING = @"MicStreaming";
        private const string _REMOTE_CONTROL = @"RemoteControlMute";
        private const string _MIC_PHONE_STREAMING = @"iPhone.MicBalance";
        private readonly ICyveZoLogger _Logger;
        private readonly IStringServiceManager _StringService;
        private readonly IFittingAPIFeaturesHandler _FeaturesHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;

        /// <summary>
        /// The result keeps the order of allFeatures, not of featureIDs, and keeps duplicates. For
        /// example, IDs {A, B} and features [B, C, A] give [B, A]. IDs that no feature has are
        /// simply skipped.
        /// </summary>
        private static List<IFeature> GetFeatureFromList(List<string> featureIDs, IList<IFeature> allFeatures)
        {
            List<IFeature> listOfFeatures = new();
            listOfFeatures.AddRange(allFeatures.Where(feature=> featureIDs.Contains(feature.FeatureID)));

            return listOfFeatures;
        }

        /// <summary>
        /// Returns null only for null input. For Tel and IPhone it adds at most one entry.
        /// </summary>
        private static List<IFeature>? GetMicLevelFeatures(IList<IFeature>? accessoryFeatures, FeatureRestrictionType featureRestriction)
        {
            if (accessoryFeatures == null)
            {
                return null;
            }
            List<IFeature> micLevelFeatures = new();
            if (featureRestriction == FeatureRestrictionType.NeedsTelcoil)
            {
                // Nothing is added when the ID is absent from this side, so the count stays 0.
                micLevelFeatures.AddRange(accessoryFeatures.Where(feature => feature.FeatureID == @"Tel.MicTelDAIBalance").Take(1));
            }
            else if (featureRestriction == FeatureRestrictionType.MFI)
            {
                // For MFI, only an exact ID match counts, and at most the first match is taken.
                micLevelFeatures.AddRange(accessoryFeatures.Where(feature => feature.FeatureID == _MIC_PHONE_STREAMING).Take(1));
            }
            else
            {
                // Other restriction types use substring matching and keep every match.
                // BTB.MicStreamingBTBPhoneBalance contains MicStreaming and is kept, and
                // iPhone.MicBalance is kept. SAS.StreamingBalance contains neither constant and is
                // dropped.
                micLevelFeatures.AddRange(accessoryFeatures.Where(feature => feature.FeatureID.Contains(_MIC_STREAMING) || feature.FeatureID.Contains(_MIC_PHONE_STREAMING)));
            }
            return micLevelFeatures;
        }

        private static IList<IFeature>? GetRemoteControlFeatures(IList<IFeature>? accessoryFeatures)
        {
            if (accessoryFeatures == null)
            {
                return null;
            }

            // Any ID containing RemoteControlMute matches, such as Tel.RemoteControlMute.Master or
            // BTB.RemoteControlMute.Btb.Phone. The result is empty, not null, when nothing
            // matches.
            return accessoryFeatures.Where(feature => feature.FeatureID.Contains(_REMOTE_CONTROL)).ToList();
        }

        internal static bool IsAccessoryFeature(IFeature? feature)
        {
            if (feature == null)
            {
                return false;
            }

            // The first two bass-boost IDs count for any implementation. The Sas and Sm variants
            // need a Feature whose restriction is NeedsStreaming. For an IFeature that is not a
            // Feature, the cast gives null and every restriction comparison is false.
            if (feature.FeatureID == @"CodecBassBoostPhone" || feature.FeatureID == @"CodecBassBoost" || ((feature as Feature)?.FeatureRestriction == FeatureRestrictionType.NeedsStreaming && (feature.FeatureID == @"CodecBassBoostSas" || feature.FeatureID == @"CodecBassBoostSm")))
            {
                return true;
            }

            // Each of the four accessory restriction types qualifies on its own. A None
            // restriction qualifies only for the listed phone-balance and remote-control IDs.
            return (feature as Feature)?.FeatureRestriction == FeatureRestrictionType.NeedsBlueToothBridge || (feature as Feature)?.FeatureRestriction == FeatureRestrictionType.NeedsStreaming || (feature as Feature)?.FeatureRestriction == FeatureRestrictionType.NeedsTelcoil || (feature as Feature)?.FeatureRestriction == FeatureRestrictionType.MFI || ((feature as Feature)?.FeatureRestriction == FeatureRestrictionType.None && (feature.FeatureID == @"BTB.StreamingBTBPhoneBalance" || feature.FeatureID == @"BTB.MicStreamingBTBPhoneBalance" || feature.FeatureID == @"BTB.RemoteControlMute.Btb.Phone" || feature.FeatureID == @"MicStreamingIPHONEBalance" || feature.FeatureID == _MIC_PHONE_STREAMING || feature.FeatureID == @"iPhone.RemoteControlMute"));
        }

        public AccessoriesFeaturesManager(ICyveZoLogger logger, IStringServiceManager stringService, IFittingAPIFeaturesHandler featuresHandler, IFittingAPISessionPropertiesHandler sessionHandler, IControlsExtendedFactory controlsExtendedFactory)
        {
            _Logger = logger;
            _StringService = stringService;
            _FeaturesHandler = featuresHandler;
            _SessionHandler = sessionHandler;
            _ControlsExtendedFactory = controlsExtendedFactory;
        }

        /// <summary>
        /// Each call to the overload adds at most one CombinedFeature, so NeedsStreaming and None
        /// can add up to two entries each. Any restriction type not listed adds nothing.
        /// </summary>
        internal void AddAccessoryFeature(ObservableCollection<CombinedFeature> combinedFeatures, FeatureRestrictionType featureRestriction, IList<IFeature>? rightFeatures, IList<IFeature>? leftFeatures)
        {
            switch (featureRestriction)
            {
                case FeatureRestrictionType.NeedsBlueToothBridge:
                    AddAccessoryFeature(combinedFeatures, featureRestriction, rightFeatures, leftFeatures,
                        new List<string> { @"BTB.StreamingBTBPhoneBalance", @"BTB.MicStreamingBTBPhoneBalance", @"BTB.RemoteControlMute.Btb.Phone" });
                    break;
                case FeatureRestrictionType.NeedsStreaming:
                    AddAccessoryFeature(combinedFeatures, featureRestriction, rightFeatures, leftFeatures,
                        new List<string> { @"SAS.StreamingBalance", @"SAS.MicStreamingBalance", @"SAS.RemoteControlMute.Sas" });
                    AddAccessoryFeature(combinedFeatures, featureRestriction, rightFeatures, leftFeatures,
                        new List<string> { @"SM.StreamingSMMicBalance", @"SM.MicStreamingSMMicBalance", @"SM.RemoteControlMute.Sm.Mic" });
                    break;
                case FeatureRestrictionType.MFI:
                    // The MFI group is added when at least one non-null side has no mix-in
                    // feature. For example, right with a mix-in and left null is skipped, while
                    // right with a mix-in and left without one is added. Both sides null adds
                    // nothing.
                    if ((rightFeatures != null && rightFeatures.FirstOrDefault(f => (f as Feature)?.IsMixInFeature == true) == null) ||
                        (leftFeatures != null && leftFeatures.FirstOrDefault(f => (f as Feature)?.IsMixInFeature == true) == null))
                    {
                        AddAccessoryFeature(combinedFeatures, featureRestriction, rightFeatures, leftFeatures, new List<string> { _MIC_PHONE_STREAMING, @"iPhone.RemoteControlMute" });
                    }
                    break;
                case FeatureRestrictionType.NeedsTelcoil:
                    AddAccessoryFeature(combinedFeatures, featureRestriction, rightFeatures, leftFeatures, new List<string> { @"Tel.MicTelDAIBalance", @"Tel.RemoteControlMute.Master" });
                    break;
                // With restriction None, the mic-level selection uses substring matching, so both
                // the iPhone and BTB mic entries are picked up.
                case FeatureRestrictionType.None:
                    AddAccessoryFeature(combinedFeatures, featureRestriction, rightFeatures, leftFeatures,
                        new List<string> { _MIC_PHONE_STREAMING, @"iPhone.RemoteControlMute" });
                    AddAccessoryFeature(combinedFeatures, featureRestriction, rightFeatures, leftFeatures,
                        new List<string> { @"BTB.StreamingBTBPhoneBalance", @"BTB.MicStreamingBTBPhoneBalance", @"BTB.RemoteControlMute.Btb.Phone" });
                    break;
                default:
                    break;
            }
        }

        private void AddAccessoryFeature(ObservableCollection<CombinedFeature> combinedFeatures, FeatureRestrictionType featureRestriction, IList<IFeature>? rightFeatures, IList<IFeature>? leftFeatures, List<string> featureIDs)
        {
            // One combined entry is built per ID list, and the injected services are passed
            // straight through.
            CombinedFeature combinedFeature = new(_Logger, _StringService, _FeaturesHandler, _SessionHandler, _ControlsExtendedFactory, null);
            if (rightFeatures != null)
            {
                // A side whose input list is null stays unset. A non-null side can still end up
                // null when none of the IDs match or no mic-level feature is found.
                combinedFeature.RightFeature = CreateSingleSideAccessoryFeature(EarSide.Right, GetFeatureFromList(featureIDs, rightFeatures), featureRestriction);
            }

            if (leftFeatures != null)
            {
                combinedFeature.LeftFeature = CreateSingleSideAccessoryFeature(EarSide.Left, GetFeatureFromList(featureIDs, leftFeatures), featureRestriction);
            }

            // The entry is dropped when both sides came back null, so the collection only gains
            // entries with at least one usable side.
            if (combinedFeature.RightFeature != null || combinedFeature.LeftFeature != null)
            {
                _Logger.Log($"{combinedFeature.FeatureID} is marked as special accessory feature.", Category.Info);
                combinedFeatures.Add(combinedFeature);
            }
        }

        private SingleSideAccessoriesFeature? CreateSingleSideAccessoryFeature(EarSide side, IList<IFeature>? accessoryFeatures, FeatureRestrictionType featureRestriction)
        {
            SingleSideAccessoriesFeature? singleSideAccessory = null;

            // An empty or null list yields no side object.
            if (accessoryFeatures != null && (accessoryFeatures.Count) > 0)
            {
                List<IFeature>? micLevelFeatures = GetMicLevelFeatures(accessoryFeatures, featureRestriction);
                IList<IFeature>? remoteControlFeatures = GetRemoteControlFeatures(accessoryFeatures);
                // Mic-level features are required, so a side that has only remote-control matches
                // yields null. For example, a Telcoil side holding only
                // Tel.RemoteControlMute.Master gives an empty mic list and no side object.
                if (micLevelFeatures != null && micLevelFeatures.Count > 0)
                {
                    _Logger.Log(@"Creating accessories feature", Category.Info);

                    foreach (IFeature? feature in micLevelFeatures)
                    {
                        _Logger.Log(@"Mic level accessory feature: " + feature.FeatureID, Category.Info);
                    }
                    // The null-forgiving operator holds because GetRemoteControlFeatures returns
                    // null only for null input, which the check above excludes.
                    foreach (IFeature? feature in remoteControlFeatures!)
                    {
                        _Logger.Log(@"Remote control 1 feature: " + feature.FeatureID, Category.Info);
                    }

                    // The remote-control list may be empty here, since only the mic-level list is
                    // required to be non-empty.
                    singleSideAccessory = new SingleSideAccessoriesFeature(side, micLevelFeatures, remoteControlFeatures, _FeaturesHandler, _Logger, _StringService, _SessionHandler);
                    _Logger.Log(@"Finished creating accessories feature", Category.Info);
                }
            }
            // Null here means the side had no accessory features or no mic-level feature among
            // them.
            return singleSideAccessory;
        }
    }

}
