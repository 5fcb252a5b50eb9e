/*
 * Pairs a left and a right single-side feature that share one FeatureID into one bindable entry,
 * and derives the shared ID, display name, tooltip, available side and visibility from whichever
 * sides are present. The side setters first guard the pairing, then copy the ID, recompute whether
 * both sides' names match, and refresh the combined name. ChangeFeatureOnCombinedManager builds
 * slider features from raw IFeature values and refreshes IsVisible afterwards. Assigning
 * LeftFeature or RightFeature directly leaves IsVisible unchanged until SetVisibility is called.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using Prism.Events;
using Prism.Mvvm;
using CyveZo.Fuse2.UI.FeaturesModels;
using CyveZo.Fuse3.Logging.Interfaces;


namespace CyveZo.Fuse2.Accessories.Accessories.Models
{
    public class CombinedFeature : BindableBase
    {
        #region Private Fields

        private readonly ICyveZoLogger _Logger;
        private readonly IStringServiceManager _StringService;
        private readonly IFittingAPIFeaturesHandler _FeaturesHandler;
        private IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IEventAggregator _EventAggregator;

        private string _FeatureID;
        private ObjectName _CombinedFeatureName;
        private SingleSideFeature _LeftFeature;
        private SingleSideFeature _RightFeature;
        /// <summary>
        /// Starts true and is recomputed only when both sides and both names are present.
        /// </summary>
        private bool _IsFeatureNamesIdentical = true;
        private bool _IsPalpatineCodecBassBoost;
        private bool _IsVisible = true;

        #endregion //Private Fields

        #region Properties

        /// <summary>
        /// Changes only through SetFeature, to the ID of the side accepted last; clearing a side
        /// leaves it unchanged.
        /// </summary>
        public string FeatureID
        {
            get
            {
                return _FeatureID;
            }

            private set
            {
                _FeatureID = value;
            }
        }

        public bool IsFeaturesNamesIdentical
        {
            get
            {
                return _IsFeatureNamesIdentical;
            }

            set
            {
                SetProperty(ref _IsFeatureNamesIdentical, value);
            }
        }

        public ObjectName CombinedFeatureName
        {
            get
            {
                return _CombinedFeatureName;
            }

            set
            {
                SetProperty(ref _CombinedFeatureName, value);
            }
        }

        /// <summary>
        /// Prefers the right side's tooltip whenever a right feature exists; with neither side
        /// present, it returns an empty ObjectName rather than null.
        /// </summary>
        public ObjectName CombinedToolTip
        {
            get
            {
                if (EarSideExtentions.ContainsSide(AvailableSide, EarSide.Right))
                {
                    return RightFeature.ToolTip;
                }
                else if (EarSideExtentions.ContainsSide(AvailableSide, EarSide.Left))
                {
                    return LeftFeature.ToolTip;
                }
                else
                {
                    return new ObjectName();
                }
            }
        }

        /// <summary>
        /// Null when that side is absent, unlike CombinedToolTip.
        /// </summary>
        public ObjectName RightFeatureName
        {
            get
            {
                return RightFeature?.FeatureName;
            }
        }

        public ObjectName LeftFeatureName
        {
            get
            {
                return LeftFeature?.FeatureName;
            }
        }

        public ObjectName RightToolTip
        {
            get
            {
                return RightFeature?.ToolTip;
            }
        }

        public ObjectName LeftToolTip
        {
            get
            {
                return LeftFeature?.ToolTip;
            }
        }

        public SingleSideFeature LeftFeature
        {
            get
            {
                return _LeftFeature;
            }

            set
            {
                // The check compares the incoming value with the opposite side, so a mismatched
                // value is refused when the opposite side is set.
                if (CanSetFeature(value, RightFeature))
                {
                    // Only an actual change reaches SetFeature and SetFeatureName; assigning null
                    // clears the side and keeps the previous FeatureID.
                    if (SetProperty(ref _LeftFeature, value))
                    {
                        SetFeature(_LeftFeature);
                        SetFeatureName(_LeftFeature);
                    }
                }
            }
        }
        public SingleSideFeature RightFeature
        {
            get
            {
                return _RightFeature;
            }

            set
            {
                if (CanSetFeature(value, LeftFeature))
                {
                    if (SetProperty(ref _RightFeature, value))
                    {
                        SetFeature(_RightFeature);
                        SetFeatureName(_RightFeature);
                    }
                }
            }
        }

        /// <summary>
        /// When both sides are present, the left branch runs last, so the left side's name and ID
        /// decide CombinedFeatureName and the bass boost flag.
        /// </summary>
        private void SetFeatureName(SingleSideFeature feature)
        {
            if (EarSideExtentions.ContainsSide(AvailableSide, EarSide.Right))
            {
                CombinedFeatureName = RightFeature.FeatureName;
                // True only for the exact ID "CodecBassBoost"; variants such as
                // "CodecBassBoostSas" leave it false.
                IsPalpatineCodecBassBoost = RightFeature.FeatureID == "CodecBassBoost";
            }

            if (EarSideExtentions.ContainsSide(AvailableSide, EarSide.Left))
            {
                CombinedFeatureName = LeftFeature.FeatureName;
                IsPalpatineCodecBassBoost = LeftFeature.FeatureID == "CodecBassBoost";
            }
        }
        /// <summary>
        /// Derived on every read from which sides are non-null, so it changes as soon as a side
        /// setter stores a value.
        /// </summary>
        public EarSide AvailableSide
        {
            get
            {
                if (RightFeature == null && LeftFeature == null)
                {
                    return EarSide.None;
                }
                else if (RightFeature != null && LeftFeature != null)
                {
                    return EarSide.Both;
                }
                else if (RightFeature != null)
                {
                    return EarSide.Right;
                }
                else
                {
                    return EarSide.Left;
                }
            }
        }

        public bool IsVisible
        {
            get
            {
                return _IsVisible;
            }

            set
            {
                SetProperty(ref _IsVisible, value);
            }
        }

        /// <summary>
        /// 127518 - Palpatine
        /// Returns true if the current feature is 'CodecBassBoost.'
        /// This bit of data is used for special layout purposes in <see cref="Views.AccessoryFeatureControl"/> 
        /// </summary>
        public bool IsPalpatineCodecBassBoost
        {
            get
            {
                return _IsPalpatineCodecBassBoost;
            }
            set
            {
                SetProperty(ref _IsPalpatineCodecBassBoost, value);
            }
        }

        #endregion //Properties
        #region Constructors

        public CombinedFeature(ICyveZoLogger logger, IStringServiceManager stringService, IFittingAPIFeaturesHandler featuresHandler, IFittingAPISessionPropertiesHandler sessionHandler, IEventAggregator eventAggregator = null)
        {
            _Logger = logger;
            _StringService = stringService;
            _FeaturesHandler = featuresHandler;
            _EventAggregator = eventAggregator;
            _SessionHandler = sessionHandler;
        }

        #endregion // Constructors


        /// <summary>
        /// For Both, the same IFeature is applied to the right side and then the left, each
        /// building its own slider feature and refreshing visibility; a null feature clears the
        /// given side.
        /// </summary>
        public void ChangeFeatureOnCombinedManager(EarSide side, IFeature feature, bool isDummy = false)
        {
            if (side == EarSide.Both)
            {
                ChangeFeatureOnCombinedManager(EarSide.Right, feature, false);
                ChangeFeatureOnCombinedManager(EarSide.Left, feature, false);
            }
            else
            {
                if (side == EarSide.Left)
                {
                    LeftFeature = CreateSingleSideFeature(side, feature);
                }

                if (side == EarSide.Right)
                {
                    RightFeature = CreateSingleSideFeature(side, feature);
                }
                SetVisibility();
            }
        }

        public void SetVisibility()
        {
            if (LeftFeature == null && RightFeature == null)
            {
                IsVisible = false;
            }
            else if (LeftFeature == null)
            {
                IsVisible = RightFeature.IsVisible;
            }
            else if (RightFeature == null)
            {
                IsVisible = LeftFeature.IsVisible;
            }
            else
            {
                // The entry is visible when either present side is visible, so left hidden and
                // right visible gives true; with no sides it is hidden.
                IsVisible = LeftFeature.IsVisible || RightFeature.IsVisible;
            }
        }

        /// <summary>
        /// Every non-null feature becomes a SingleSideSliderFeature bound to the given side and the
        /// stored services.
        /// </summary>
        private SingleSideFeature CreateSingleSideFeature(EarSide side, IFeature feature)
        {
            if (feature == null)
            {
                return null;
            }

            string featureRangeIds = string.Empty;
            featureRangeIds = AdvancedFeaturesAutomationIds.GetFeatureRangeAutomationIds(side.ToString(), new[] { feature.FeatureID });

            var sliderFeature = new SingleSideSliderFeature(side, feature, _FeaturesHandler, _Logger, _StringService, _SessionHandler);

            return sliderFeature;
        }


        /// <summary>
        /// Passes when either value is null or both FeatureIDs are equal; a mismatch is logged at
        /// Error level and refused.
        /// </summary>
        private bool CanSetFeature(SingleSideFeature currentFeature, SingleSideFeature oppositeFeature)
        {
            if (currentFeature != null && oppositeFeature != null && oppositeFeature.FeatureID != currentFeature.FeatureID)
            {
                _Logger.Log(@"Trying to add different feature " + currentFeature.FeatureID + @"when other Feature was '" + 
                            oppositeFeature.FeatureID + @"' in CombinedFeature.cs", CyveZo.XPlatform.Logging.Interfaces.Category.Error);
                return false;
            }
            return true;
        }

        private void SetFeature(SingleSideFeature feature)
        {
            if (feature != null)
            {
                FeatureID = feature.FeatureID;

                if (AvailableSide == EarSide.Both && LeftFeatureName != null && RightFeatureName != null)
                {
                    // The ordinal comparison is case-sensitive, so "Bass" and "bass" count as
                    // different names.
                    IsFeaturesNamesIdentical = string.Equals(LeftFeatureName.StringValue, RightFeatureName.StringValue, System.StringComparison.Ordinal);
                }
            }
        }
    }
}
