/*
 * Drives the NoiseTracker dialog for both ears. Initialize builds one NoiseTrackerSoloSideModel
 * per side from the framework and the NoiseTrackerDialogContext, then decides whether the sides
 * are linked. InitializeAsync finishes loading each side before hooking its change events. A
 * change to the noise tracker selection or to a classifier index is pushed to that side and, when
 * linked, copied to the other side. Save hands the chosen features to the dialog context and marks
 * it saved. Close, or closing the dialog without saving, restores the original values, and Dispose
 * unhooks the events and marks the context inactive.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.AdvancedFeatures.Models;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UI.FeaturesModels;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.AdvancedFeatures.ViewModels
{
    /// <summary>
    /// NoiseTrackerViewModel is the view model for the NoiseTracker dialog.
    /// </summary>
    public sealed class NoiseTrackerViewModel : BaseViewModel
    {
        #region private properties
        private readonly ICyveZoLogger _Logger;
        private readonly IFittingFrameWorkAPI _Framework;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IEventAggregator _EventAggregator;
        private readonly IRegionManager _RegionManager;
        #endregion

        #region binded properties

        /// <summary>
        /// In this class only ReevaluateLinkState writes this flag, during Initialize. Both change
        /// handlers read it to decide whether an edit on one side is copied to the other.
        /// </summary>
        private bool _IsUILinked;
        public bool IsUILinked
        {
            get { return _IsUILinked; }
            set { SetProperty(ref _IsUILinked, value); }
        }

        /// <summary>
        /// PNR left and its Noise Reductions properties/methods.
        /// </summary>
        private NoiseTrackerSoloSideModel _LeftPNR;
        /// <summary>
        /// Each side model holds that ear's noise tracker feature and its PNRNoiseReductions
        /// classifier list. Most handlers below choose LeftPNR or RightPNR from the EarSide they
        /// receive.
        /// </summary>
        public NoiseTrackerSoloSideModel LeftPNR
        {
            get { return _LeftPNR; }
            set { SetProperty(ref _LeftPNR, value); }
        }

        /// <summary>
        /// PNR right and its Noise Reductions properties/methods.
        /// </summary> 
        private NoiseTrackerSoloSideModel _RightPNR;
        public NoiseTrackerSoloSideModel RightPNR
        {
            get { return _RightPNR; }
            set { SetProperty(ref _RightPNR, value); }
        }
        //Commands
        public ICommand SaveCommand { get; }
        public ICommand CloseCommand { get; }
        public ICommand LinkCommand { get; }

        #region String Descriptions for XAML
        /// <summary>
        /// These declarations wont perform any function. They are exclusively used in UserControl's source code to prevent any design time violation.
        /// </summary>
        [SuppressMessage("Globalization", "CA1307:Specify StringComparison for clarity", Justification = "Exists only to satisfy XAML dependency.")]
        internal static class DesignTimeStringIDs
        {
            /// <summary>
            /// Defaults String ID.
            /// </summary>
            public static readonly Tuple<string, ObjectName> DefaultsText = new Tuple<string, ObjectName>("DefaultsText", new ObjectName(-1, "DefaultsText"));
            /// <summary>
            /// Save String ID.
            /// </summary>
            public static readonly Tuple<string, ObjectName> SaveText = new Tuple<string, ObjectName>("SaveText", new ObjectName(-1, "SaveText"));
            /// <summary>
            /// Close String ID.
            /// </summary>
            public static readonly Tuple<string, ObjectName> CloseText = new Tuple<string, ObjectName>("CloseText", new ObjectName(-1, "CloseText"));
            /// <summary>
            /// Min String ID.
            /// </summary>
            public static readonly Tuple<string, ObjectName> MinText = new Tuple<string, ObjectName>("MinText", new ObjectName(-1, "MinText"));
            /// <summary>
            /// Max String ID.
            /// </summary>
            public static readonly Tuple<string, ObjectName> MaxText = new Tuple<string, ObjectName>("MaxText", new ObjectName(-1, "MaxText"));
            /// <summary>
            /// Reset To String ID.
            /// </summary>
            public static readonly Tuple<string, ObjectName> ResetToText = new Tuple<string, ObjectName>("ResetToText", new ObjectName(-1, "ResetToText"));
            /// <summary>
            /// Right Ear String ID.
            /// </summary>
            public static readonly Tuple<string, ObjectName> RightEarText = new Tuple<string, ObjectName>("RightEarText", new ObjectName(-1, "RightEarText"));
            /// <summary>
            /// Left Ear String ID.
            /// </summary>
            public static readonly Tuple<string, ObjectName> LeftEarText = new Tuple<string, ObjectName>("LeftEarText", new ObjectName(-1, "LeftEarText"));
            /// <summary>
            /// Not Applicable String ID.
            /// </summary>
            public static readonly Tuple<string, ObjectName> NAText = new Tuple<string, ObjectName>("NAText", new ObjectName(-1, "NAText"));
        }
        #endregion

        /// <summary>
        /// String ID's for all runtime strings used in the XAML.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            /// <summary>
            /// Defaults String ID.
            /// </summary>
            public const string DefaultsText = "3912";
            /// <summary>
            /// Save String ID.
            /// </summary>
            public const string SaveText = "2184";
            /// <summary>
            /// Close String ID.
            /// </summary>
            public const string CloseText = "2874";
            /// <summary>
            /// Min String ID.
            /// </summary>
            public const string MinText = "3737";
            /// <summary>
            /// Max String ID.
            /// </summary>
            public const string MaxText = "3735";
            /// <summary>
            /// Reset To String ID.
            /// </summary>
            public const string ResetToText = "6709";
            /// <summary>
            /// Right Ear String ID.
            /// </summary>
            public const string RightEarText = "7569";
            /// <summary>
            /// Left Ear String ID.
            /// </summary>
            public const string LeftEarText = "7570";
            /// <summary>
            /// Not Applicable String ID
            /// </summary>
            public const string NAText = "2881";
            /// <summary>
            /// No Right Instrument
            /// </summary>
            public const string NoRightInstrument = "9531";
            /// <summary>
            /// No Left Instrument
            /// </summary>
            public const string NoLeftInstrument = "9532";
        }
        #endregion

        #region constructor
        /// <summary>
        /// Noisetracker viewmodel.
        /// </summary>
        /// <param name="stringService">stringService</param>
        /// <param name="logger">logger</param>
        /// <param name="framework">framework</param>
        /// <param name="sessionHandler">sessionHandler</param>
        /// <param name="cyvezoDialogService">cyvezoDialogService</param>
        /// <param name="eventAggregator">eventAggregator</param>
        /// <param name="regionManager">regionManager</param>
        public NoiseTrackerViewModel(IStringServiceManager stringService,
            ICyveZoLogger logger,
            IFittingFrameWorkAPI framework,
            IFittingAPISessionPropertiesHandler sessionHandler,
            ICyveZoDialogService cyvezoDialogService,
            IEventAggregator eventAggregator,
            IRegionManager regionManager
            )
            : base(stringService, cyvezoDialogService)
        {
            _Logger = logger;
            _Framework = framework;
            _SessionHandler = sessionHandler;
            _EventAggregator = eventAggregator;
            _RegionManager = regionManager;
            // Which ID set AddStrings receives depends only on IsInDesignMode: the designer gets
            // the DesignTimeStringIDs tuples, and a running application gets the RunTimeStringIDs
            // constants.
            if (IsInDesignMode)
            {
                AddStrings(typeof(DesignTimeStringIDs));
            }
            else
            {
                AddStrings(typeof(RunTimeStringIDs));
            }

            // The command is enabled through CanExecuteSaveCommand. This class raises
            // RaiseCanExecuteChanged only after a classifier index change, so that is when the
            // enabled state is re-evaluated. The async save runs through the Await extension.
            SaveCommand = new AnalyticsDelegateCommand(() => SaveCommandEx().Await()
                   , CanExecuteSaveCommand
                   , automationId: NoiseTrackerAutomationIds.SaveAction
                   , category: Category.Action);

            CloseCommand = new AnalyticsDelegateCommand(() => CloseCommandEx().Await()
                , automationId: NoiseTrackerAutomationIds.CloseAction);

            LinkCommand = new AnalyticsDelegateCommand(() =>
            {
            }, automationId: NoiseTrackerAutomationIds.LinkAction);
        }
        #endregion

        #region public methods

        /// <summary>
        /// Called to do any early initialization necessary.
        /// </summary>
        /// <remarks>
        /// Do not load any device or framework state here. Should only have UI State
        /// </remarks>
        public override void Initialize()
        {
            base.Initialize();
            // Dispose unsubscribes this same handler, so the subscription lasts for the lifetime
            // of the view model.
            _EventAggregator?.GetEvent<TeleaudiologySessionEvent>()?.Subscribe(OnTeleaudiologySession);
            // DialogContext may not be a NoiseTrackerDialogContext. The cast then yields null,
            // each side starts with its classifier-changed flag false, and no dummy program is
            // assigned.
            NoiseTrackerDialogContext dialogContext = this.DialogContext as NoiseTrackerDialogContext;

            LeftPNR = new NoiseTrackerSoloSideModel(StringService, _Logger, _Framework.Features, EarSide.Left,
                _Framework.SessionProperties, _Framework.Programs, dialogContext?.IsValueChangedClassifiersLeft ?? false);

            RightPNR = new NoiseTrackerSoloSideModel(StringService, _Logger, _Framework.Features, EarSide.Right,
                _Framework.SessionProperties, _Framework.Programs, dialogContext?.IsValueChangedClassifiersRight ?? false);

            // These assignments tolerate a null dialogContext, as does PartialInitialize, which
            // runs later.
            _LeftPNR.DummyUIProgram = dialogContext?.LeftDummyProgram;
            _RightPNR.DummyUIProgram = dialogContext?.RightDummyProgram;

            // Each side is initialized after its DummyUIProgram is assigned. ReevaluateLinkState
            // runs after both sides are ready, and PartialInitialize then assigns the same dummy
            // programs again.
            LeftPNR.Initialize();
            RightPNR.Initialize();

            ReevaluateLinkState();
            PartialInitialize(dialogContext);

            _Logger.Log("Opening NoiseTracker window");
        }

        /// <summary>
        /// Called to do any deferred loads that are not visible.
        /// </summary>
        /// <returns></returns>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            await LeftPNR?.InitializeAsync();

            await RightPNR?.InitializeAsync();

            // Handlers are attached only after both sides finish their async loading, so values
            // set while loading do not reach the change handlers. AttachEvents skips any side
            // whose model, noise tracker or classifier list is null.
            AttachEvents();
        }

        void PartialInitialize(NoiseTrackerDialogContext dialogContext)
        {
            LeftPNR.DummyUIProgram = dialogContext?.LeftDummyProgram;
            RightPNR.DummyUIProgram = dialogContext?.RightDummyProgram;
        }


        public override Task OnDialogClosed()
        {
            
            // IsSaved is true only after SaveCommandEx has called SetIsSaved(true). A missing or
            // different dialog context counts as not saved, so the values are then reverted.
            var isSaved = ((DialogContext as NoiseTrackerDialogContext)?.IsSaved).GetValueOrDefault();


            if (!isSaved)
            {
                // The NoiseTracker was closed by the x-button in the title bar, so we need to revert the values
                ResetValuesToOriginal().Await();
            }
            (DialogContext as NoiseTrackerDialogContext)?.SetIsSaved(false);

            // The saved flag has already been cleared at this point, so the next opening with the
            // same context starts unsaved again.
            return base.OnDialogClosed();
        }

        #endregion

        #region private methods       
        /// <summary>
        /// The event payload is not used. Both sides recompute their editing restriction whenever a
        /// teleaudiology session event arrives.
        /// </summary>
        private void OnTeleaudiologySession(ITeleAudiologyViewModel vm)
        {
            LeftPNR.UpdateTsgEditingRestricted();
            RightPNR.UpdateTsgEditingRestricted();
        }
        /// <summary>
        /// The result is true only when several conditions all hold: the
        /// "AdvancedFeaturesMainContent" region exists, its Context is a FittingContext with
        /// IsUILinked set, and the session is binaural. For example, a binaural session whose
        /// context has IsUILinked false gives false. So does a missing region manager or a Context
        /// of another type.
        /// </summary>
        private void ReevaluateLinkState()
        {
            IsUILinked = false;

            if (_RegionManager != null && _RegionManager.Regions != null &&
                _RegionManager.Regions.ContainsRegionWithName("AdvancedFeaturesMainContent")
                && _RegionManager.Regions["AdvancedFeaturesMainContent"].Context != null)
            {
                var fittingContext = _RegionManager.Regions["AdvancedFeaturesMainContent"].Context as FittingContext;
                if (fittingContext != null && _Framework.SessionProperties.IsBinaural && fittingContext.IsUILinked)
                {
                    IsUILinked = true;
                }
            }
        }
        /// <summary>
        /// Searches the side opposite to the given one and matches by ClassifierID, returning null
        /// if no classifier matches. For example, side Right searches LeftPNR.PNRNoiseReductions
        /// for the sender's ClassifierID.
        /// </summary>
        private SingleSideClassifierFeature GetOppositeSideFeature(SingleSideClassifierFeature sender, EarSide side)
        {
            ObservableCollection<SingleSideClassifierFeature> oppSideFeatures = side == EarSide.Right ? LeftPNR.PNRNoiseReductions : RightPNR.PNRNoiseReductions;
            return oppSideFeatures.FirstOrDefault((sf) => sf.ClassifierID == sender.ClassifierID);
        }

        /// <summary>
        /// This path reverts the values before requesting close, whether or not anything was
        /// changed.
        /// </summary>
        private async Task CloseCommandEx()
        {
            await ResetValuesToOriginal();
            // Close the window
            await this.RaiseRequestClose(null);
        }

        /// <summary>
        /// For each side model that exists, this restores the noise tracker's FeatureValue and
        /// SelectedFeatureValue to OriginalFeatureValue, then lets the model revert its own values.
        /// The left side is handled before the right, and the device is synchronized once after
        /// both.
        /// </summary>
        private async Task ResetValuesToOriginal()
        {

            if (_LeftPNR != null)
            {
                if (_LeftPNR.NoiseTracker != null)
                {
                    _LeftPNR.NoiseTracker.FeatureValue = _LeftPNR.OriginalFeatureValue;
                    _LeftPNR.NoiseTracker.SelectedFeatureValue = _LeftPNR.OriginalFeatureValue;
                }
                await _LeftPNR.ReturnToOriginalValues();
            }

            if (_RightPNR != null)
            {
                if (_RightPNR.NoiseTracker != null)
                {
                    _RightPNR.NoiseTracker.FeatureValue = _RightPNR.OriginalFeatureValue;
                    _RightPNR.NoiseTracker.SelectedFeatureValue = _RightPNR.OriginalFeatureValue;
                }
                await _RightPNR.ReturnToOriginalValues();
            }

            await _SessionHandler.SynchronizeWithDevice();
        }


        //Save command is enabled only if Noise Trackers or Classifiers are changed.
        private bool CanExecuteSaveCommand()
        {
            var leftPNRNoiseTrackers = _LeftPNR?.PNRNoiseReductions;
            var rightPNRNoiseTrackers = _RightPNR?.PNRNoiseReductions;

            if (leftPNRNoiseTrackers != null && leftPNRNoiseTrackers.Any(c => c.OriginalValue != c.ClassifierValue))
            {
                return true;
            }

            if (rightPNRNoiseTrackers != null && rightPNRNoiseTrackers.Any(c => c.OriginalValue != c.ClassifierValue))
            {
                return true;
            }


            return false;
        }

        /// <summary>
        /// Save writes nothing to the device itself. It hands the current noise tracker features to
        /// the dialog context, clears both classifier-changed flags, marks the context saved and
        /// requests close. OnDialogClosed then skips the revert. Without a matching context nothing
        /// is stored, the dialog still closes, and OnDialogClosed reverts the values.
        /// </summary>
        private Task SaveCommandEx()
        {
            var dialogContext = this.DialogContext as NoiseTrackerDialogContext;
            if (dialogContext != null)
            {
                dialogContext.RightNoiseTrackerFeature = _RightPNR?.NoiseTracker;
                dialogContext.LeftNoiseTrackerFeature = _LeftPNR?.NoiseTracker;
                dialogContext.IsValueChangedClassifiersLeft = false;
                dialogContext.IsValueChangedClassifiersRight = false;
                dialogContext.SetIsSaved(true);
            }

            return RaiseRequestClose(null);
        }


        /// <summary>
        /// Each side is hooked independently. Its noise tracker gets the value-changed handler and
        /// every classifier in its list gets the index-changed handler, provided the model, list
        /// and noise tracker are all present.
        /// </summary>
        private void AttachEvents()
        {
            //Event to capture changes made to Left PNR
            if (LeftPNR != null && LeftPNR.PNRNoiseReductions != null && LeftPNR.NoiseTracker != null)
            {
                LeftPNR.NoiseTracker.OnFeatureValueChanged += NoiseTracker_OnFeatureValueChanged;
                foreach (var sf in LeftPNR.PNRNoiseReductions)
                {
                    sf.OnFeatureValueIndexChanged += Sf_OnFeatureIndexChanged;
                }
            }

            //Event to capture changes made to Right PNR
            if (RightPNR != null && RightPNR.PNRNoiseReductions != null && RightPNR.NoiseTracker != null)
            {
                RightPNR.NoiseTracker.OnFeatureValueChanged += NoiseTracker_OnFeatureValueChanged;
                foreach (var sf in RightPNR.PNRNoiseReductions)
                {
                    sf.OnFeatureValueIndexChanged += Sf_OnFeatureIndexChanged;
                }
            }
        }

        /// <summary>
        /// Handlers are removed only when the members of both sides are present. The noise tracker
        /// handlers and the classifier handlers are checked as separate pairs.
        /// </summary>
        private void DetachEvents()
        {
            if (LeftPNR != null && LeftPNR.NoiseTracker != null && RightPNR != null && RightPNR.NoiseTracker != null)
            {
                LeftPNR.NoiseTracker.OnFeatureValueChanged -= NoiseTracker_OnFeatureValueChanged;
                RightPNR.NoiseTracker.OnFeatureValueChanged -= NoiseTracker_OnFeatureValueChanged;
            }
            if (LeftPNR != null && LeftPNR.PNRNoiseReductions != null && RightPNR != null && RightPNR.PNRNoiseReductions != null)
            {
                foreach (var sf in LeftPNR.PNRNoiseReductions)
                {
                    sf.OnFeatureValueIndexChanged -= Sf_OnFeatureIndexChanged;
                }
                foreach (var sf in RightPNR.PNRNoiseReductions)
                {
                    sf.OnFeatureValueIndexChanged -= Sf_OnFeatureIndexChanged;
                }
            }
        }

        /// <summary>
        /// A side of None or Both is ignored. Otherwise the sender's side is pushed to the
        /// framework. When the sides are linked, both models are enabled, and neither is a
        /// simulated side, the matching classifier on the other side takes the new value and is
        /// pushed too. For example, left moves to index 3 while the matching right classifier holds
        /// 1, so the right side is set to 3 and updated. The device is then synchronized once and
        /// Save re-evaluated.
        /// </summary>
        private void Sf_OnFeatureIndexChanged(SingleSideClassifierFeature sender, EarSide side, int newValue)
        {
            if (side == EarSide.None || side == EarSide.Both)
            { return; }

            ChangeFrameworkClassifier(side).Await();

            if (IsUILinked && RightPNR != null && RightPNR.IsEnabled && LeftPNR != null && LeftPNR.IsEnabled &&
                !RightPNR.IsSimulatedSideWhileOneSideIsConnected && !LeftPNR.IsSimulatedSideWhileOneSideIsConnected)
            {
                SingleSideClassifierFeature targetSingleSideClassifier = GetOppositeSideFeature(sender, side);
                // Skipping when the other side already holds newValue avoids a second assignment
                // and a second framework push for the same value.
                if (targetSingleSideClassifier != null && targetSingleSideClassifier.ClassifierValue != newValue)
                {
                    targetSingleSideClassifier.ClassifierValue = newValue;
                    ChangeFrameworkClassifier(side.ReturnOppositeSide()).Await();
                }
            }

            _SessionHandler.SynchronizeWithDevice().Await();
            (SaveCommand as DelegateCommandBase)?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Left selects LeftPNR and any other side selects RightPNR. The push is skipped when the
        /// model, its noise tracker or that tracker's FeatureValues is null.
        /// </summary>
        private async Task ChangeFrameworkClassifier(EarSide side)
        {
            var currentSingleSideModel = side == EarSide.Left ? LeftPNR : RightPNR;

            if (currentSingleSideModel != null && currentSingleSideModel.NoiseTracker != null && currentSingleSideModel.NoiseTracker.FeatureValues != null)
                await currentSingleSideModel.ChangeFrameworkClassifier();

        }

        /// <summary>
        /// Called when the NoiseTracker value is changed
        /// </summary>
        /// <returns></returns>
        private void NoiseTracker_OnFeatureValueChanged(SingleSideComboFeature sender, EarSide side, object newValue)
        {
            if (sender == null)
            {
                return;
            }

            // None or Both is only logged and processing continues. The next line then treats such
            // a side as left, because only Right selects RightPNR.
            if (side == EarSide.Both || side == EarSide.None)
            {
                _Logger.Log($"Ear Side is set to {side}in NoiseTracker_FeatureValueChanged event", Category.Info);
            }

            var targetSingleSide = side == EarSide.Right ? RightPNR : LeftPNR;

            if (targetSingleSide != null)
            {
                targetSingleSide.HandleNoiseTrackerChanged().Await();
            }

            // Unlike the classifier handler, this checks only that neither model is a simulated
            // side; the target feature itself must be enabled. The other side's value is looked up
            // by FeatureValueId, so it receives its own FeatureValue instance with that ID. If no
            // value has that ID, null is selected.
            if (IsUILinked && RightPNR != null && !RightPNR.IsSimulatedSideWhileOneSideIsConnected && LeftPNR != null && !LeftPNR.IsSimulatedSideWhileOneSideIsConnected)
            {
                var TargetSingleSideFeature = side == EarSide.Left ? RightPNR?.NoiseTracker : LeftPNR?.NoiseTracker;

                if (TargetSingleSideFeature != null && TargetSingleSideFeature.SelectedFeatureValue != newValue &&
                    TargetSingleSideFeature.IsEnabled)
                {
                    var fv = TargetSingleSideFeature.FeatureValues.FirstOrDefault((fv) => fv.FeatureValueId == (newValue as FeatureValue).FeatureValueId);

                    TargetSingleSideFeature.SelectedFeatureValue = fv;
                }
            }
        }

        #endregion
        #region Overrides

        /// <inheritdoc/>
        public override void Dispose()
        {
            // The order of teardown is: unsubscribe from teleaudiology events, remove the feature
            // handlers, mark the dialog context inactive, then dispose the base.
            _EventAggregator?.GetEvent<TeleaudiologySessionEvent>()?.Unsubscribe(OnTeleaudiologySession);
            DetachEvents();
            (DialogContext as NoiseTrackerDialogContext)?.SetIsActive(false);
            base.Dispose();
        }
        #endregion
    }
}
