/*
 * Builds the advanced-features view model for a fitting. It fetches each ear's current-program
 * advanced features, pairs them by feature ID into CombinedFeature entries, then orders, prunes
 * and adjusts them. InitializeAsync is the entry point and is run again after some edits. It first
 * calls Dispose to drop old handlers and entries, rebuilds the list, applies rule checks (DNR,
 * TSG, compression mode, init free, recommended frequency lowering) and only then subscribes
 * change handlers. The handlers mirror edits to the other ear when the UI is linked or a CROS
 * fitting restricts that ear, push side effects through the fitting API, and publish chart and
 * notification events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse2.FittingInfrastructure;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UI.FeaturesModels;
using CyveZo.Fuse2.UICommon.DataModels;
using CyveZo.Fuse2.GainAdjustment.ViewModels;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.AdvancedFeatures.Models
{
    /// <summary>
    /// Implements IDisposable only to detach its handlers from the current features and clear its
    /// lists. Dispose is also the first step of every InitializeAsync, so the same manager can be
    /// disposed and initialized again any number of times.
    /// </summary>
    public sealed class CombinedFeaturesManager : BindableBase, IDisposable
    {
        /// <summary>
        /// Sizes passed as the Height and Width dialog parameters when MoreInformationAction opens
        /// the feature demo player.
        /// </summary>
        private const int FEATUREDEMO_DIALOG_WIDTH = 800;
        private const int FEATUREDEMO_DIALOG_HEIGHT = 600;

        /// <summary>
        /// Frequencies highlighted on the chart whenever the low-frequency bass boost slider
        /// changes. DisplayLowFrequencyBassBoost copies them into a fresh list for each event.
        /// </summary>
        private readonly List<int> _LOW_BASS_FREQUENCIES = new List<int> { 250, 500, 750, 1000 };

        private readonly ICyveZoLogger _Logger;
        private readonly IFittingAPIFeaturesHandler _FeaturesHandler;
        private readonly IFittingAPIEarToEarHandler _EarToEarHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;
        private readonly IFittingAPIProgramsHandler _ProgramHandler;
        private readonly IFittingAPISpeechInNoiseConverterHandler _SpeechInNoiseHandler;
        private readonly IStringServiceManager _StringService;
        private readonly ICyveZoDialogService _CyveZoDialogService;
        private readonly FittingContext _RegionContext;
        private readonly IEventAggregator _EventAggregator;
        private readonly IConfigMan _Config;
        private readonly IPreferenceService _PreferenceService;

        private readonly AccessoriesFeaturesManager _AccessoryFeaturesManager;
        /// <summary>
        /// Values of the EVFT.PNR.GainDepths feature per ear, read once in InitializeAsync and
        /// passed to ValidateNoiseTrackerClassifiers when the noise tracker slider moves. Null when
        /// that ear has no such feature, and then no classifier write happens for it.
        /// </summary>
        private List<FeatureValue> _LeftClassifierFeatureValues;
        private List<FeatureValue> _RightClassifierFeatureValues;
        /// <summary>
        /// Every demo detail found by TieWithFeatureDemo, handed as a whole to the demo dialog so
        /// it can list all features with a demo and preselect the one that was clicked.
        /// </summary>
        private List<FeatureDemoDetails> _FeatureDemoDetails;

        /// <summary>
        /// True when the fitting API returned a feature list for the right ear's current program.
        /// CreateFeaturesList skips an ear whose flag is false.
        /// </summary>
        private bool _IsRightProgramAvailable;
        public bool IsRightProgramAvailable
        {
            get => _IsRightProgramAvailable;
            set => SetProperty(ref _IsRightProgramAvailable, value);
        }

        private bool _IsLeftProgramAvailable;
        public bool IsLeftProgramAvailable
        {
            get => _IsLeftProgramAvailable;
            set => SetProperty(ref _IsLeftProgramAvailable, value);
        }

        /// <summary>
        /// IDs of features flagged IsMixInFeature, taken from the right ear's list or, when that is
        /// null, from the left's. AttachEventToFeature and DetachEventFromFeature consult it to
        /// route those features to the mix-in handlers. It must therefore be filled before handlers
        /// are attached and still hold the same IDs when they are detached.
        /// </summary>
        public List<string> MixInSharedFeatureIds { get; private set; }

        /// <summary>
        /// Entries shown in the view, one per feature ID, each with a left and a right single-side
        /// feature. The code clears and refills this same instance rather than assigning a new one,
        /// so bindings see item changes instead of a property change.
        /// </summary>
        private ObservableCollection<CombinedFeature> _CombinedFeatures = new ObservableCollection<CombinedFeature>();
        public ObservableCollection<CombinedFeature> CombinedFeatures
        {
            get => _CombinedFeatures;
            set => SetProperty(ref _CombinedFeatures, value);
        }

        /// <summary>
        /// Context shared with the noise tracker dialog. It carries the region context, the dummy
        /// programs, the flags that tell which ear's classifiers changed, and the IsActive flag
        /// that the slider handler checks before mirroring.
        /// </summary>
        public readonly NoiseTrackerDialogContext NoiseTrackerViewContext;

        /// <summary>
        /// True only for the Directionality feature when its current value is marked NeedsBinaural.
        /// In that case the combo handler does not copy the value to the other ear, even when the
        /// UI is linked.
        /// </summary>
        private static bool HasBinauralDirectionalityValue(SingleSideFeature sender)
        {
            return sender != null && sender.FeatureID == "Directionality" && sender.FeatureValue != null && (sender.FeatureValue as FeatureValue).NeedsBinaural;
        }

        /// <summary>
        /// Only stores the services and creates helpers; no fitting API call is made until
        /// InitializeAsync. The string service comes from the configuration, so it is null when
        /// config is null. The accessories manager and the noise tracker context receive the same
        /// services and region context as this class.
        /// </summary>
        public CombinedFeaturesManager(IFittingAPIFeaturesHandler featuresHandler, IFittingAPIEarToEarHandler earToEarHandler, IFittingAPISessionPropertiesHandler sessionHandler,
                                     IFittingAPIProgramsHandler programHandler, IFittingAPISpeechInNoiseConverterHandler speechInNoiseHandler, ICyveZoLogger logger, ICyveZoDialogService cyvezoDialogService, 
                                     FittingContext regionContext, IEventAggregator eventAggregator, IConfigMan config, IPreferenceService preferenceService, IControlsExtendedFactory controlsExtendedFactory)
        {
            _StringService = config?.StrServiceManager;
            _CyveZoDialogService = cyvezoDialogService;
            _RegionContext = regionContext;
            _EventAggregator = eventAggregator;
            _Logger = logger;
            _FeaturesHandler = featuresHandler;
            _EarToEarHandler = earToEarHandler;
            _SessionHandler = sessionHandler;
            _ProgramHandler = programHandler;
            _SpeechInNoiseHandler = speechInNoiseHandler;
            _Config = config;
            _PreferenceService = preferenceService;
            _ControlsExtendedFactory = controlsExtendedFactory;
            MixInSharedFeatureIds = new List<string>();
            _AccessoryFeaturesManager = new AccessoriesFeaturesManager(_Logger, _StringService, _FeaturesHandler, _SessionHandler, _ControlsExtendedFactory);
            NoiseTrackerViewContext = new NoiseTrackerDialogContext
            {
                RegionContext = _RegionContext
            };
        }

        public async Task InitializeAsync()
        {
            // Detaches the handlers from the old entries and clears them before they are replaced.
            // Without this, a re-run would leave the old features wired to this manager while new
            // handlers are added.
            Dispose();
            // The classifier-changed flags start false on each rebuild. The noise tracker slider
            // handler sets them again for the side that moved.
            NoiseTrackerViewContext.IsValueChangedClassifiersLeft = false;
            NoiseTrackerViewContext.IsValueChangedClassifiersRight = false;

            // A null list means that ear has no current program. The availability flags below are
            // derived from this.
            var rightFeatures = await _FeaturesHandler.GetCurrentProgramFeatures(EarSide.Right, UICategories.AdvancedFeature);
            var leftFeatures = await _FeaturesHandler.GetCurrentProgramFeatures(EarSide.Left, UICategories.AdvancedFeature);

            // The gain-depth values are cached here so that SetAllClassifiersValues can use them
            // later without another lookup.
            _LeftClassifierFeatureValues = (_FeaturesHandler.GetProgramFeatureById(EarSide.Left, "EVFT.PNR.GainDepths") as Feature)?.FeatureValues;
            _RightClassifierFeatureValues = (_FeaturesHandler.GetProgramFeatureById(EarSide.Right, "EVFT.PNR.GainDepths") as Feature)?.FeatureValues;

            IsRightProgramAvailable = rightFeatures != null;
            IsLeftProgramAvailable = leftFeatures != null;

            // The mix-in ID list must exist before handlers are attached below. CreateFeaturesList
            // must run before the checks because they look up and hide entries in
            // CombinedFeatures.
            SetMixInSharedList(rightFeatures, leftFeatures);
            CreateFeaturesList(rightFeatures, leftFeatures);

            // Demo matching runs on the full ordered list, before the checks below can remove
            // entries.
            TieWithFeatureDemo();

            // Each check handles the right ear, then the left. The awaits keep the checks in
            // sequence because later checks read what earlier ones changed. For example,
            // CheckTSGCompatibility may reset frequency lowering to LevelOff before
            // CheckForInitFree reads it.
            await CheckForDNRAvailability(EarSide.Both);
            DisplayFeatureSpecificCurves();
            await CheckTSGCompatibility(EarSide.Both);
            await CheckForCompressionMode(EarSide.Both);
            await CheckForInitFree(EarSide.Both);
            CheckFreqLoweringRecommendedValue(EarSide.Both);

            // Handlers are attached only now, so the control changes made by the checks above
            // (ReloadFeature, toggle resets) do not run this class's handlers.
            // AttachEventToFeature ignores a missing side.
            foreach (var combinedFeature in CombinedFeatures)
            {
                AttachEventToFeature(combinedFeature.RightFeature);
                AttachEventToFeature(combinedFeature.LeftFeature);
            }

            // Subscribed once per initialization. Dispose and SetNoiseTrackerViewContext both
            // remove this subscription again.
            NoiseTrackerViewContext.NoiseTrackerValueChanged += NoiseTrackerViewContext_NoiseTrackerValueChanged;
        }

        /// <summary>
        /// Decides, from an ear's Directionality value, whether DNR or the noise tracker pair stays
        /// visible for that ear. Both is split into right then left, and None does nothing. Nothing
        /// changes when the ear has no DNR feature or no Directionality value.
        /// </summary>
        private async Task CheckForDNRAvailability(EarSide side)
        {
            if (side == EarSide.None)
            {
                return;
            }

            if (side == EarSide.Both)
            {
                await CheckForDNRAvailability(EarSide.Right);
                await CheckForDNRAvailability(EarSide.Left);
                return;
            }

            var features = await _FeaturesHandler.GetCurrentProgramFeatures(side, UICategories.AdvancedFeature);
            // The list is fetched again for each ear rather than reused from InitializeAsync, so
            // the check also works on its own for a single side.
            var dnrFeature = features?.FirstOrDefault(f => f.FeatureID == "DNRNoiseReductionMode") as Feature;
            if (dnrFeature != null)
            {
                var directionalFeature = features?.FirstOrDefault(f => f.FeatureID == "Directionality") as Feature;
                var directionalFeatureValue = directionalFeature?.FeatureValue as FeatureValue;
                if (directionalFeatureValue != null)
                {
                    // By default DNR is hidden. Only the Bass7BilateralBeamformer directionality
                    // keeps DNR and hides the noise tracker and impulse noise reduction instead.
                    string featureValueToRemove = directionalFeatureValue.FeatureValueId == "Bass7BilateralBeamformer" ? "NoiseTracker" : "DNRNoiseReductionMode";
                    // A non-binaural session, or DNR unsupported on the sides, overrides that
                    // choice: DNR is switched off in the device program and hidden. Example:
                    // beamformer selected but IsBinaural false gives DNR off and hidden, with the
                    // noise tracker kept.
                    if (!_SessionHandler.IsBinaural || !_SpeechInNoiseHandler.IsDNRSupportedOnSides())
                    {
                        await _SpeechInNoiseHandler.SetDNRModeOffOnCurrentProgram(side);
                        featureValueToRemove = "DNRNoiseReductionMode";
                    }

                    if (featureValueToRemove == "DNRNoiseReductionMode")
                    {
                        RemoveFromFeaturesList(featureValueToRemove, side);
                    }
                    else
                    {
                        // Impulse noise reduction is hidden together with the noise tracker
                        // whenever DNR is kept.
                        RemoveFromFeaturesList("NoiseTracker", side);
                        RemoveFromFeaturesList("ImpulseNoiseReduction", side);
                    }
                }
            }
        }

        private void SetMixInSharedList(IList<IFeature> rightFeatures, IList<IFeature> leftFeatures)
        {
            // Only one ear's list is read, the right one when it exists. A null or empty list
            // leaves the ID list empty after the Clear.
            var features = rightFeatures ?? leftFeatures;
            MixInSharedFeatureIds.Clear();
            if (features != null && features.Any())
                MixInSharedFeatureIds.AddRange(features.Where(feature => (feature as Feature)?.IsMixInFeature == true).Select(feature => feature.FeatureID));
        }

        public Task OpenNoiseTracker()
        {
            // Marking the context active before the dialog opens makes the slider handler skip its
            // CROS and linked mirroring while the flag is set.
            NoiseTrackerViewContext.SetIsActive(true);
            var parameters = new DialogParameters
            {
                { "Title", _StringService.GetString(StringIDs._NOISETRACKER_STRINGID)},
                { "DialogContext", NoiseTrackerViewContext}
            };

            // The dialog receives the shared context itself as its DialogContext parameter,
            // together with a localized title.
            return _CyveZoDialogService?.ShowDialogAsync("AdvancedFeaturesNoiseTrackerView", parameters);
        }

        /// <summary>
        /// Stores the dummy programs in the shared context. It also unsubscribes this manager's
        /// NoiseTrackerValueChanged handler, and the next InitializeAsync subscribes it again.
        /// </summary>
        public void SetNoiseTrackerViewContext(IDummyUIProgram leftDummyProgram, IDummyUIProgram rightDummyProgram)
        {
            NoiseTrackerViewContext.LeftDummyProgram = leftDummyProgram;
            NoiseTrackerViewContext.RightDummyProgram = rightDummyProgram;
            NoiseTrackerViewContext.NoiseTrackerValueChanged -= NoiseTrackerViewContext_NoiseTrackerValueChanged;
        }

        /// <summary>
        /// Toggle switches only have behaviour here for AfxdfsInitFree, and other IDs are ignored.
        /// The async work goes through the Await extension because the event delegate is
        /// synchronous.
        /// </summary>
        private void OnOffFeature_OnFeatureSelectionChanged(SingleSideToggleSwitchFeature sender, EarSide side, bool newValue)
        {
            if (sender == null)
            {
                return;
            }

            switch (sender.FeatureID)
            {
                case "AfxdfsInitFree":
                    ToggleInitFreeValue(sender, side, newValue).Await();
                    break;
                default: break;
            }
        }

        private void ApplyVentCorrection()
        {
            _SessionHandler.RaiseCurrentProgramResponseChanged();
        }

        /// <summary>
        /// Synchronous adapter for the slider event. The bandsplit, frequency lowering, bass boost
        /// and mix-in handlers also route through it, so they share the TSG, CROS, linking and
        /// noise tracker rules.
        /// </summary>
        private void SliderFeature_OnFeatureIndexChanged(SingleSideFeature sender, EarSide side, int newIndex)
        {
            SliderFeature_OnFeatureIndexChangedAsync(sender, side, newIndex).Await();
        }

        /// <summary>
        /// Applies four independent rules in order for a slider change on one ear: TSG versus wind
        /// noise reduction, CROS restriction, linked mirroring, and noise tracker classifiers.
        /// Several of them can apply to the same change.
        /// </summary>
        private async Task SliderFeature_OnFeatureIndexChangedAsync(SingleSideFeature sender, EarSide side, int newIndex)
        {
            // Wind noise reduction beyond index 1 is not kept together with TSG, so TSG is turned
            // off and the user is notified.
            if (IsTsgOn(side) && sender.FeatureID == "WindNoiseReduction.Mode" && newIndex > 1)
            {
                await TurnTsgOff(side);
                DisplayNotificationOnSliderFeatureChange(StringIDs.WindNoiseReductionTSGOff);
            }

            // In a CROS fitting where the opposite ear is restricted, the restricted slider
            // follows this one as long as the index fits its range. Example: newIndex 4 against an
            // opposite Maximum of 3 leaves it unchanged. Skipped while the noise tracker context
            // is active.
            if (_SessionHandler.FittingType == FittingTypes.CROS &&
                _SessionHandler.IsSideRestrictedByFittingType(side.ReturnOppositeSide()) && !NoiseTrackerViewContext.IsActive)
            {
                var oppositeSide = GetOppositeSideFeature(sender, side) as SingleSideSliderFeature;
                if (oppositeSide != null && oppositeSide.FeatureValueIndex != newIndex && oppositeSide.Maximum >= newIndex)
                {
                    oppositeSide.FeatureValueIndex = newIndex;
                }
            }

            if (_RegionContext.IsUILinked && !NoiseTrackerViewContext.IsActive)
            {
                // Only an enabled opposite slider whose index differs is updated.
                if (GetOppositeSideFeature(sender, side) is SingleSideSliderFeature oppositeSideFeature && oppositeSideFeature.IsEnabled &&
                    oppositeSideFeature.FeatureValueIndex != newIndex)
                {
                    // IsUILinked is cleared around the assignment because setting the opposite
                    // index raises that slider's own handler, which would otherwise mirror the
                    // change back to this side.
                    _RegionContext.IsUILinked = false;
                    // The noise tracker is mapped by value ID through SyncFeatureValuesIndex. Any
                    // other slider is clamped to the opposite range: newIndex 5 against a Maximum
                    // of 3 gives 3.
                    oppositeSideFeature.FeatureValueIndex = sender.FeatureID == "NoiseTracker" ? SyncFeatureValuesIndex(sender, oppositeSideFeature, newIndex) : int.Min(newIndex, oppositeSideFeature.Maximum);
                    _RegionContext.IsUILinked = true;
                }
            }

            // A noise tracker change also rewrites the ear's gain-depth classifiers and marks that
            // ear as changed in the dialog context.
            if (sender.FeatureID == "NoiseTracker")
            {
                await SetAllClassifiersValues(side, sender.FeatureValue as FeatureValue);
                if (side == EarSide.Left)
                {
                    NoiseTrackerViewContext.IsValueChangedClassifiersLeft = true;
                }

                if (side == EarSide.Right)
                {
                    NoiseTrackerViewContext.IsValueChangedClassifiersRight = true;
                }
            }
        }

        /// <summary>
        /// Returns the 1-based index on the opposite slider that shows the same noise tracker value
        /// as the sender's 1-based newIndex. It keeps newIndex when both ears use the same program
        /// index and the value IDs at that position match; otherwise it searches the opposite
        /// values by ID. Example: the sender has X at position 3 and the opposite has X at position
        /// 2, so 2 is returned. If X is absent, the opposite's current index comes back unchanged.
        /// </summary>
        private int SyncFeatureValuesIndex(SingleSideFeature sender, SingleSideSliderFeature oppositeSide, int newIndex)
        {
            var returnIndex = oppositeSide.FeatureValueIndex;
            if (oppositeSide.Maximum >= newIndex && _ProgramHandler.IsCurrentProgramIndexSameOnSides() && sender.FeatureValues[newIndex - 1].FeatureValueId.CompareTo(oppositeSide.FeatureValues[newIndex - 1].FeatureValueId) == 0)
            {
                returnIndex = newIndex;
            }

            if (returnIndex != newIndex)
            {
                // Scans the first Maximum entries of the opposite list and returns the 1-based
                // position of the first ID match.
                for (int i = 0; i < oppositeSide.Maximum; i++)
                {
                    if (sender.FeatureValues[newIndex - 1].FeatureValueId.CompareTo(oppositeSide.FeatureValues[i].FeatureValueId) == 0)
                    {
                        returnIndex = i + 1;
                        break;
                    }
                }
            }

            return returnIndex;
        }

        private void ComboFeature_OnFeatureValueChanged(SingleSideComboFeature sender, EarSide side, object newValue)
        {
            ComboFeature_OnFeatureValueChangedAsync(sender, side, newValue).Await();
        }

        /// <summary>
        /// Keeps a combo choice consistent across ears and handles the side effects of a
        /// Directionality change.
        /// </summary>
        private async Task ComboFeature_OnFeatureValueChangedAsync(SingleSideComboFeature sender, EarSide side, object newValue)
        {
            if (sender == null)
            {
                return;
            }

            // Linked mirroring copies the value by ID to an opposite combo that is enabled, or to
            // any opposite combo in CROS. A binaural Directionality value is not mirrored here.
            // When no opposite value has the same ID, the opposite selection is left as it was.
            if (_RegionContext.IsUILinked && !HasBinauralDirectionalityValue(sender))
            {
                var oppositeSide = GetOppositeSideFeature(sender, side) as SingleSideComboFeature;
                if (oppositeSide != null && 
                    (oppositeSide.IsEnabled || _SessionHandler.FittingType == FittingTypes.CROS) &&
                    oppositeSide.SelectedFeatureValue != newValue)
                {
                    var selectedFeatureValue =
                        oppositeSide.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == (newValue as FeatureValue)?.FeatureValueId);
                    if (selectedFeatureValue != null)
                    {
                        oppositeSide.SelectedFeatureValue = selectedFeatureValue;
                    }
                }
            }
            else if (!_RegionContext.IsUILinked)
            {
                // With the UI unlinked, a CROS fitting still copies the value by ID to a disabled
                // opposite combo.
                if (_SessionHandler.FittingType == FittingTypes.CROS)
                {
                    if (GetOppositeSideFeature(sender, side) is SingleSideComboFeature oppositeSideFeature &&
                        oppositeSideFeature.IsEnabled == false && oppositeSideFeature.SelectedFeatureValue != newValue)
                    {
                        var selectedFeatureValue =
                            oppositeSideFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == (newValue as FeatureValue)?.FeatureValueId);
                        oppositeSideFeature.SelectedFeatureValue = selectedFeatureValue;
                    }
                }

                // An unlinked Directionality change rebuilds the whole list at once, because the
                // DNR and noise tracker entries depend on Directionality.
                if (sender.Feature != null && sender.Feature.FeatureID == "Directionality")
                {
                    await InitializeAsync();
                }
            }

            // Any Directionality change that has a value then remaps DNR on both ears, rebuilds
            // the list and synchronizes the device, in that order.
            if (sender.Feature != null && sender.Feature.FeatureID == "Directionality" && sender.Feature.FeatureValue != null)
            {
                await SetDNRandPNRSlidersIfNeeded(sender, side);
                await _SessionHandler.SynchronizeWithDevice();
                _Logger.Log(" *** Hassium new  Value: " + (sender.Feature.FeatureValue as FeatureValue).FeatureValueId, Category.Debug);
            }
        }

        /// <summary>
        /// Remaps DNR for the changed ear and then for its opposite, passing the same sender. It
        /// then rebuilds the list so that DNR and noise tracker visibility follow the new
        /// Directionality.
        /// </summary>
        private async Task SetDNRandPNRSlidersIfNeeded(SingleSideComboFeature sender, EarSide side)
        {
            await SetDNRSlidersIfNeeded(sender, side);
            var oppositeSide = side == EarSide.Right ? EarSide.Left : EarSide.Right;
            await SetDNRSlidersIfNeeded(sender, oppositeSide);
            await InitializeAsync();
        }

        /// <summary>
        /// Passes the combo's value as the old value and its feature's value as the new value to
        /// MapAndSetDNRModeOnCurrentProgram. It returns without a call when either one is not a
        /// FeatureValue.
        /// </summary>
        private async Task SetDNRSlidersIfNeeded(SingleSideComboFeature sender, EarSide side)
        {
            if (sender?.Feature == null || !(sender.FeatureValue is IFeatureValue))
            {
                return;
            }

            var newFeatureValue = sender?.Feature?.FeatureValue as FeatureValue;
            var oldFeatureValue = ((sender as SingleSideComboFeature)?.FeatureValue as FeatureValue);

            if (newFeatureValue == null || oldFeatureValue == null)
                return;
            await _SpeechInNoiseHandler.MapAndSetDNRModeOnCurrentProgram(side, oldFeatureValue, newFeatureValue);
        }

        private async Task SetAllClassifiersValues(EarSide side, FeatureValue featureValue)
        {
            // Uses the cached gain-depth values of the given ear. With no noise tracker value, or
            // no cached values, nothing is written.
            var classifierFeatureValues = side == EarSide.Left ? _LeftClassifierFeatureValues : _RightClassifierFeatureValues;
            if (featureValue != null && classifierFeatureValues != null && classifierFeatureValues.Any())
            {
                // The handler validates the classifiers against the chosen noise tracker value,
                // and the result is written as an array to that ear's current program.
                var classifiers = _FeaturesHandler.ValidateNoiseTrackerClassifiers(featureValue, classifierFeatureValues).ToArray();
                await _FeaturesHandler.SetFeatureOnCurrentProgram(side, "EVFT.PNR.GainDepths", classifiers);
            }
        }


        /// <summary>
        /// Updates the noise tracker sliders from the dialog's event: Value goes to the right
        /// slider and OldValue to the left. A missing entry, or a side that is not a slider, is
        /// skipped.
        /// </summary>
        private void NoiseTrackerViewContext_NoiseTrackerValueChanged(object sender, EventArgs<SingleSideComboFeature, SingleSideComboFeature> e)
        {
            var combinedVeatureLevel = CombinedFeatures.FirstOrDefault(cf => cf.FeatureID == "NoiseTracker");
            if (combinedVeatureLevel != null)
            {
                if (combinedVeatureLevel.RightFeature is SingleSideSliderFeature right)
                {
                    right.ConvertFeatureValueToIndex(e?.Value?.FeatureValue);
                }

                if (combinedVeatureLevel.LeftFeature is SingleSideSliderFeature left)
                {
                    left.ConvertFeatureValueToIndex(e?.OldValue?.FeatureValue);
                }
            }
        }

        private void BandSplit_FeatureValueIndexChanged(SingleSideSliderFeature sender, EarSide side, int newIndex)
        {
            BandSplit_FeatureValueIndexChangedAsync(sender, side, newIndex).Await();
        }

        /// <summary>
        /// Runs the common slider rules, then lets the ear-to-ear handler react to the new
        /// bandsplit and highlights the cut-off frequency for the sender's ear.
        /// </summary>
        private async Task BandSplit_FeatureValueIndexChangedAsync(SingleSideSliderFeature sender, EarSide side, int newIndex)
        {
            SliderFeature_OnFeatureIndexChanged(sender, side, newIndex);
            await _EarToEarHandler.HandleBandsplitChanged(side);
            DisplayBandSplitFrequency(sender);

            // In CROS with the opposite ear restricted, the common rules and the bandsplit
            // handling run again for the opposite ear, with the same sender.
            if (_SessionHandler.FittingType == FittingTypes.CROS &&
                _SessionHandler.IsSideRestrictedByFittingType(side.ReturnOppositeSide()))
            {
                var oppositeSide = side.ReturnOppositeSide();
                SliderFeature_OnFeatureIndexChanged(sender, oppositeSide, newIndex);
                await _EarToEarHandler.HandleBandsplitChanged(oppositeSide);
            }
        }

        private void FrequencyLowering_FeatureValueIndexChanged(SingleSideSliderFeature sender, EarSide side, int newIndex)
        {
            FrequencyLowering_FeatureValueIndexChangedAsync(sender, side, newIndex).Await();
        }

        /// <summary>
        /// Acts only for FreqLow.Level. Any value other than LevelOff turns automatic init free off
        /// on all programs of that ear and, above index 1, turns TSG off. Both states are read
        /// before either is changed, so the notification reflects what was on before.
        /// </summary>
        private async Task FrequencyLowering_FeatureValueIndexChangedAsync(SingleSideSliderFeature sender, EarSide side, int newIndex)
        {
            if (sender != null && sender.FeatureID == "FreqLow.Level")
            {
                SliderFeature_OnFeatureIndexChanged(sender, side, newIndex);
                DisplayFrequencyLoweringFrequency(sender);

                var featureValueId = (sender.FeatureValue as FeatureValue)?.FeatureValueId;
                if (featureValueId != null && featureValueId != "LevelOff")
                {
                    var initFree = GetSingleSideFeature("AfxdfsInitFree", side) as SingleSideToggleSwitchFeature;
                    var isTsgOn = IsTsgOn(side);
                    var shouldDisplayNotification = initFree?.ToggleSwitch?.IsChecked == true;
                    if (shouldDisplayNotification)
                    {
                        // Both the per-program value and the shared init free value are cleared,
                        // and the toggle is reset to match.
                        await _FeaturesHandler.SetFeatureOnAllPrograms(side, "AfxdfsInitFree", false);
                        await _FeaturesHandler.SetInitFreeSharedValue(side, false);
                        ReloadFeature(side, "AfxdfsInitFree", false);
                    }

                    if (isTsgOn && newIndex > 1)
                    {
                        await TurnTsgOff(side);
                    }

                    // Notification choice: init free and TSG both on gives 8246, only init free
                    // gives 8204, only TSG gives 10068. These match
                    // AutoDfsTsgDisabledNotification, AutoDfsDisabledNotification and
                    // FreqLoweringTSGDisabledNotification in StringIDs.
                    if (shouldDisplayNotification && isTsgOn)
                    {
                        DisplayNotificationOnSliderFeatureChange("8246");
                    }
                    else if (shouldDisplayNotification)
                    {
                        DisplayNotificationOnSliderFeatureChange("8204");
                    }
                    else if (isTsgOn)
                    {
                        DisplayNotificationOnSliderFeatureChange("10068");
                    }
                }
            }
        }

        /// <summary>
        /// With the UI linked, copies the index to the opposite accessories feature when that
        /// feature is enabled or the fitting is CROS, and only when the index differs.
        /// </summary>
        private void AccesoriesFeature_OnFeatureIndexChanged(SingleSideAccessoriesFeature sender, EarSide side,
            int newIndex)
        {
            if (_RegionContext != null && _RegionContext.IsUILinked)
            {
                if (GetOppositeSideFeature(sender, side) is SingleSideAccessoriesFeature oppositeSideFeature)
                {
                    if (oppositeSideFeature.IsEnabled == true || _SessionHandler.FittingType == FittingTypes.CROS)
                    {
                        if (oppositeSideFeature.FeatureValueIndex != newIndex)
                        {
                            oppositeSideFeature.FeatureValueIndex = newIndex;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used for BeamWidthLevel. When linked, the image tuple whose Item1 has the same value ID
        /// is selected on an enabled opposite combo, or on any opposite combo in CROS. When
        /// unlinked in CROS with a restricted opposite ear, only a disabled opposite combo is
        /// updated.
        /// </summary>
        private void ComboFeatureWithImage_OnFeatureValueChanged(SingleSideComboFeature sender, EarSide side,
            object newValue)
        {
            if (_RegionContext != null && _RegionContext.IsUILinked)
            {
                if (GetOppositeSideFeature(sender, side) is SingleSideComboFeatureWithImage oppositeSideFeature &&
                    (oppositeSideFeature.IsEnabled == true ||
                     _SessionHandler.FittingType == FittingTypes.CROS) &&
                    oppositeSideFeature.SelectedFeatureValue != newValue)
                {
                    var selectedFeatureValueWithImage =
                        oppositeSideFeature.FeatureValuesWithImage.FirstOrDefault(fv =>
                            fv.Item1.FeatureValueId == (newValue as FeatureValue)?.FeatureValueId);
                    oppositeSideFeature.FeatureValueWithImage = selectedFeatureValueWithImage;
                }
            }
            else if (_SessionHandler.FittingType == FittingTypes.CROS &&
                     _SessionHandler.IsSideRestrictedByFittingType(side.ReturnOppositeSide()))
            {
                if (GetOppositeSideFeature(sender, side) is SingleSideComboFeatureWithImage oppositeSideFeature &&
                    oppositeSideFeature.IsEnabled == false)
                {
                    var selectedFeatureValueWithImage =
                        oppositeSideFeature.FeatureValuesWithImage.FirstOrDefault(fv =>
                            fv.Item1.FeatureValueId == (newValue as FeatureValue)?.FeatureValueId);
                    oppositeSideFeature.FeatureValueWithImage = selectedFeatureValueWithImage;
                }
            }
        }

        /// <summary>
        /// Runs the common slider rules, then highlights the fixed low-frequency band on the chart
        /// for that ear.
        /// </summary>
        private void LowFrequencyBassBoost_FeatureValueIndexChanged(SingleSideSliderFeature sender, EarSide side, int newIndex)
        {
            SliderFeature_OnFeatureIndexChanged(sender, side, newIndex);
            DisplayLowFrequencyBassBoost(sender);
        }

        /// <summary>
        /// Finds the paired entry by feature ID. Left gives the right feature and any other side
        /// gives the left one. Returns null when the feature is null or its ID has no entry.
        /// </summary>
        private SingleSideFeature GetOppositeSideFeature(SingleSideFeature singleFeature, EarSide side)
        {
            var combinedFeature = CombinedFeatures.FirstOrDefault(cf => cf.FeatureID == singleFeature?.FeatureID);
            if (combinedFeature != null)
            {
                return side == EarSide.Left ? combinedFeature.RightFeature : combinedFeature.LeftFeature;
            }

            return null;
        }

        /// <summary>
        /// Only for FreqLow.Level with a FeatureValue. Asks the features handler for the evaluation
        /// graph values of the feature's ear and publishes them in FrequencyLoweringChanged.
        /// </summary>
        private void DisplayFrequencyLoweringFrequency(SingleSideFeature feature)
        {
            if (feature?.FeatureValue is FeatureValue && feature.FeatureID == "FreqLow.Level")
            {
                _FeaturesHandler.GetFrequencyLoweringEvaluationGraph(feature.Side, out var gc, out var sp, out var ep);
                _EventAggregator.GetEvent<FrequencyLoweringChanged>().Publish(new GenericEventArgs<EarSide, string, short?, short?>(feature.Side, gc, sp, ep));
            }
        }

        /// <summary>
        /// Maps the current value's RatatoskID to a cut-off frequency from the handler's dictionary
        /// and asks the chart to highlight that single frequency. A null dictionary or an unknown
        /// ID publishes nothing.
        /// </summary>
        private void DisplayBandSplitFrequency(SingleSideFeature feature)
        {
            if (feature?.FeatureValue is FeatureValue)
            {
                var handle = ((FeatureValue)feature.FeatureValue).RatatoskID;
                List<int> highlightedFrequencies = new List<int>();

                Dictionary<string, int> frequencyList = _FeaturesHandler.GetBandSplitCutOffFrequencies(feature.Side);
                if (frequencyList != null && frequencyList.ContainsKey(handle))
                {
                    var frequency = _FeaturesHandler.GetBandSplitCutOffFrequencies(feature.Side)[handle];
                    highlightedFrequencies.Add(frequency);
                    _EventAggregator.GetEvent<FrequenciesHighlightRequestEvent>().Publish(new ChartContext() { Side = feature.Side, Frequencies = highlightedFrequencies});
                }
            }
        }

        /// <summary>
        /// Chooses handlers by feature type and ID, and only the first matching branch applies.
        /// DetachEventFromFeature repeats the same branching, so both methods must change together,
        /// or a handler would stay attached.
        /// </summary>
        private void AttachEventToFeature(SingleSideFeature feature)
        {
            if (feature != null)
            {
                if (feature is SingleSideComboFeature)
                {
                    if (feature.FeatureID == "BeamWidthLevel")
                    {
                        if (feature is SingleSideComboFeatureWithImage singleSideComboFeatureWithImage)
                        {
                            singleSideComboFeatureWithImage.OnFeatureValueChanged += ComboFeatureWithImage_OnFeatureValueChanged;
                        }
                    }
                    else
                    {
                        var comboboxFeature = feature as SingleSideComboFeature;
                        comboboxFeature.OnFeatureValueChanged += ComboFeature_OnFeatureValueChanged;
                    }
                }
                else if (feature is SingleSideAccessoriesFeature)
                {
                    // Mix-in accessories features get the mix-in handlers instead of the plain
                    // accessories index handler.
                    if (MixInSharedFeatureIds.Contains(feature.FeatureID))
                    {
                        AttachEventToMixInFeature(feature);
                    }
                    else
                    {
                        var sliderFeature = feature as SingleSideAccessoriesFeature;
                        sliderFeature.OnFeatureIndexChanged += AccesoriesFeature_OnFeatureIndexChanged;
                    }
                }
                else if (feature is SingleSideSliderFeature)
                {
                    var sliderFeature = feature as SingleSideSliderFeature;
                    if (sliderFeature.FeatureID == "BandsplitBassLevel")
                    {
                        sliderFeature.OnFeatureIndexChanged += BandSplit_FeatureValueIndexChanged;
                    }
                    else if (sliderFeature.FeatureID == "FreqLow.Level")
                    {
                        sliderFeature.OnFeatureIndexChanged += FrequencyLowering_FeatureValueIndexChanged;
                    }
                    else if (sliderFeature.FeatureID == "JALLERIX.LFBassboost")
                    {
                        sliderFeature.OnFeatureIndexChanged += LowFrequencyBassBoost_FeatureValueIndexChanged;
                    }
                    else if (MixInSharedFeatureIds.Contains(sliderFeature.FeatureID))
                    {
                        sliderFeature.OnFeatureIndexChanged += MixInShared_FeatureValueIndexChanged;
                    }
                    else
                    {
                        sliderFeature.OnFeatureIndexChanged += SliderFeature_OnFeatureIndexChanged;
                    }
                }
                else if (feature is SingleSideToggleSwitchFeature)
                {
                    var toggleSwitchFeature = feature as SingleSideToggleSwitchFeature;
                    toggleSwitchFeature.OnToggleSwitchChanged += OnOffFeature_OnFeatureSelectionChanged;
                }
            }
        }

        /// <summary>
        /// Mix-in accessories features need both the index handler and the remote-control mute
        /// handler.
        /// </summary>
        private void AttachEventToMixInFeature(SingleSideFeature feature)
        {
            var accessoryFeature = feature as SingleSideAccessoriesFeature;
            accessoryFeature.OnFeatureIndexChanged += MixInShared_FeatureValueIndexChanged;
            accessoryFeature.OnRemoteControlMuteFeatureChanged += MixInShared_RemoteControlMuteChanged;
        }

        /// <summary>
        /// Only mix-in features forward the mute state to the shared streaming value for that ear.
        /// </summary>
        private void MixInShared_RemoteControlMuteChanged(IFeature sender, EarSide side, bool value)
        {
            if ((sender as Feature)?.IsMixInFeature == true)
            {
                _FeaturesHandler.SetMixInStreamingSharedValue(sender as Feature, side, value).Await();
            }
        }

        /// <summary>
        /// Runs the common slider rules, then stores the new value as the shared mix-in streaming
        /// value. Senders that are not mix-in features are ignored.
        /// </summary>
        private void MixInShared_FeatureValueIndexChanged(SingleSideSliderFeature sender, EarSide side, int newIndex)
        {
            if ((sender?.Feature as Feature)?.IsMixInFeature == true)
            {
                SliderFeature_OnFeatureIndexChanged(sender, side, newIndex);
                _FeaturesHandler.SetMixInStreamingSharedValue(sender.Feature, side, sender.FeatureValue).Await();
            }
        }

        private void DisplayLowFrequencyBassBoost(SingleSideFeature feature)
        {
            if (feature?.FeatureValue is FeatureValue && feature.FeatureID == "JALLERIX.LFBassboost")
            {
                // A new list each time, so event receivers never hold the field itself.
                var audiogramFrequencies = new List<int>();
                audiogramFrequencies.AddRange(_LOW_BASS_FREQUENCIES);

                _EventAggregator.GetEvent<FrequenciesHighlightRequestEvent>().Publish(new ChartContext() { Side = feature.Side, Frequencies = audiogramFrequencies });
            }
        }

        /// <summary>
        /// Rebuilds CombinedFeatures. Right then left entries go into a local collection, CROS
        /// aligns the transmitter's Directionality, and accessory entries for demo are added.
        /// OrderFeatures then copies into CombinedFeatures only the IDs listed in
        /// OrderedConstants.AdvancedFeaturesOrder, in that order. With both lists null, the visible
        /// list stays empty.
        /// </summary>
        private void CreateFeaturesList(IList<IFeature> rightFeatures, IList<IFeature> leftFeatures)
        {
            CombinedFeatures?.Clear();
            var combinedFeatures = new ObservableCollection<CombinedFeature>();

            if (rightFeatures == null && leftFeatures == null)
            {
                return;
            }

            CreateFeaturesList(combinedFeatures, IsRightProgramAvailable, rightFeatures, EarSide.Right);
            CreateFeaturesList(combinedFeatures, IsLeftProgramAvailable, leftFeatures, EarSide.Left);
            // In CROS, the transmitter ear's Directionality is made to match the receiver ear.
            if (_SessionHandler.FittingType == FittingTypes.CROS)
            {
                SetTxDirectionalToRxValue(combinedFeatures);
            }

            _AccessoryFeaturesManager.AddAccessoryFeature(combinedFeatures, FeatureRestrictionType.OnlyForDemo, rightFeatures, leftFeatures);
            OrderFeatures(combinedFeatures);
        }

        /// <summary>
        /// Runs only when the CROS transmitter side is a single ear and both Directionality sides
        /// exist. The transmitter takes the receiver's visibility and the value with the same ID.
        /// Example: a Left transmitter makes the right feature the receiver.
        /// </summary>
        private void SetTxDirectionalToRxValue(ObservableCollection<CombinedFeature> combinedFeatures)
        {
            var side = _SessionHandler.GetCrosTxSide();
            if (!side.IsMonaural())
            {
                return;
            }

            var combinedDirectional = combinedFeatures?.FirstOrDefault(cf => cf.FeatureID == "Directionality");
            if (combinedDirectional?.LeftFeature != null && combinedDirectional.RightFeature != null)
            {
                var txSingleSide = side == EarSide.Left ? combinedDirectional.LeftFeature as SingleSideComboFeature : combinedDirectional.RightFeature as SingleSideComboFeature;
                var rxSingleSide = side == EarSide.Left ? combinedDirectional.RightFeature as SingleSideComboFeature : combinedDirectional.LeftFeature as SingleSideComboFeature;
                var rxFeatureValue = rxSingleSide?.FeatureValue as FeatureValue;
                var txFeatureValue = txSingleSide?.FeatureValue as FeatureValue;
                if (rxFeatureValue != null && txFeatureValue != null)
                {
                    txSingleSide.IsVisible = rxSingleSide.IsVisible;
                    txFeatureValue = txSingleSide.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == rxFeatureValue.FeatureValueId);
                    txSingleSide.SelectedFeatureValue = txFeatureValue;
                }
            }
        }

        /// <summary>
        /// Adds each feature of one ear except accessory features and the remote control mute
        /// master. An exception is logged, and the entries added before it stay in the collection.
        /// </summary>
        private void CreateFeaturesList(ObservableCollection<CombinedFeature> combinedFeatures, bool isProgramAvailable,
            IList<IFeature> features, EarSide side)
        {
            try
            {
                if (isProgramAvailable && features != null && side != EarSide.None)
                {
                    foreach (var feature in features)
                    {
                        if (ShouldAddFeature(feature))
                        {
                            AddToCombinedFeatures(combinedFeatures, feature, side);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        private bool ShouldAddFeature(IFeature feature)
        {
            return !AccessoriesFeaturesManager.IsAccessoryFeature(feature) && !IsDAITelMicRemoteControlMute(feature);
        }

        private bool IsDAITelMicRemoteControlMute(IFeature feature)
        {
            return feature?.FeatureID == "Tel.RemoteControlMute.Master";
        }

        /// <summary>
        /// Merges by feature ID. The first ear processed, the right one, creates the entry and the
        /// second fills in its other side. New entries get a NoiseTrackerAction that opens the
        /// noise tracker dialog.
        /// </summary>
        private void AddToCombinedFeatures(ObservableCollection<CombinedFeature> combinedFeatures, IFeature feature, EarSide side)
        {
            // DNR is pruned before it is placed in the entry, so the entry only ever sees the
            // reduced value list.
            if (feature.FeatureID == "DNRNoiseReductionMode")
            {
                RemoveOffValueFromDNR(feature as Feature, side);
            }

            var combinedFeature = combinedFeatures?.FirstOrDefault(cf => cf.FeatureID == feature.FeatureID);
            if (combinedFeature == null)
            {
                combinedFeature = new CombinedFeature(_Logger, _StringService, _FeaturesHandler, _SessionHandler, _ControlsExtendedFactory, _EventAggregator)
                {
                    NoiseTrackerAction = () => { OpenNoiseTracker().Await(); }
                };
                combinedFeatures.Add(combinedFeature);
            }
            combinedFeature.ChangeFeatureOnCombinedManager(side, feature);
        }

        /// <summary>
        /// For a single ear whose DNR feature has more than one value, removes the Off value from
        /// the feature's own list so Off is not offered. With one value or fewer, the list is left
        /// untouched.
        /// </summary>
        private void RemoveOffValueFromDNR(Feature feature, EarSide side)
        {
            if (!side.IsMonaural() || feature?.FeatureValues == null ||
                feature.FeatureValues.Count <= 1)
            {
                return;
            }

            var featureValueToRemove = feature?.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "Off");
            if (featureValueToRemove != null)
            {
                feature.FeatureValues.Remove(featureValueToRemove);
            }
        }

        /// <summary>
        /// IDs absent from AdvancedFeaturesOrder are dropped here, so a new feature is shown only
        /// once its ID is in that order list.
        /// </summary>
        private void OrderFeatures(ObservableCollection<CombinedFeature> combinedFeatures)
        {
            foreach (var featureId in OrderedConstants.AdvancedFeaturesOrder)
            {
                var combinedFeature = combinedFeatures?.FirstOrDefault(cf => cf.FeatureID == featureId);
                if (combinedFeature != null)
                {
                    CombinedFeatures.Add(combinedFeature);
                }
            }
        }

        /// <summary>
        /// Publishes the initial frequency lowering graph and bandsplit highlight for both ears
        /// after the list is built.
        /// </summary>
        private void DisplayFeatureSpecificCurves()
        {
            var frequencyLoweringCombinedFeature = CombinedFeatures.FirstOrDefault(cf => cf.FeatureID == "FreqLow.Level");
            if (frequencyLoweringCombinedFeature != null)
            {
                DisplayFrequencyLoweringFrequency(frequencyLoweringCombinedFeature.RightFeature);
                DisplayFrequencyLoweringFrequency(frequencyLoweringCombinedFeature.LeftFeature);
            }

            var bandSplitCombinedFeature =
                CombinedFeatures.FirstOrDefault(cf => cf.FeatureID == "BandsplitBassLevel");
            if (bandSplitCombinedFeature != null)
            {
                DisplayBandSplitFrequency(bandSplitCombinedFeature.RightFeature);
                DisplayBandSplitFrequency(bandSplitCombinedFeature.LeftFeature);
            }
        }

        /// <summary>
        /// Hides one compression-related entry per ear: SemiLinear or WDRC hides
        /// CompressionLimitMode, and Linear hides AGCI. Other values, or a missing feature, hide
        /// nothing.
        /// </summary>
        private async Task CheckForCompressionMode(EarSide side)
        {
            if (side == EarSide.None)
            {
                return;
            }

            if (side == EarSide.Both)
            {
                await CheckForCompressionMode(EarSide.Right);
                await CheckForCompressionMode(EarSide.Left);
                return;
            }

            var features = await _FeaturesHandler.GetCurrentProgramFeatures(side, UICategories.AdvancedFeature);
            var compressionModefeature = features?.FirstOrDefault(f => f.FeatureID == "JALLERIX.CompressionMode") as Feature;
            if (compressionModefeature != null)
            {
                var compressionModefeatureValue = compressionModefeature.FeatureValue as FeatureValue;
                if (compressionModefeatureValue != null)
                {
                    if (compressionModefeatureValue.FeatureValueId == "SemiLinear" ||
                        compressionModefeatureValue.FeatureValueId == "WDRC")
                    {
                        RemoveFromFeaturesList("CompressionLimitMode", side);
                    }
                    else if (compressionModefeatureValue.FeatureValueId == "Linear")
                    {
                        RemoveFromFeaturesList("AGCI", side);
                    }
                }
            }
        }

        /// <summary>
        /// Hides one ear's feature. The entry is removed from the list only when SetVisibility then
        /// leaves it not visible.
        /// </summary>
        private void RemoveFromFeaturesList(string featureID, EarSide side)
        {
            var combinedFeature = CombinedFeatures.FirstOrDefault(cf => cf.FeatureID == featureID);
            if (combinedFeature != null)
            {
                var singleFeature = side == EarSide.Right ? combinedFeature.RightFeature : combinedFeature.LeftFeature;
                if (singleFeature != null)
                {
                    singleFeature.IsVisible = false;
                }
                combinedFeature.SetVisibility();
                if (!combinedFeature.IsVisible)
                {
                    CombinedFeatures.Remove(combinedFeature);
                }
            }
        }

        /// <summary>
        /// Matches each entry to a marketing feature by its name string ID or by NeededID, then
        /// attaches demo details and a MoreInformationAction and collects all details for the
        /// dialog. Disabled-mode tooltips are set in the same pass, so they are only set when
        /// marketing features exist.
        /// </summary>
        private void TieWithFeatureDemo()
        {
            if (CombinedFeatures != null && CombinedFeatures.Any())
            {
                // Replaced on each run so the dialog only lists details from the current entries.
                _FeatureDemoDetails = new List<FeatureDemoDetails>();
                var marketingFeatures = _Config?.GetAllMarketingFeatures();
                if (marketingFeatures != null && marketingFeatures.Any())
                {
                    foreach (var combinedFeature in CombinedFeatures)
                    {
                        var id = combinedFeature.CombinedFeatureName.StringID;
                        var correspondingMarketingFeature = marketingFeatures.FirstOrDefault(mf => mf.ExplanationHeader.StringID == id || combinedFeature.FeatureID == mf.NeededID);
                        if (correspondingMarketingFeature != null)
                        {
                            combinedFeature.HasDemo = true;
                            combinedFeature.DemoDetail = new FeatureDemoDetails
                            {
                                FeatureName = correspondingMarketingFeature.ExplanationHeader,
                                FeatureExplanation = correspondingMarketingFeature.ExplanationText,
                                VideoSource = correspondingMarketingFeature.VideoSource,
                                CanShowMore = true
                            };

                            // The lambda captures this iteration's entry, so each row opens the
                            // demo positioned on its own detail.
                            combinedFeature.MoreInformationAction = () =>
                            {
                                MoreInformationAction(combinedFeature).Await();
                            };

                            _FeatureDemoDetails.Add(combinedFeature.DemoDetail);
                        }

                        SetDisabledModeToolTip(combinedFeature.RightFeature);
                        SetDisabledModeToolTip(combinedFeature.LeftFeature);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the demo dialog only when the entry has a demo and the ShowFeatureDemo preference
        /// is true. The title differs for entries that have a video source.
        /// </summary>
        private async Task MoreInformationAction(CombinedFeature combinedFeature)
        {
            var showFeatureDemo = _PreferenceService.GetValue<bool>("ShowFeatureDemo");
            if (combinedFeature?.HasDemo == true && showFeatureDemo)
            {
                var featureDemoDetailsContext = new FeatureDemoDetailsContext { Items = _FeatureDemoDetails, SelectedItem = combinedFeature.DemoDetail };
                var title = combinedFeature.DemoDetail.VideoSource != null ? _StringService.GetString(StringIDs.FeatureDemoPlayer) : _StringService.GetString(StringIDs.FeatureDemo);
                var parameters = new DialogParameters
                {
                    { "Title", title},
                    { "DialogContext", featureDemoDetailsContext },
                    { "Height", FEATUREDEMO_DIALOG_HEIGHT },
                    { "Width", FEATUREDEMO_DIALOG_WIDTH }
                };
                await (_CyveZoDialogService?.ShowDialogAsync("FeatureDemoPlayer", parameters) ?? Task.CompletedTask);
            }
        }

        /// <summary>
        /// Only disabled features get a tooltip here, and only AfxdfsInitFree and DFS have one.
        /// </summary>
        private void SetDisabledModeToolTip(SingleSideFeature singleSideFeature)
        {
            if (singleSideFeature != null && !singleSideFeature.IsEnabled)
            {
                switch (singleSideFeature.FeatureID)
                {
                    case "AfxdfsInitFree":
                        singleSideFeature.ToolTip = _StringService.GetString(StringIDs._DISABLED_INITFREE);
                        break;
                    case "DFS":
                        singleSideFeature.ToolTip = _StringService.GetString(StringIDs._DISABLED_DFS);
                        break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// When TSG is on and its noise level is nonzero, wind noise reduction is shown as Off and
        /// frequency lowering as LevelOff for that ear, and then the mic restriction is applied. A
        /// missing noise level counts as 0.
        /// </summary>
        private async Task CheckTSGCompatibility(EarSide side = EarSide.Both)
        {
            if (side == EarSide.None)
            {
                return;
            }

            if (side == EarSide.Both)
            {
                await CheckTSGCompatibility(EarSide.Right);
                await CheckTSGCompatibility(EarSide.Left);
                return;
            }

            bool tsgEnabled = IsTsgOn(side);
            short flvalue = 0;
            var currentflvalue = _FeaturesHandler.GetCurrentProgramFeatureValue(side, "TSG.NoiseLevel");
            if (currentflvalue != null)
            {
                flvalue = (short)currentflvalue;
            }

            if (tsgEnabled && flvalue != 0)
            {
                ReloadFeature(side, "WindNoiseReduction.Mode", "Off");
                ReloadFeature(side, "FreqLow.Level", "LevelOff");
            }

            await ApplyTSGMicRestrictionToFeatures(side);
        }

        /// <summary>
        /// With TSG on and the mic off, Expansion, NoiseTracker, ImpulseNoiseReduction and DNR are
        /// disabled for that ear; otherwise they are enabled. Features not in the list are skipped.
        /// </summary>
        private async Task ApplyTSGMicRestrictionToFeatures(EarSide side)
        {
            bool bIsTSGOnMICoff = await IsTsgOnAndMicOff(side);

            SetFeatureEnabledToTSGMicState("Expansion", side, bIsTSGOnMICoff);
            SetFeatureEnabledToTSGMicState("NoiseTracker", side, bIsTSGOnMICoff);
            SetFeatureEnabledToTSGMicState("ImpulseNoiseReduction", side, bIsTSGOnMICoff);
            SetFeatureEnabledToTSGMicState("DNRNoiseReductionMode", side, bIsTSGOnMICoff);

            _Logger.Log("bIsTSGonMICoff = " + bIsTSGOnMICoff, Category.Debug);
        }

        private void SetFeatureEnabledToTSGMicState(string featureId, EarSide side, bool isTsgOnAndMicOff)
        {
            var singeSideFeature = GetSingleSideFeature(featureId, side);
            if (singeSideFeature != null)
            {
                singeSideFeature.IsEnabled = !isTsgOnAndMicOff;  
            }
        }

        /// <summary>
        /// True only when TSG.Enabled holds a boxed true. Null or any other type gives false.
        /// </summary>
        private bool IsTsgOn(EarSide side)
        {
            var tsgfValue = _FeaturesHandler.GetCurrentProgramFeatureValue(side, "TSG.Enabled");
            return tsgfValue is bool && (bool)tsgfValue;
        }

        /// <summary>
        /// Handles two shapes of TSG feature set. With TSG.MicEnabled, the result is TSG on and mic
        /// off. Without it, the result is TSG on and the remote control mute value true. A null
        /// list, a missing TSG.Enabled or a missing remote feature gives false.
        /// </summary>
        internal async Task<bool> IsTsgOnAndMicOff(EarSide side)
        {
            var TSGfeatures = await _FeaturesHandler.GetCurrentProgramFeatures(side, UICategories.TSG);
            if (TSGfeatures != null)
            {
                var TSGOnfeature = TSGfeatures.FirstOrDefault(f => f.FeatureID == "TSG.Enabled");
                if (TSGOnfeature  == null)
                {
                    return false;
                }
                var TSGMicOnfeature = TSGfeatures.FirstOrDefault(f => f.FeatureID == "TSG.MicEnabled");
                if (TSGMicOnfeature == null)
                {
                    var remoteFeature = TSGfeatures.FirstOrDefault(f => f.FeatureID == "TSG.TSGRemoteControlMute");
                    if ((remoteFeature == null) || (remoteFeature.FeatureValue == null))
                    {
                        return false;
                    }

                    return ((bool)TSGOnfeature.FeatureValue && (bool)remoteFeature.FeatureValue);
                }
                else
                {
                    return ((TSGOnfeature.FeatureValue != null) && (TSGMicOnfeature.FeatureValue != null) && ((bool)TSGOnfeature.FeatureValue) && (!(bool)TSGMicOnfeature.FeatureValue));
                }
            }
            return false;
        }

        /// <summary>
        /// Turns the mic on first if it is enabled and off, then turns TSG off if it is enabled and
        /// on. The second step also re-runs CheckTSGCompatibility so the mic restriction is
        /// recomputed, and tells the handler that TSG-on-mic-off no longer applies to this ear.
        /// </summary>
        private async Task TurnTsgOff(EarSide side)
        {
            var TSGfeatures = await _FeaturesHandler.GetCurrentProgramFeatures(side, UICategories.TSG);

            if (TSGfeatures != null && TSGfeatures.Any())
            {
                var TSGMicOnfeature = TSGfeatures.FirstOrDefault(f => f.FeatureID == "TSG.MicEnabled") as Feature;
                var TSGOnfeature = TSGfeatures.FirstOrDefault(f => f.FeatureID == "TSG.Enabled") as Feature;
                if (TSGMicOnfeature != null && TSGMicOnfeature.Enabled && (bool)TSGMicOnfeature.FeatureValue == false)
                {
                    // Both the local feature object and the current program are updated, so later
                    // reads in this pass see the new value.
                    TSGMicOnfeature.FeatureValue = true;
                    await _FeaturesHandler.SetFeatureOnCurrentProgram(side, "TSG.MicEnabled", true);
                }
                if (TSGOnfeature != null && TSGOnfeature.Enabled && (bool)TSGOnfeature.FeatureValue == true)
                {
                    TSGOnfeature.FeatureValue = false;
                    await _FeaturesHandler.SetFeatureOnCurrentProgram(side, "TSG.Enabled", false);
                    if (_SessionHandler.SupportsDooku1OrNewer)
                    {
                        // Delete old TSG noise level spl off
                        var oppositeSide = side == EarSide.Right ? EarSide.Left : EarSide.Right;
                        // The noise level is zeroed on both ears only when the opposite ear's TSG
                        // is already off. If it is still on, or its value is missing, both levels
                        // are kept.
                        var oppesiteTsgOn = _FeaturesHandler.GetCurrentProgramFeatureValue(oppositeSide, "TSG.Enabled");
                        if (oppesiteTsgOn != null)
                        {
                            var oppositeSideTsgOn = (bool)oppesiteTsgOn;
                            if (!oppositeSideTsgOn)
                            {
                                await _FeaturesHandler.SetFeatureOnCurrentProgram(side, "TSG.NoiseLevel", (short)0);
                                await _FeaturesHandler.SetFeatureOnCurrentProgram(oppositeSide, "TSG.NoiseLevel", (short)0);
                            }
                        }
                    }
                    await CheckTSGCompatibility(side);
                    _FeaturesHandler.HandleTSGOnMicOff(side, false);
                }
            }
        }

        /// <summary>
        /// Sets a control's value: a toggle takes a bool, and a slider takes a string value ID that
        /// is mapped to its index. This method makes no fitting API call itself. Both, None or a
        /// null value do nothing.
        /// </summary>
        private void ReloadFeature(EarSide side, string featureId, object featureValue)
        {
            if (featureValue == null || side == EarSide.None || side == EarSide.Both)
            {
                return;
            }

            var singeSideFeature = GetSingleSideFeature(featureId, side);
            if (singeSideFeature != null)
            {
                if (singeSideFeature is SingleSideToggleSwitchFeature feature)
                {
                    var toggleSwitch = feature as SingleSideToggleSwitchFeature;
                    if (toggleSwitch != null && featureValue is bool)
                    {
                        toggleSwitch.ToggleSwitch.IsChecked = (bool)featureValue;
                    }
                }
                else if (singeSideFeature is SingleSideSliderFeature)
                {
                    var sliderSwitch = singeSideFeature as SingleSideSliderFeature;
                    if (sliderSwitch != null && sliderSwitch.FeatureValues != null && featureValue is string)
                    {
                        var featureValueToSet = sliderSwitch.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == (featureValue as string));
                        sliderSwitch.ConvertFeatureValueToIndex(featureValueToSet, true);
                    }
                }
            }
        }

        /// <summary>
        /// Both and None fall through to the right feature, so callers pass a single ear.
        /// </summary>
        private SingleSideFeature GetSingleSideFeature(string featureId, EarSide side)
        {
            SingleSideFeature singeSideFeature = null;
            var combinedFeature = CombinedFeatures.FirstOrDefault(cf => cf.FeatureID == featureId);
            if (combinedFeature != null)
            {
                singeSideFeature = side == EarSide.Left
                    ? combinedFeature.LeftFeature
                    : combinedFeature.RightFeature;
            }

            return singeSideFeature;
        }

        /// <summary>
        /// Frequency lowering and automatic init free are not kept on together. If frequency
        /// lowering is not LevelOff, init free is turned off on all programs of that ear and its
        /// toggle is unchecked. This runs before handlers are attached, so the uncheck does not
        /// trigger ToggleInitFreeValue.
        /// </summary>
        private async Task CheckForInitFree(EarSide side)
        {
            if (side == EarSide.Both)
            {
                await CheckForInitFree(EarSide.Right);
                await CheckForInitFree(EarSide.Left);
                return;
            }

            if (side.IsMonaural())
            {
                var frequencyLoweringFeature = GetSingleSideFeature("FreqLow.Level", side);
                if (frequencyLoweringFeature != null && frequencyLoweringFeature.FeatureValue != null &&
                    frequencyLoweringFeature.FeatureValue is FeatureValue &&
                    (frequencyLoweringFeature.FeatureValue as FeatureValue).FeatureValueId != "LevelOff")
                {
                    await _FeaturesHandler.SetFeatureOnAllPrograms(side, "AfxdfsInitFree", false);
                    var initFreeFeature = GetSingleSideFeature("AfxdfsInitFree", side) as SingleSideToggleSwitchFeature;
                    if (initFreeFeature?.ToggleSwitch != null)
                    {
                        initFreeFeature.ToggleSwitch.IsChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the slider's default index to the position of the recommended value in its value
        /// list, as found by IndexOf. With no recommended value, or no match (index -1), the
        /// existing default is kept.
        /// </summary>
        private void CheckFreqLoweringRecommendedValue(EarSide side)
        {
            if (side == EarSide.Both)
            {
                CheckFreqLoweringRecommendedValue(EarSide.Right);
                CheckFreqLoweringRecommendedValue(EarSide.Left);
                return;
            }

            if (side.IsMonaural())
            {
                var freqLoweringFeature = GetSingleSideFeature("FreqLow.Level", side) as SingleSideSliderFeature;
                if (freqLoweringFeature?.FeatureValues != null && freqLoweringFeature.Feature?.RecommendedFeatureValue != null)
                {
                    var recommendedValue = freqLoweringFeature.Feature.RecommendedFeatureValue as FeatureValue;
                    if (recommendedValue != null)
                    {
                        var index = freqLoweringFeature.FeatureValues.IndexOf(freqLoweringFeature.FeatureValues.FirstOrDefault((fv) => fv.FeatureValueId == recommendedValue.FeatureValueId)) ;
                        if (index > -1)
                        {
                            freqLoweringFeature.DefaultValueIndex = index;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs after init free ends up checked. Frequency lowering is set to LevelOff on all
        /// programs, the slider is reset and the graph is republished.
        /// </summary>
        private async Task ToggleInitFreeRelatedFeatures(EarSide side)
        {
            var freqLowering = GetSingleSideFeature("FreqLow.Level", side);
            var levelOffFeatureValue = freqLowering?.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == "LevelOff");

            bool showSoundShaperPref = true; 
            if (_PreferenceService.GetPreference("ShowSoundShaper") != null)
            {
                showSoundShaperPref = _PreferenceService.GetValue<bool>("ShowSoundShaper");
            }

            // Read before the reset: the notification only appears when frequency lowering was on
            // and the ShowSoundShaper preference is true, which is assumed when the preference is
            // absent.
            var shouldDisplayNotification = freqLowering != null && (freqLowering.FeatureValue as FeatureValue)?.FeatureValueId != "LevelOff" && showSoundShaperPref;

            if (levelOffFeatureValue != null)
            {
                await _FeaturesHandler.SetFeatureOnAllPrograms(side, "FreqLow.Level", levelOffFeatureValue);
            }

            ReloadFeature(side, "FreqLow.Level", "LevelOff");
            DisplayFrequencyLoweringFrequency(freqLowering);

            if (shouldDisplayNotification)
            {
                _EventAggregator.GetEvent<DisplayFittingNotificationEvent>().Publish(StringIDs.FrequencyLoweringDisabledNotification);
            }
        }

        /// <summary>
        /// Writes the shared init free value when the toggle is enabled. When linked, it mirrors
        /// the value to an enabled opposite toggle, including that side's shared value and command.
        /// It then turns off frequency lowering if the switch ended checked, and finally
        /// synchronizes the device.
        /// </summary>
        private async Task ToggleInitFreeValue(SingleSideToggleSwitchFeature initFree, EarSide side, bool newValue)
        {
            if (initFree.FeatureID == "AfxdfsInitFree")
            {
                if (initFree != null && initFree.FeatureID == "AfxdfsInitFree" && initFree.IsEnabled == true)
                {
                    await _FeaturesHandler.SetInitFreeSharedValue(side, newValue);
                }

                if (_RegionContext.IsUILinked)
                {
                    var currentSide = (side == EarSide.Right ? _CombinedFeatures.FirstOrDefault(f => f.FeatureID == "AfxdfsInitFree").RightFeature : _CombinedFeatures.FirstOrDefault(f => f.FeatureID == "AfxdfsInitFree").LeftFeature);
                    if (GetOppositeSideFeature(currentSide, side) is SingleSideToggleSwitchFeature oppositeSide && oppositeSide.IsEnabled &&
                        oppositeSide.ToggleSwitch != null && oppositeSide.ToggleSwitch.IsChecked !=
                        newValue)
                    {
                        oppositeSide.ToggleSwitch.IsChecked = newValue;
                        await _FeaturesHandler.SetInitFreeSharedValue(oppositeSide.Side, newValue);
                        if (oppositeSide.ToggleSwitch.Command != null)
                        {
                            oppositeSide.ToggleSwitch.Command.Execute(oppositeSide.ToggleSwitch);
                        }
                    }
                }

                // The toggle's own checked state after mirroring decides whether frequency
                // lowering is turned off.
                if (initFree.ToggleSwitch.IsChecked)
                {
                    await ToggleInitFreeRelatedFeatures(side);
                }

                await _SessionHandler.SynchronizeWithDevice();
            }
        }

        private void DisplayNotificationOnSliderFeatureChange(string contentStringId)
        {
            _EventAggregator.GetEvent<DisplayFittingNotificationEvent>().Publish(contentStringId);
        }

        /// <summary>
        /// Mirror of AttachEventToFeature. It also removes the noise tracker handler on every call,
        /// which is harmless to repeat.
        /// </summary>
        private void DetachEventFromFeature(SingleSideFeature feature)
        {
            NoiseTrackerViewContext.NoiseTrackerValueChanged -= NoiseTrackerViewContext_NoiseTrackerValueChanged;
            if (feature != null)
            {
                if (feature is SingleSideComboFeature)
                {
                    if (feature.FeatureID == "BeamWidthLevel")
                    {
                        if (feature is SingleSideComboFeatureWithImage singleSideComboFeatureWithImage)
                        {
                            singleSideComboFeatureWithImage.OnFeatureValueChanged -= ComboFeatureWithImage_OnFeatureValueChanged;
                        }
                    }
                    else
                    {
                        var comboboxFeature = feature as SingleSideComboFeature;
                        comboboxFeature.OnFeatureValueChanged -= ComboFeature_OnFeatureValueChanged;
                    }
                }
                else if (feature is SingleSideAccessoriesFeature)
                {
                    if (MixInSharedFeatureIds.Contains(feature.FeatureID))
                    {
                        DetachEventFromMixInFeature(feature);
                    }
                    else
                    {
                        var softClipSliderFeature = feature as SingleSideAccessoriesFeature;
                        softClipSliderFeature.OnFeatureIndexChanged -= AccesoriesFeature_OnFeatureIndexChanged;
                    }
                }
                else if (feature is SingleSideSliderFeature)
                {
                    var sliderFeature = feature as SingleSideSliderFeature;
                    if (sliderFeature.FeatureID == "BandsplitBassLevel")
                    {
                        sliderFeature.OnFeatureIndexChanged -= BandSplit_FeatureValueIndexChanged;
                    }
                    else if (sliderFeature.FeatureID == "FreqLow.Level")
                    {
                        sliderFeature.OnFeatureIndexChanged -= FrequencyLowering_FeatureValueIndexChanged;
                    }
                    else if (sliderFeature.FeatureID == "JALLERIX.LFBassboost")
                    {
                        sliderFeature.OnFeatureIndexChanged -= LowFrequencyBassBoost_FeatureValueIndexChanged;
                    }
                    else if (MixInSharedFeatureIds.Contains(sliderFeature.FeatureID))
                    {
                        sliderFeature.OnFeatureIndexChanged -= MixInShared_FeatureValueIndexChanged;
                    }
                    else
                    {
                        sliderFeature.OnFeatureIndexChanged -= SliderFeature_OnFeatureIndexChanged;
                    }
                }
                else if (feature is SingleSideToggleSwitchFeature)
                {
                    var toggleSwitchFeature = feature as SingleSideToggleSwitchFeature;
                    toggleSwitchFeature.OnToggleSwitchChanged -= OnOffFeature_OnFeatureSelectionChanged;
                }
            }
        }

        private void DetachEventFromMixInFeature(SingleSideFeature feature)
        {
            var accessoryFeature = feature as SingleSideAccessoriesFeature;
            accessoryFeature.OnFeatureIndexChanged -= MixInShared_FeatureValueIndexChanged;
            accessoryFeature.OnRemoteControlMuteFeatureChanged -= MixInShared_RemoteControlMuteChanged;
        }

        /// <summary>
        /// Detaches every handler before clearing, because after Clear the entries, and the mix-in
        /// IDs that decide which handler to remove, are gone.
        /// </summary>
        public void Dispose()
        {
            foreach (var combinedFeature in CombinedFeatures)
            {
                DetachEventFromFeature(combinedFeature.RightFeature);
                DetachEventFromFeature(combinedFeature.LeftFeature);
            }

            _CombinedFeatures?.Clear();
            MixInSharedFeatureIds?.Clear();
        }

        #region private classes
        /// <summary>
        /// String-service IDs for titles, tooltips and notifications. Some notifications elsewhere
        /// pass the same values as literals.
        /// </summary>
        private static class StringIDs
        {
            public const string _NOISETRACKER_STRINGID = "294";
            public const string _DISABLED_DFS = "9759";
            public const string _DISABLED_INITFREE = "9760";
            public const string AutoDfsDisabledNotification = "8204";
            public const string AutoDfsTsgDisabledNotification = "8246";
            public const string FrequencyLoweringDisabledNotification = "8203";
            public const string WindNoiseReductionTSGOff              = "9872";
            public const string FreqLoweringTSGDisabledNotification = "10068";
            public const string FeatureDemoPlayer = "9489";
            public const string FeatureDemo = "11274";
            public const string DNNNoiseReduction = "11210";
            public const string AIAugmentedFocus = "11216";
            public const string DNNNoiseReductionToolTip = "11215";
        }
        #endregion
    }
}
