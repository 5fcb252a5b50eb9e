/*
 * Pairs a left-ear and a right-ear single-side feature into one bindable item.
 * ChangeFeatureOnCombinedManager builds a wrapper for a side through CreateSingleSideFeature,
 * which picks the wrapper type from the feature ID, and stores it through the LeftFeature or
 * RightFeature setter. Those setters refuse a feature whose ID differs from the other side's, then
 * copy its FeatureID and compare the two sides' names. Each call to ChangeFeatureOnCombinedManager
 * then recomputes IsVisible from the sides present, and the combined name and tooltip come from
 * the right side when it exists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Prism.Events;
using Prism.Mvvm;
using CyveZo.Fuse2.AdvancedFeatures.Models;
using CyveZo.Fuse2.AdvancedFeatures.ViewModels;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.UI.FeaturesModels;
using CyveZo.Fuse2.UICommon.DataModels;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.AdvancedFeatures.Models
{
    public class CombinedFeature : BindableBase
    {
        /// <summary>
        /// The ID lists here decide the wrapper type in CreateSingleSideFeature.
        /// List&lt;string&gt;.Contains compares with default string equality, so an ID matches only
        /// on exact, case-sensitive text.
        /// </summary>
        private readonly List<string> _COMBO_FEATURES = new List<string>
        {
            "AdaptiveDirectionality",
            "Directionality",
            "NaturalDirectionality",
        };

        private readonly List<string> _ON_OFF_DISPLAYED_FEATURES = new List<string> {
            "AfxdfsInitFree",
        };

        /// <summary>
        /// This list is checked before _COMBO_FEATURES, so an ID in both lists would get the image
        /// variant.
        /// </summary>
        private readonly List<string> _COMBO_FEATURES_WITH_IMAGE = new List<string>
        {
            "BeamWidthLevel",
        };

        private readonly ICyveZoLogger _Logger;
        private readonly IStringServiceManager _StringService;
        private readonly IFittingAPIFeaturesHandler _FeaturesHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;
        private readonly IEventAggregator _EventAggregator;

        /// <summary>
        /// Copied from whichever side was last stored. Both sides must share one ID, so this ID
        /// holds for both.
        /// </summary>
        private string _FeatureID;

        /// <summary>
        /// Recomputed only in SetFeature, and only when both sides are present with names.
        /// Otherwise it keeps its previous value.
        /// </summary>
        private bool _IsFeatureNamesIdentical = true; //Left and Right features names identical by default
        private SingleSideFeature _LeftFeature;
        private SingleSideFeature _RightFeature;
        private bool _IsVisible = true;
        private bool _HasDemo;
        private FeatureDemoDetails _DemoDetail;

        public string FeatureID
        {
            get => _FeatureID;
            private set => _FeatureID = value;
        }

        public bool IsFeaturesNamesIdentical
        {
            get => _IsFeatureNamesIdentical;
            set => SetProperty(ref _IsFeatureNamesIdentical, value);
        }

        public ObjectName CombinedFeatureName
        {
            get
            {
                // The right side is checked first. When both sides exist, the right name is the
                // one shown. With neither side, an empty ObjectName is returned rather than null.
                if (AvailableSide.ContainsSide(EarSide.Right))
                {
                    return RightFeature.FeatureName;
                }
                if (AvailableSide.ContainsSide(EarSide.Left))
                {
                    return LeftFeature.FeatureName;
                }

                return new ObjectName();
            }
        }

        public ObjectName CombinedToolTip
        {
            get
            {
                // Same precedence as CombinedFeatureName: right side first, then left, then an
                // empty ObjectName.
                if (AvailableSide.ContainsSide(EarSide.Right))
                {
                    return RightFeature.ToolTip;
                }
                if (AvailableSide.ContainsSide(EarSide.Left))
                {
                    return LeftFeature.ToolTip;
                }

                return new ObjectName();
            }
        }

        /// <summary>
        /// Unlike the combined properties, these return null when their side is absent.
        /// </summary>
        public ObjectName RightFeatureName => RightFeature?.FeatureName;
        public ObjectName LeftFeatureName => LeftFeature?.FeatureName;
        public ObjectName RightToolTip => RightFeature?.ToolTip;
        public ObjectName LeftToolTip => LeftFeature?.ToolTip;

        public SingleSideFeature LeftFeature
        {
            get => _LeftFeature;
            set
            {
                // The check compares the incoming value with the opposite side; a mismatched
                // value is refused when the opposite side is set, and the refusal is logged
                // rather than thrown.
                if (!CanSetFeature(value, RightFeature))
                {
                    return;
                }

                // SetProperty returns false when the value is unchanged, so SetFeature is skipped.
                // Storing null passes CanSetFeature and clears the side. SetFeature then does
                // nothing, so FeatureID keeps its old value.
                if (SetProperty(ref _LeftFeature, value))
                {
                    SetFeature(_LeftFeature);
                }
            }
        }

        public SingleSideFeature RightFeature
        {
            get => _RightFeature;
            set
            {
                // Mirror of the left setter: the incoming value is checked against the left side
                // before it is stored.
                if (!CanSetFeature(value, LeftFeature))
                {
                    return;
                }

                if (SetProperty(ref _RightFeature, value))
                {
                    SetFeature(_RightFeature);
                }
            }
        }

        /// <summary>
        /// Derived from the two side fields on every read. For example, only the right side set
        /// gives Right, and neither set gives None.
        /// </summary>
        public EarSide AvailableSide => RightFeature == null && LeftFeature == null
            ? EarSide.None
            : RightFeature != null && LeftFeature != null
                ? EarSide.Both
                : RightFeature != null
                    ? EarSide.Right
                    : EarSide.Left;

        public bool IsVisible
        {
            get => _IsVisible;
            set => SetProperty(ref _IsVisible, value);
        }

        public bool HasDemo
        {
            get => _HasDemo;
            set => SetProperty(ref _HasDemo, value);
        }

        public FeatureDemoDetails DemoDetail
        {
            get => _DemoDetail;
            set => SetProperty(ref _DemoDetail, value);
        }
        /// <summary>
        /// Created once in the constructor. The command invokes whatever MoreInformationAction
        /// holds when it runs, so the action can be assigned after construction.
        /// </summary>
        public ICommand MoreInformationCommand { get; private set; }
        public System.Action MoreInformationAction { get; set; }
        public System.Action NoiseTrackerAction { get; set; }

        /// <summary>
        /// The event aggregator is optional. It is passed only to the noise-tracker wrapper, so
        /// that wrapper may receive null.
        /// </summary>
        public CombinedFeature(ICyveZoLogger logger,
                               IStringServiceManager stringService,
                               IFittingAPIFeaturesHandler featuresHandler,
                               IFittingAPISessionPropertiesHandler sessionHandler,
                               IControlsExtendedFactory controlsExtendedFactory,
                               IEventAggregator eventAggregator = null)
        {
            _Logger = logger;
            _StringService = stringService;
            _FeaturesHandler = featuresHandler;
            _EventAggregator = eventAggregator;
            _SessionHandler = sessionHandler;
            _ControlsExtendedFactory = controlsExtendedFactory;

            MoreInformationCommand = new AnalyticsDelegateCommand(MoreInformationCommandEx,
                                                                       AdvancedFeaturesAutomationIds.FeatureDemoAction);
        }

        /// <summary>
        /// Builds a wrapper for the given side, stores it through the side's setter, marks it as
        /// dummy or not, and recomputes visibility.
        /// </summary>
        public void ChangeFeatureOnCombinedManager(EarSide side, IFeature feature, bool isDummy = false)
        {
            switch (side)
            {
                // Both handles each side in a separate call, right before left, and forces isDummy
                // to false. Each inner call runs SetVisibility itself, so the outer call returns
                // without running it again.
                case EarSide.Both:
                    ChangeFeatureOnCombinedManager(EarSide.Right, feature, false);
                    ChangeFeatureOnCombinedManager(EarSide.Left, feature, false);
                    return;
                case EarSide.Left:
                    LeftFeature = CreateSingleSideFeature(side, feature);
                    LeftFeature.IsDummyFeature = isDummy;
                    break;
                case EarSide.Right:
                    RightFeature = CreateSingleSideFeature(side, feature);
                    RightFeature.IsDummyFeature = isDummy;
                    break;
            }
            // Any other side value, such as None, changes no feature and only recomputes
            // visibility.
            SetVisibility();
        }

        /// <summary>
        /// Visibility is read from the sides once per call. A later change to a side's own
        /// IsVisible has no effect here until this method runs again. For example, left hidden and
        /// right visible gives true.
        /// </summary>
        public void SetVisibility()
        {
            // make it visible if there is at leat one side visible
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
                IsVisible = LeftFeature.IsVisible || RightFeature.IsVisible;
            }
        }

        private void MoreInformationCommandEx()
        {
            MoreInformationAction?.Invoke();
        }

        /// <summary>
        /// Picks the wrapper by feature ID, in this order: combo with image, combo, on/off toggle,
        /// the NoiseTracker ID, and otherwise a slider. Each wrapper gets an automation ID built
        /// from the side name and the feature ID. Most wrappers also give each of their values its
        /// own ID. A null feature returns null, which clears that side when stored.
        /// </summary>
        private SingleSideFeature CreateSingleSideFeature(EarSide side, IFeature feature)
        {
            if (feature == null)
                return null;

            var automationIdBase = string.Empty;

            if (_COMBO_FEATURES_WITH_IMAGE.Contains(feature.FeatureID))
            {
                automationIdBase = AdvancedFeaturesAutomationIds.GetFeatureItemsAutomationIds(side.ToString(), feature.FeatureID);

                var singleSideComboWithImageFeature = new SingleSideComboFeatureWithImage(side,
                    feature, _FeaturesHandler, _SessionHandler, _Logger, _StringService)
                {
                    AutomationId = automationIdBase
                };

                // Each value gets an automation ID that extends the base ID with the value's own
                // ID, taken from the values the wrapper exposes once it is built.
                foreach (var featureValue in singleSideComboWithImageFeature.FeatureValues)
                {
                    featureValue.AutomationId = AdvancedFeaturesAutomationIds.GetFeatureItemsAutomationIds(side.ToString(), feature.FeatureID, featureValue.FeatureValueId);
                }

                return singleSideComboWithImageFeature;
            }

            if (_COMBO_FEATURES.Contains(feature.FeatureID))
            {
                automationIdBase = AdvancedFeaturesAutomationIds.GetFeatureItemsAutomationIds(side.ToString(), feature.FeatureID);

                var singleSideComboFeature = new SingleSideComboFeature(side,
                    feature, _FeaturesHandler, _SessionHandler, _Logger, _StringService)
                {
                    AutomationId = automationIdBase
                };

                foreach (var featureValue in singleSideComboFeature.FeatureValues)
                {
                    featureValue.AutomationId = AdvancedFeaturesAutomationIds.GetFeatureItemsAutomationIds(side.ToString(), feature.FeatureID, featureValue.FeatureValueId);
                }

                return singleSideComboFeature;
            }

            if (_ON_OFF_DISPLAYED_FEATURES.Contains(feature.FeatureID))
            {
                // Toggle features use the action-style automation ID. It goes on the ToggleSwitch
                // control, not on the wrapper, and no per-value IDs are assigned.
                automationIdBase = AdvancedFeaturesAutomationIds.GetFeatureActionAutomationIds(side.ToString(), feature.FeatureID);

                var singleSideToggleSwitchFeature = new SingleSideToggleSwitchFeature(side,
                     feature, _FeaturesHandler, _SessionHandler, _Logger, _StringService, _ControlsExtendedFactory);

                singleSideToggleSwitchFeature.ToggleSwitch.AutomationId = automationIdBase;

                return singleSideToggleSwitchFeature;
            }

            // Exact, case-sensitive match on this single ID.
            if (feature.FeatureID == "NoiseTracker")
            {
                automationIdBase = AdvancedFeaturesAutomationIds.GetFeatureRangeAutomationIds(side.ToString(), feature.FeatureID);

                var singleSideNoiseTrackerFeature = new SingleSideNoiseTrackerFeature(side,
                    feature, _FeaturesHandler, _SessionHandler, _Logger, _StringService, _EventAggregator)
                {
                    AutomationId = automationIdBase,
                    OpenNoiseTrackerCommand = new AnalyticsDelegateCommand(() => NoiseTrackerAction?.Invoke(),
                                                                             side == EarSide.Right ?
                                                                             AdvancedFeaturesAutomationIds.NoiseTrackerRightAction :
                                                                             AdvancedFeaturesAutomationIds.NoiseTrackerLeftAction)
                };

                foreach (var featureValue in singleSideNoiseTrackerFeature.FeatureValues)
                {
                    featureValue.AutomationId = AdvancedFeaturesAutomationIds.GetFeatureRangeAutomationIds(side.ToString(), feature.FeatureID, featureValue.FeatureValueId);
                }

                return singleSideNoiseTrackerFeature;
            }

            // Fallback for every ID not matched above. Note that the slider constructor takes its
            // dependencies in a different order from the other wrappers, with the session handler
            // last.
            automationIdBase = AdvancedFeaturesAutomationIds.GetFeatureRangeAutomationIds(side.ToString(), feature.FeatureID);

            var singleSideSliderFeature = new SingleSideSliderFeature(side,
                feature, _FeaturesHandler, _Logger, _StringService, _SessionHandler)
            {
                AutomationId = automationIdBase
            };

            foreach (var featureValue in singleSideSliderFeature.FeatureValues)
            {
                featureValue.AutomationId = AdvancedFeaturesAutomationIds.GetFeatureRangeAutomationIds(side.ToString(), feature.FeatureID, featureValue.FeatureValueId);
            }

            return singleSideSliderFeature;
        }

        /// <summary>
        /// The check passes whenever either side is null and refuses only two non-null features
        /// with different IDs. For example, a left "Directionality" feature refuses an incoming
        /// right "NoiseTracker", logs a warning and returns false.
        /// </summary>
        private bool CanSetFeature(SingleSideFeature currentFeature, SingleSideFeature oppositeFeature)
        {
            if (currentFeature != null && oppositeFeature != null)
            {
                if (oppositeFeature.FeatureID != currentFeature.FeatureID)
                {
                    _Logger.Log($"Trying to add different feature {currentFeature.FeatureID}when other Feature was '{oppositeFeature.FeatureID}' in CombinedFeature.cs", Category.Warn);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs only after a setter has stored a new value, so AvailableSide already reflects that
        /// value.
        /// </summary>
        private void SetFeature(SingleSideFeature feature)
        {
            if (feature != null)
            {
                FeatureID = feature.FeatureID;

                // for EarSide.Both check the names of left and right features
                if ((AvailableSide == EarSide.Both) && (LeftFeatureName != null) && (RightFeatureName != null))
                {
                    // The comparison is ordinal, so it is case-sensitive: names differing only in
                    // letter case count as not identical.
                    IsFeaturesNamesIdentical = string.Equals(LeftFeatureName.StringValue, RightFeatureName.StringValue,
                                                                                      System.StringComparison
                                                                                           .Ordinal);
                }
            }
        }
    }
}
