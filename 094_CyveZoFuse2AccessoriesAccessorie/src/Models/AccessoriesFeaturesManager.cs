/*
 * Groups per-ear accessory features into CombinedFeature entries, one per accessory family, and
 * appends them to a collection the caller owns. The internal AddAccessoryFeature picks which
 * groups of IDs to try from the restriction type and, for NoRestriction, from whether the
 * session's products support accessories. The private overload filters each side's feature list
 * down to one group's IDs and passes it to CreateSingleSideAccessoryFeature. That method splits
 * the filtered features into mic-level and remote-control lists by ID substring, and builds a
 * SingleSideAccessoriesFeature only when at least one mic-level feature exists. IsAccessoryFeature
 * is a separate static test that classifies a single feature.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;

namespace CyveZo.Fuse2.Accessories.Accessories.Models
{
    /// <summary>
    /// Holds only the injected services, which it passes unchanged into every CombinedFeature and
    /// SingleSideAccessoriesFeature it creates; it keeps no per-call state, so calls do not depend
    /// on one another.
    /// </summary>
    internal class AccessoriesFeaturesManager
    {
        /// <summary>
        /// Matched as a substring, not a whole ID: outside the phone restriction, any FeatureID
        /// containing this text, such as "SAS.MicStreamingBalance", counts as a mic-level feature.
        /// </summary>
        private const string _MIC_STREAMING = "MicStreaming";
        private const string _REMOTE_CONTROL = "RemoteControlMute";
        /// <summary>
        /// Matched exactly under OnlyForPhone, but as a substring under any other restriction.
        /// </summary>
        private const string _MIC_PHONE_STREAMING = "iPhone.MicBalance";

        private readonly ICyveZoLogger _Logger;
        private readonly IStringServiceManager _StringService;
        private readonly IFittingAPIFeaturesHandler _FeaturesHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;

        /// <summary>
        /// The result keeps the order and any duplicates of allFeatures, not the order of
        /// featureIDs; an ID with no match is skipped without notice, so the result can be empty.
        /// </summary>
        private static List<IFeature> GetFeatureFromList(List<string> featureIDs, IList<IFeature> allFeatures)
        {
            List<IFeature> features = new List<IFeature>();
            features.AddRange(allFeatures.Where((feature) => featureIDs.Contains(feature.FeatureID)));
            return features;
        }

        /// <summary>
        /// Example: the SAS group {"SAS.StreamingBalance", "SAS.MicStreamingBalance",
        /// "SAS.RemoteControlMute.Sas"} outside OnlyForPhone yields just SAS.MicStreamingBalance,
        /// because SAS.StreamingBalance contains neither substring and so lands in neither this
        /// list nor the remote-control list.
        /// </summary>
        private static List<IFeature> GetMicLevelFeatures(IList<IFeature> accessoryFeatures, CyveZo.XPlatform.Common.FeatureRestrictionType featureRestriction)
        {
            if (accessoryFeatures == null)
            {
                return null;
            }

            List<IFeature> micFeatures = new List<IFeature>();

            if (featureRestriction == CyveZo.XPlatform.Common.FeatureRestrictionType.OnlyForPhone)
            {
                // Only the first exact match is taken, so at most one feature is returned, and an
                // empty list when it is absent.
                IFeature micFeature = accessoryFeatures.FirstOrDefault((feature) => feature.FeatureID == _MIC_PHONE_STREAMING);
                if (micFeature != null)
                {
                    micFeatures.Add(micFeature);
                }
            }
            else
            {
                micFeatures.AddRange(accessoryFeatures.Where((feature) => feature.FeatureID.Contains(_MIC_STREAMING) || (feature.FeatureID.Contains(_MIC_PHONE_STREAMING))));
            }

            return micFeatures;
        }

        private static IList<IFeature> GetRemoteControlFeatures(IList<IFeature> accessoryFeatures)
        {
            if (accessoryFeatures == null)
            {
                return null;
            }

            // Any ID containing "RemoteControlMute" qualifies, for example
            // "iPhone.RemoteControlMute" and "BTB.RemoteControlMute.Btb.Phone"; an empty input
            // gives an empty list, not null.
            return accessoryFeatures.Where((feature) => feature.FeatureID.Contains(_REMOTE_CONTROL)).ToList();
        }

        /// <summary>
        /// True for any feature with an OnlyForMIC, OnlyForStreaming or OnlyForPhone restriction,
        /// and for a NoRestriction feature only when its ID is in the fixed list below. The codec
        /// bass boost IDs are rejected first, so they return false whatever their restriction.
        /// </summary>
        internal static bool IsAccessoryFeature(IFeature feature)
        {
            if (feature == null)
            {
                return false;
            }

            if (feature.FeatureID == "CodecBassBoost" ||
                feature.FeatureID == "CodecBassBoostSas" ||
                feature.FeatureID == "CodecBassBoostSm" ||
                feature.FeatureID == "CodecBassBoostBtb" ||
                feature.FeatureID == "CodecBassBoostPhone")
            {
                // 127518 - Palpatine - Don't show codec bass boost widget as accessory.
                return false;
            }

            // TLE-2499 UI-shows-TBB-while-hardware-does-not-support-it
            if (feature.FeatureRestriction == CyveZo.XPlatform.Common.FeatureRestrictionType.OnlyForMIC ||
                feature.FeatureRestriction == CyveZo.XPlatform.Common.FeatureRestrictionType.OnlyForStreaming ||
                feature.FeatureRestriction == CyveZo.XPlatform.Common.FeatureRestrictionType.OnlyForPhone ||
                (feature.FeatureRestriction == CyveZo.XPlatform.Common.FeatureRestrictionType.NoRestriction &&
                 (feature.FeatureID == "BTB.StreamingBTBPhoneBalance" ||
                 feature.FeatureID == "BTB.MicStreamingBTBPhoneBalance" ||
                 feature.FeatureID == "BTB.RemoteControlMute.Btb.Phone" ||
                 feature.FeatureID == "SAS.StreamingBalance" ||
                 feature.FeatureID == "SAS.MicStreamingBalance" ||
                 feature.FeatureID == "SAS.RemoteControlMute.Sas" ||
                 feature.FeatureID == "SM.StreamingSMMicBalance" ||
                 feature.FeatureID == "SM.MicStreamingSMMicBalance" ||
                 feature.FeatureID == "SM.RemoteControlMute.Sm.Mic" ||
                 feature.FeatureID == "MicStreamingIPHONEBalance" ||
                 feature.FeatureID == "iPhone.MicBalance" || 
                 feature.FeatureID == "iPhone.RemoteControlMute")))
            {
                return true;
            }

            // Reached for any other restriction value, and for NoRestriction with an ID that is
            // not listed.
            return false;
        }

        public AccessoriesFeaturesManager(ICyveZoLogger logger, IStringServiceManager stringService, IFittingAPIFeaturesHandler featuresHandler, IFittingAPISessionPropertiesHandler sessionHandler, IControlsExtendedFactory controlsExtendedFactory)
        {
            _Logger = logger;
            _StringService = stringService;
            _FeaturesHandler = featuresHandler;
            _SessionHandler = sessionHandler;
            _ControlsExtendedFactory = controlsExtendedFactory;
        }

        internal void AddAccessoryFeature(ObservableCollection<CombinedFeature> combinedFeatures, CyveZo.XPlatform.Common.FeatureRestrictionType featureRestriction, IList<IFeature> rightFeatures, IList<IFeature> leftFeatures)
        {
            // Each call below tries one accessory family and appends at most one CombinedFeature,
            // so the order of the calls sets the order of entries in combinedFeatures; restriction
            // values without a case add nothing.
            switch (featureRestriction)
            {
                case CyveZo.XPlatform.Common.FeatureRestrictionType.OnlyForStreaming:
                    AddAccessoryFeature(combinedFeatures, featureRestriction, rightFeatures, leftFeatures, new List<string>() { "SAS.StreamingBalance", "SAS.MicStreamingBalance", "SAS.RemoteControlMute.Sas" });
                    AddAccessoryFeature(combinedFeatures, featureRestriction, rightFeatures, leftFeatures, new List<string>() { "SM.StreamingSMMicBalance", "SM.MicStreamingSMMicBalance", "SM.RemoteControlMute.Sm.Mic" });
                    return;
                case CyveZo.XPlatform.Common.FeatureRestrictionType.OnlyForPhone:
                    // The phone group is added when at least one supplied side has no mix-in
                    // feature; a null side does not count, so with both sides null nothing is
                    // added.
                    if ((rightFeatures != null && rightFeatures.FirstOrDefault((f) => { return f.IsMixInFeature; }) is null) ||
                        (leftFeatures != null && leftFeatures.FirstOrDefault((f) => { return f.IsMixInFeature; }) is null))
                    {
                        AddAccessoryFeature(combinedFeatures, featureRestriction, rightFeatures, leftFeatures, new List<string>() { "iPhone.MicBalance", "iPhone.RemoteControlMute" });
                    }
                    return;
                case CyveZo.XPlatform.Common.FeatureRestrictionType.NoRestriction:
                    {
                        // NoRestriction always tries the phone and BTB groups; the SAS and SM
                        // groups follow only when the session's products support accessories.
                        AddAccessoryFeature(combinedFeatures, featureRestriction, rightFeatures, leftFeatures, new List<string>() { "iPhone.MicBalance", "iPhone.RemoteControlMute" });
                        AddAccessoryFeature(combinedFeatures, featureRestriction, rightFeatures, leftFeatures, new List<string>() { "BTB.StreamingBTBPhoneBalance", "BTB.MicStreamingBTBPhoneBalance", "BTB.RemoteControlMute.Btb.Phone" });

                        var isAccessoryEnabled = CyveZo.Fuse2.UICommon.AccessoriesHelper.AreSessionProductsSupportAccessories(_SessionHandler);
                        if (isAccessoryEnabled == true)
                        {
                            AddAccessoryFeature(combinedFeatures, featureRestriction, rightFeatures, leftFeatures, new List<string>() { "SAS.StreamingBalance", "SAS.MicStreamingBalance", "SAS.RemoteControlMute.Sas" });
                            AddAccessoryFeature(combinedFeatures, featureRestriction, rightFeatures, leftFeatures, new List<string>() { "SM.StreamingSMMicBalance", "SM.MicStreamingSMMicBalance", "SM.RemoteControlMute.Sm.Mic" });
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// A fresh CombinedFeature is built on every call and is dropped unless at least one side
        /// yields an accessory feature.
        /// </summary>
        private void AddAccessoryFeature(ObservableCollection<CombinedFeature> combinedFeatures,
                                        CyveZo.XPlatform.Common.FeatureRestrictionType featureRestriction,
                                        IList<IFeature> rightFeatures,
                                        IList<IFeature> leftFeatures,
                                        List<string> featureIDs)
        {
            CombinedFeature accessoryFeature = new CombinedFeature(_Logger, _StringService, _FeaturesHandler, _SessionHandler);
            if (rightFeatures != null)
            {
                // Right is assigned before left. CombinedFeature refuses, and logs as an error, a
                // left feature whose FeatureID differs from the right one, so in that case only
                // the right side is kept.
                accessoryFeature.RightFeature = CreateSingleSideAccessoryFeature(XPlatform.Common.EarSide.Right,
                                                                                GetFeatureFromList(featureIDs, rightFeatures),
                                                                                featureRestriction);
            }
            if (leftFeatures != null)
            {
                accessoryFeature.LeftFeature = CreateSingleSideAccessoryFeature(XPlatform.Common.EarSide.Left,
                                                                                GetFeatureFromList(featureIDs, leftFeatures),
                                                                                featureRestriction);
            }
            // The FeatureID in this message is the one CombinedFeature copied from the side it
            // accepted last.
            if (accessoryFeature.RightFeature != null || accessoryFeature.LeftFeature != null)
            {
                _Logger.Log(accessoryFeature.FeatureID + " is marked as special accessory feature.", CyveZo.XPlatform.Logging.Interfaces.Category.Normal);
                combinedFeatures.Add(accessoryFeature);
            }
        }

        /// <summary>
        /// Returns null when the list is null or empty or holds no mic-level feature, so a group
        /// with only remote-control features produces nothing for that side. Example: with
        /// OnlyForPhone and the filtered list {iPhone.MicBalance, iPhone.RemoteControlMute}, the
        /// mic list is [iPhone.MicBalance] and the remote-control list is
        /// [iPhone.RemoteControlMute].
        /// </summary>
        private CyveZo.Fuse2.UI.FeaturesModels.SingleSideAccessoriesFeature CreateSingleSideAccessoryFeature(CyveZo.XPlatform.Common.EarSide side,
                                                                                                            IList<IFeature> accessoryFeatures,
                                                                                                            CyveZo.XPlatform.Common.FeatureRestrictionType featureRestriction)
        {
            CyveZo.Fuse2.UI.FeaturesModels.SingleSideAccessoriesFeature accessoryFeature = null;

            if (accessoryFeatures != null && accessoryFeatures.Count > 0)
            {
                List<IFeature> micFeatures = GetMicLevelFeatures(accessoryFeatures, featureRestriction);
                IList<IFeature> remoteControlFeatures = GetRemoteControlFeatures(accessoryFeatures);

                if (micFeatures != null && micFeatures.Count > 0)
                {
                    _Logger.Log("Creating accessories feature", CyveZo.XPlatform.Logging.Interfaces.Category.Normal);

                    foreach (IFeature micFeature in micFeatures)
                    {
                        _Logger.Log("Mic level accessory feature: " + micFeature.FeatureID, CyveZo.XPlatform.Logging.Interfaces.Category.Normal);
                    }

                    // remoteControlFeatures cannot be null here because accessoryFeatures was
                    // checked above, but it may be empty.
                    foreach (IFeature remoteControlFeature in remoteControlFeatures)
                    {
                        _Logger.Log("Remote control 1 feature: " + remoteControlFeature.FeatureID, CyveZo.XPlatform.Logging.Interfaces.Category.Normal);
                    }

                    accessoryFeature = new CyveZo.Fuse2.UI.FeaturesModels.SingleSideAccessoriesFeature(side, micFeatures, remoteControlFeatures, _FeaturesHandler, _Logger, _StringService, _SessionHandler);

                    _Logger.Log("Finished creating accessories feature", CyveZo.XPlatform.Logging.Interfaces.Category.Normal);
                }
            }

            return accessoryFeature;
        }
    }
}
