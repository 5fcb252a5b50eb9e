/*
 * View model for CROS adjustments. It mirrors the CROS handler's enabled flag, transmitting side,
 * microphone balance and mute setting, and writes balance and mute changes back to the handler.
 * InitializeAsync runs once: it loads strings, builds the feature-demo list, creates the mute
 * toggle and subscribes to domain events. Initialize is the refresh step and runs again each time
 * one of those events fires. The feature-demo command looks up the marketing feature with ID CROS
 * in configuration and opens a dialog only when that feature and the demo list are both present.
 */
using Prism.Commands;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.DataModels;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyveZo.Fuse2.Cros.ViewModels
{
    public class CrosViewModel : BaseViewModel
    {
        /// <summary>
        /// Marketing feature ID that both ShowCrosFeatureDemo and TieWithFeatureDemo search for.
        /// </summary>
        private const string _CROS_MARKETING_ID = "CROS"; 
        private readonly IFittingAPICrosBiCrosHandler _CrosHandler;
        private readonly IFittingAPIDomainEventHandler _EventHandler;
        private readonly IConfigMan _ConfigMan;
        /// <summary>
        /// Filled by TieWithFeatureDemo. It stays null until InitializeAsync runs, and
        /// ShowCrosFeatureDemo opens nothing while it is null or empty.
        /// </summary>
        private List<FeatureDemoDetails>? _FeatureDemoDetails;
        /// <summary>
        /// Assigned to DefaultSliderValue on every Initialize call.
        /// </summary>
        private const int _DEFAULT_VALUE = 0;

        private bool _IsCrosEnabled;
        private EarSide _TxSide;
        private int _SliderValue;
        private int _DefaultSliderValue;

        public ICommand ShowCrosFeatureDemoCommand { get; set; }

        private IControlsExtendedFactory? _ControlsExtendedFactory;
        private IObjectToggleSwitchViewModel? _MuteToggle;

        public bool IsCrosEnabled
        {
            get { return _IsCrosEnabled; }
            set
            {
                SetProperty(ref _IsCrosEnabled, value);
            }
        }
        public EarSide TxSide
        {
            get { return _TxSide; }
            set
            {
                SetProperty(ref _TxSide, value);
            }
        }

        /// <summary>
        /// Once IsInitialized is true, setting this also sends the value to the handler through
        /// OnPropertyChanged.
        /// </summary>
        public int SliderValue
        {
            get { return _SliderValue; }
            set
            {
                SetProperty(ref _SliderValue, value);
            }
        }

        public int DefaultSliderValue
        {
            get { return _DefaultSliderValue; }
            set
            {
                SetProperty(ref _DefaultSliderValue, value);
            }
        }

        public IObjectToggleSwitchViewModel? MuteToggle
        {
            get { return _MuteToggle; }
            set { SetProperty(ref _MuteToggle, value); }
        }

        public CrosViewModel(IConfigMan configMan, ICyveZoDialogService cyvezoDialogService, IFittingAPICrosBiCrosHandler crosHandler,
            IFittingAPIDomainEventHandler eventHandler, IStringServiceManager stringService, IControlsExtendedFactory controlsExtendedFactory) : base(stringService, cyvezoDialogService)
        {
            _CrosHandler = crosHandler;
            _EventHandler = eventHandler;
            _ConfigMan = configMan;
            _ControlsExtendedFactory = controlsExtendedFactory;

            // DelegateCommand takes a synchronous action, so the task from ShowCrosFeatureDemo is
            // passed to Await inside the lambda.
            ShowCrosFeatureDemoCommand = new DelegateCommand(() => ShowCrosFeatureDemo().Await());                        
        }

        /// <summary>
        /// The IsInitializedAsync guard means a second call adds no duplicate event handlers and
        /// creates no second toggle. IsInitialized is set only at the end, so the slider write-back
        /// in OnPropertyChanged stays off while these steps run.
        /// </summary>
        public override async Task InitializeAsync()
        {
            if (!IsInitializedAsync)
            {
                await base.InitializeAsync();

                AddStrings(typeof(RunTimeStringIDs));
                TieWithFeatureDemo();
                // Creates MuteToggle. Until this runs, UpdateMuteToggleState does nothing because
                // the toggle is null.
                SetMuteTuggleButton();
                AttachEvents();
                IsInitializedAsync = true;
                IsInitialized = true;
            }
        }

        /// <summary>
        /// Refresh step called by every subscribed event handler, with no guard. After
        /// initialization, assigning SliderValue here can reach OnPropertyChanged, which passes the
        /// value just read back to SetMicCrosBalance whenever a change notification is raised.
        /// </summary>
        public override void Initialize()
        {
            IsCrosEnabled = _CrosHandler.CrosBiCrosEnabled();
            TxSide = _CrosHandler.TxSide;
            SliderValue = _CrosHandler.GetMicCrosBalance();
            DefaultSliderValue = _DEFAULT_VALUE;

            UpdateMuteToggleState();
        }

        /// <summary>
        /// Update the mute toggle state based on the current mute feature value
        /// This ensures the toggle stays in sync with the underlying CROS mute setting
        /// </summary>
        private void UpdateMuteToggleState()
        {
            if (MuteToggle != null)
            {
                // The toggle shows the inverse of the handler's mute value. For example, a handler
                // value of true gives IsChecked false, so checked means mute is off.
                MuteToggle.IsChecked = !_CrosHandler.GetCrosMuteFeatureValue();
            }
        }

        /// <summary>
        /// Rebuilds the CROS details from configuration instead of reusing _FeatureDemoDetails. It
        /// returns a completed task and shows no dialog when the feature is missing or the list
        /// from TieWithFeatureDemo is null or empty.
        /// </summary>
        private Task ShowCrosFeatureDemo()
        {
            FeatureDemoDetails? crosDetails = null;
            var marketingFeatures = _ConfigMan?.GetAllMarketingFeatures();

            if (marketingFeatures != null && marketingFeatures.Any())
            {
                var crosFeature = marketingFeatures.FirstOrDefault(mf => mf.FeatureID == _CROS_MARKETING_ID);
                if (crosFeature != null)
                {
                    crosDetails = new FeatureDemoDetails()
                    {
                        FeatureName = crosFeature.ExplanationHeader,
                        FeatureExplanation = crosFeature.ExplanationText,
                        VideoSource = crosFeature.VideoSource,
                        CanShowMore = true
                    };
                }
            }

            if (crosDetails == null || _FeatureDemoDetails == null || _FeatureDemoDetails.Count == 0)
            {
                return Task.CompletedTask;
            }

            var context = new FeatureDemoDetailsContext
            {
                Items = _FeatureDemoDetails,
                SelectedItem = crosDetails
            };

            // The selection becomes the first entry of _FeatureDemoDetails. TieWithFeatureDemo
            // puts only the CROS entry in that list, so its content matches crosDetails.
            context.SelectedItem = context.Items!.First();
            // The title depends on the video source: the player title when one is set, the plain
            // demo title otherwise.
            ObjectName feature = crosDetails.VideoSource != null ? GetString(RunTimeStringIDs.FeatureDemoPlayer) : GetString(RunTimeStringIDs.FeatureDemo);

            var parameters = new Prism.Services.Dialogs.DialogParameters
            {
                { "Title", feature },
                { "DialogContext", context }
            };

            // When no dialog service is present, the fallback completed task lets the command
            // finish without a dialog.
            return CyveZoDialogService?.ShowDialogAsync("FeatureDemoPlayer", parameters) ?? Task.CompletedTask;
        }

        /// <summary>
        /// Expects _ControlsExtendedFactory to return a toggle, because the next line dereferences
        /// MuteToggle with the null-forgiving operator.
        /// </summary>
        private void SetMuteTuggleButton()
        {
            MuteToggle = _ControlsExtendedFactory?.CreateObjectToggleSwitchViewModel();
            MuteToggle!.ToolTip = StringService.GetString(RunTimeStringIDs.CrosMuteToggleToolTip);
            MuteToggle.Command = new DelegateCommand(() => OnMuteToggleChanged().Await());
            UpdateMuteToggleState();
        }

        private Task OnMuteToggleChanged()
        {
            // Passes the negated toggle state, which matches the inversion in
            // UpdateMuteToggleState. A checked toggle writes mute false to all programs.
            return _CrosHandler.SetCrosMuteFeatureValueOnAllPrograms(!MuteToggle!.IsChecked);
        }

        private void TieWithFeatureDemo()
        {
            // Reset to empty on every call, so the list holds at most one CROS entry.
            _FeatureDemoDetails = [];

            var marketingFeatures = _ConfigMan?.GetAllMarketingFeatures();

            if (marketingFeatures != null && marketingFeatures.Any())
            {               
                var crosFeature = marketingFeatures.FirstOrDefault(mf => mf.FeatureID == _CROS_MARKETING_ID);
                if (crosFeature != null)
                {
                    var crosDetails = new FeatureDemoDetails()
                    {
                        FeatureName = crosFeature.ExplanationHeader,
                        FeatureExplanation = crosFeature.ExplanationText,
                        VideoSource = crosFeature.VideoSource,
                        CanShowMore = true
                    };

                    _FeatureDemoDetails.Add(crosDetails);
                }
            }
        }

        /// <summary>
        /// Every one of these six events leads to Initialize, so any of them refreshes all shown
        /// values. DetachEvents has to remove the same six handlers.
        /// </summary>
        private void AttachEvents()
        {
            _EventHandler.TxSideChanged += EventHandler_TxSideChanged;
            _EventHandler.InitialFitCompleted += EventHandler_InitialFitCompleted;
            _EventHandler.InstrumentReadCompleted += EventHandler_InstrumentReadCompleted;
            _EventHandler.FittingTypeChanged += EventHandler_FittingTypeChanged;
            _EventHandler.HostLoadCompleted += EventHandler_HostLoadCompleted;
            _EventHandler.CurrentProgramChanged += EventHandler_CurrentProgramChanged;
        }

        private void DetachEvents()
        {
            _EventHandler.TxSideChanged -= EventHandler_TxSideChanged;
            _EventHandler.InitialFitCompleted -= EventHandler_InitialFitCompleted;
            _EventHandler.InstrumentReadCompleted -= EventHandler_InstrumentReadCompleted;
            _EventHandler.FittingTypeChanged -= EventHandler_FittingTypeChanged;
            _EventHandler.HostLoadCompleted -= EventHandler_HostLoadCompleted;
            _EventHandler.CurrentProgramChanged -= EventHandler_CurrentProgramChanged;
        }

        private void EventHandler_CurrentProgramChanged(object? sender, EventArgs<EarSide> e)
        {
            Initialize();
        }

        private void EventHandler_InitialFitCompleted(object? sender, EventArgs<EarSide> e)
        {
            Initialize();
        }

        private void EventHandler_TxSideChanged(object? sender, EventArgs<EarSide> e)
        {
            Initialize();
        }

        private void EventHandler_HostLoadCompleted(object? sender, EventArgs e)
        {
            Initialize();
        }

        private void EventHandler_FittingTypeChanged(object? sender, EventArgs<FittingTypes, FittingTypes> e)
        {
            Initialize();
        }

        private void EventHandler_InstrumentReadCompleted(object? sender, EventArgs e)
        {
            Initialize();
        }

        /// <inheritdoc />
        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            // The IsInitialized check keeps balance writes off during InitializeAsync. For
            // example, a slider moved to 3 after initialization sends 3 to SetMicCrosBalance.
            if (args.PropertyName == nameof(SliderValue) && IsInitialized)
            {
                // This override returns void, so the task is passed to Await instead of being
                // returned.
                _CrosHandler.SetMicCrosBalance(SliderValue).Await();
            }
        }

        /// <summary>
        /// Detaches the domain events after base disposal so the handler's events stop calling
        /// Initialize on this instance.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            DetachEvents();
        }

        /// <summary>
        /// String-service keys used with GetString and StringService.GetString. InitializeAsync
        /// passes this type to AddStrings.
        /// </summary>
        public static class RunTimeStringIDs
        {
            public static readonly string CrosMicrophoneLevel = "11290";
            public static readonly string MoreCROS = "11301";
            public static readonly string LessCROS = "11300";
            public static readonly string ActivateHearingAidMicrophone = "11291";
            public static readonly string CrosMuteToggleToolTip = "11292";
            public static readonly string CrosTooltipWithUserGuide = "11041";
            public static readonly string CrosTooltipWithoutUserGuide = "11008";
            public static readonly string FeatureDemoPlayer = "9489";
            public static readonly string FeatureDemo = "11274";
            public static readonly string WhatIsCrosBiCros = "11042";
        }
    }
}
