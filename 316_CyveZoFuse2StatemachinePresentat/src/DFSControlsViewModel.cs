/*
 * Drives a calibration control panel: radio buttons choose which ear to calibrate, left and right
 * toggles mute each side, and checkboxes show or hide target curves per input level. The
 * constructor builds the mute toggles and empty containers and subscribes to mute-change and
 * connection-lost events. InitializeAsync then registers strings, fills the containers, and reads
 * mute states from the session handler. Side selection is enabled only once the dispatcher is
 * idle. Mute clicks are written to the session handler, and MuteChangedEvent reads the state back
 * into the toggles. SetSideContentProvider must be called before any target checkbox is toggled.
 */
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Connection;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation;
using BaseViewModel = CyveZo.Fuse3.Presentation.BaseViewModel;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    /// <summary>
    /// Side selection, mute access and target-curve visibility are all gated by
    /// CalibrationRequiredSide and CanSelectSide, which callers set through
    /// SetCalibrationRequiredSide and HandleControlsAccess.
    /// </summary>
    public class DFSControlsViewModel : BaseViewModel, IDFSControlsViewModel
    {
        IStatemachinePresentationFactory _PresentationFactory;
        IComponentFactory _ComponentFactory;
        IFittingAPISessionPropertiesHandler _SessionHandler;
        IMSGChartSideContentProvider _SideContentProvider;
        IEventAggregator _EventAggregator;
        EarSide _CurrentCalibrationSide;
        bool _CanSelectSide;
        /// <summary>
        /// Private methods read this field directly rather than the property; it changes only
        /// through the CalibrationRequiredSide setter.
        /// </summary>
        EarSide _CalibrationRequiredSide;
        bool _HasRightCalibrationData;
        bool _HasLeftCalibrationData;
        /// <summary>
        /// Maps each input level to whether its target curve is shown; it holds only the keys that
        /// SetupTargetsDisplayOptions adds for the current curve configuration.
        /// </summary>
        Dictionary<InputLevel, Boolean> _TargetCurvesOptions;

        public DFSControlsViewModel(IStringServiceViewModel stringServiceViewModel, IStatemachinePresentationFactory presentationFactory, IEventAggregator eventAggregator, IFittingAPISessionPropertiesHandler sessionHandler, IComponentFactory componentFactory)
        : base(stringServiceViewModel)
        {

            _PresentationFactory = presentationFactory;
            _ComponentFactory = componentFactory;
            _SessionHandler = sessionHandler;
            _EventAggregator = eventAggregator;

            // When no presentation factory is given, the two mute toggles, SideOptions and
            // TargetsOptions stay null; SetupSideOptions and OnConnectionLost check SideOptions
            // for null before use.
            if (_PresentationFactory != null)
            {
                // The variable is reassigned for the left toggle only after the right toggle has
                // received this instance, so each toggle keeps its own command and automation id.
                var muteCommand = new AnalyticsDelegateCommand<EarSide?>(p => OnMuteRequested(p).Await(), DFSCalibrationAutomationIds.MuteRightSideAction);
                RightMuteViewModel = _PresentationFactory.CreateToggleItem(_PresentationFactory.CreateContent(_ComponentFactory.CreateLayoutViewModel(), null), muteCommand, EarSide.Right);
                InitializeMuteViewModel(RightMuteViewModel, EarSide.Right, DFSCalibrationAutomationIds.MuteRightSideAction);

                muteCommand = new AnalyticsDelegateCommand<EarSide?>(p => OnMuteRequested(p).Await(), DFSCalibrationAutomationIds.MuteLeftSideAction);
                LeftMuteViewModel = _PresentationFactory.CreateToggleItem(_PresentationFactory.CreateContent(_ComponentFactory.CreateLayoutViewModel(), null), muteCommand, EarSide.Left);
                InitializeMuteViewModel(LeftMuteViewModel, EarSide.Left, DFSCalibrationAutomationIds.MuteLeftSideAction);

                SideOptions = _PresentationFactory.CreateItemsControlViewModel<IBindableRadioButtonViewModel<ObjectName>>();
                TargetsOptions = _ComponentFactory?.CreateLayoutContentObjectItemsViewModel();
                
            }
            LegendCommand = new AnalyticsDelegateCommand(() =>
            {
            }, DFSCalibrationAutomationIds.LegendAction);

            // Both handlers are removed in Dispose; without that, the aggregator would keep
            // calling into a disposed instance.
            _EventAggregator?.GetEvent<MuteChangedEvent>().Subscribe(OnMuteChanged);
            _EventAggregator?.GetEvent<ConnectionLostEvent>().Subscribe(OnConnectionLost);
        }

        public IBindableToggleButtonViewModel<IBindableContentControlViewModel<ILayoutViewModel>> RightMuteViewModel { get; }
        public IBindableToggleButtonViewModel<IBindableContentControlViewModel<ILayoutViewModel>> LeftMuteViewModel { get; }
        public IBindableItemsControlViewModel<IBindableRadioButtonViewModel<ObjectName>> SideOptions { get; }
        public ILayoutContentObjectItemsViewModel TargetsOptions { get; }

        /// <summary>
        /// SetProperty raises change notification, and the side-selection command observes this
        /// property, CanSelectSide and CalibrationRequiredSide, so each change re-evaluates which
        /// radio buttons are enabled.
        /// </summary>
        public EarSide CurrentCalibrationSide { get => _CurrentCalibrationSide; set => SetProperty(ref _CurrentCalibrationSide, value); }
        public bool CanSelectSide { get => _CanSelectSide; set => SetProperty(ref _CanSelectSide, value); }
        public EarSide CalibrationRequiredSide { get => _CalibrationRequiredSide; set => SetProperty(ref _CalibrationRequiredSide, value); }
        /// <summary>
        /// Resolves both localized strings on every read and joins them with a newline, so it only
        /// yields text after InitializeAsync has registered the string keys.
        /// </summary>
        public string CalibrationToolTip
        {
            get
            {
                var header = GetString(RuntimeStrings.CalibrationHeader).StringValue;
                var details = GetString(RuntimeStrings.CalibrationDetails).StringValue;
                return $"{header}{Environment.NewLine}{details}";
            }
        }
        public bool HasRightCalibrationData { get => _HasRightCalibrationData; set => SetProperty(ref _HasRightCalibrationData, value); }
        public bool HasLeftCalibrationData { get => _HasLeftCalibrationData; set => SetProperty(ref _HasLeftCalibrationData, value); }
        public Dictionary<InputLevel, bool> TargetCurvesOptions { get => _TargetCurvesOptions; set => SetProperty(ref _TargetCurvesOptions, value); }
        public ICommand LegendCommand { get; }
        /// <summary>
        /// Applies the shared title, thumbnail and spacing layout to one mute toggle and tags it
        /// with its side; the constructor calls it once per toggle.
        /// </summary>
        void InitializeMuteViewModel(IBindableToggleButtonViewModel<IBindableContentControlViewModel<ILayoutViewModel>> muteViewModel, EarSide side, string automationId)
        {
            muteViewModel.Content.Content.Title.FontSize = CyveZo.Fuse3.Presentation.Interfaces.FontSize.Xl;
            muteViewModel.Content.Content.Title.FontForeground = PresentationBrush.Primary;
            muteViewModel.Content.Content.Title.TextTrimming = TextTrimming.CharacterEllipsis;
            muteViewModel.Content.Content.IsThumbnailSizeRestrictedToTitle = true;
            muteViewModel.Content.Content.TitleSharedSizeGroup = null;
            muteViewModel.Content.Content.ThumbnailTitleSpacing = MaterialAllSizes.Large;
            muteViewModel.Content.Content.Thumbnail.SetWidthAndHeight(MaterialAllSizes.Small, MaterialAllSizes.Small);
            muteViewModel.IsVisible = true;
            muteViewModel.AutomationId = automationId;
            muteViewModel.Tag = side;
        }

        /// <summary>
        /// Sets the required and the current side to the same value, then syncs the radio checks.
        /// For example, passing Right makes Right the current side, and only the Right radio stays
        /// checked.
        /// </summary>
        public void SetCalibrationRequiredSide(EarSide side)
        {
            CalibrationRequiredSide = side;
            CurrentCalibrationSide = side;
            UpdateDFSSelectedSide();
        }

        /// <summary>
        /// Compares each radio's command parameter with the current side using Equals, so exactly
        /// the matching option is checked and all others are cleared.
        /// </summary>
        private void UpdateDFSSelectedSide()
        {
            SideOptions.ItemsSource.ToList()
                .ForEach(sideOption => sideOption.IsChecked = sideOption.CommandParameter.Equals(CurrentCalibrationSide));
        }
        /// <summary>
        /// A side's calibration-data flag is forced to false when it is the side returned by
        /// GetCrosTxSide. For example, (true, true) with GetCrosTxSide() returning Left gives Left
        /// false and Right true.
        /// </summary>
        public void SetHasCalibrationData(bool hasLeftCalibrationData, bool hasRightCalibrationData)
        {
            HasLeftCalibrationData = hasLeftCalibrationData && !(_SessionHandler.GetCrosTxSide() == EarSide.Left);
            HasRightCalibrationData = hasRightCalibrationData && !(_SessionHandler.GetCrosTxSide() == EarSide.Right);
        }

        /// <summary>
        /// The order matters: strings must be registered before the setup methods call GetString,
        /// and mute setup reads CalibrationRequiredSide, so that value should be set first.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            
            AddStrings(typeof(RuntimeStrings));
             SetupSideOptions();
            SetupMute();
            SetupTargetsDisplayOptions();

            // Queued at ContextIdle priority, so CanSelectSide becomes true only after
            // higher-priority dispatcher work has run; until then the side command cannot execute.
            await System.Windows.Application.Current.Dispatcher.BeginInvoke(() => {
                  CanSelectSide = true;
             }, System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Refreshes only the mute toggles and re-enables side selection; side options and target
        /// checkboxes are not rebuilt, so repeated calls add no duplicate items.
        /// </summary>
        public async Task Reinitialize()
        {
            SetupMute();

            await System.Windows.Application.Current.Dispatcher.BeginInvoke(() => {
                CanSelectSide = true;
            }, System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// OnTargetPowerBandSelected uses this provider without a null check, so it must be set
        /// before the user toggles a target checkbox.
        /// </summary>
        public void SetSideContentProvider(IMSGChartSideContentProvider sideContentProvider)
        {
           _SideContentProvider = sideContentProvider;
        }

        /// <summary>
        /// Side selection always follows allowInteraction, but a mute toggle is changed only when
        /// its side is part of the required side; otherwise its enabled state is left as SetupMute
        /// or OnConnectionLost set it.
        /// </summary>
        public void HandleControlsAccess(bool allowInteraction)
        {
            CanSelectSide = allowInteraction;
            if (CalibrationRequiredSide.ContainsSide(EarSide.Left))
            {
                LeftMuteViewModel.IsEnabled = allowInteraction;
            }

            if (CalibrationRequiredSide.ContainsSide(EarSide.Right))
            {
                RightMuteViewModel.IsEnabled = allowInteraction;
            }
        }

        /// <summary>
        /// Unsubscribes before base disposal so that no event arrives during or after teardown.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _EventAggregator?.GetEvent<MuteChangedEvent>().Unsubscribe(OnMuteChanged);
            _EventAggregator?.GetEvent<ConnectionLostEvent>().Unsubscribe(OnConnectionLost);
            base.Dispose(disposing);
        }

        private void SetupSideOptions()
        {
            // A null parameter becomes the default EarSide; the observed properties make the
            // framework re-query CanMakeSideSelection whenever any of them changes.
            var command = new DelegateCommand<EarSide?>(s => CurrentCalibrationSide = s.GetValueOrDefault(), CanMakeSideSelection)
                .ObservesProperty(() => CanSelectSide).ObservesProperty(() => CalibrationRequiredSide).ObservesProperty(() => CurrentCalibrationSide);
            // Captures the required side as it is at setup time; later changes to it do not update
            // this description.
            string developmentDescription = $"{GetType().Name} : {_CalibrationRequiredSide}";

            // Items are added once per InitializeAsync call in the order Both, Right, Left, each
            // starting checked according to CurrentCalibrationSide.
            if (SideOptions?.ItemsSource != null)
            {
                SideOptions.AddItems(new IBindableRadioButtonViewModel<ObjectName>[]
                {
                    _PresentationFactory.CreateBindableRadioButtonViewModel(command, EarSide.Both, CurrentCalibrationSide, GetString(RuntimeStrings.BothEars), developmentDescription, EarSide.Both, automationId: DFSCalibrationAutomationIds.GetCalibrateItemsAutomationIds(EarSide.Both.ToString())),
                    _PresentationFactory.CreateBindableRadioButtonViewModel(command, EarSide.Right, CurrentCalibrationSide, GetString(RuntimeStrings.RightEar), developmentDescription, EarSide.Right, automationId: DFSCalibrationAutomationIds.GetCalibrateItemsAutomationIds(EarSide.Right.ToString())),
                    _PresentationFactory.CreateBindableRadioButtonViewModel(command, EarSide.Left, CurrentCalibrationSide, GetString(RuntimeStrings.LeftEar), developmentDescription, EarSide.Left, automationId: DFSCalibrationAutomationIds.GetCalibrateItemsAutomationIds(EarSide.Left.ToString()))
                });
            }
        }
        /// <summary>
        /// Mute state comes from the session handler for each side, and a toggle is enabled only
        /// when its side is contained in the required side; SetMuteContent then matches the icon
        /// and text to IsChecked.
        /// </summary>
        private void SetupMute()
        {
            LeftMuteViewModel.AutomationId = DFSCalibrationAutomationIds.MuteRightAction;
            LeftMuteViewModel.IsChecked = _SessionHandler.GetIsMuted(EarSide.Left);
            LeftMuteViewModel.IsEnabled = _CalibrationRequiredSide.ContainsSide(EarSide.Left);
            SetMuteContent(LeftMuteViewModel);

            RightMuteViewModel.AutomationId = DFSCalibrationAutomationIds.MuteLeftAction;
            RightMuteViewModel.IsChecked = _SessionHandler.GetIsMuted(EarSide.Right);
            RightMuteViewModel.IsEnabled = _CalibrationRequiredSide.ContainsSide(EarSide.Right);
            SetMuteContent(RightMuteViewModel);
        }
        /// <summary>
        /// Soft and Loud checkboxes are always added; Medium is added only for the two three-band
        /// configurations. ThreePowerBands_506580 takes the _65 and _80 label keys, and any other
        /// configuration takes _70 and _90. For example, ThreePowerBands_507090 yields three boxes
        /// labelled from _50, _70 and _90. Any other configuration yields two, labelled from _50
        /// and _90. All start checked.
        /// </summary>
        private void SetupTargetsDisplayOptions()
        {
            var command = new DelegateCommand<InputLevel?>(OnTargetPowerBandSelected);

            TargetsOptions.Title.Text = GetString(RuntimeStrings.TargetCurves);
            ((IItemsViewModel)TargetsOptions.Content).Spacing = MaterialAllSizes.Medium;
            ((IItemsViewModel)TargetsOptions.Content).Orientation = CyveZo.Fuse3.Component.Interfaces.ItemOrientation.Vertical;
            var powerBands = _SessionHandler.CurrentCurveConfiguration;
            var _65 = powerBands == PowerBands.ThreePowerBands_506580 ? RuntimeStrings._65 : RuntimeStrings._70;
            var _90 = powerBands == PowerBands.ThreePowerBands_506580 ? RuntimeStrings._80 : RuntimeStrings._90;
            // Assigning a new dictionary raises one change notification; the indexer writes that
            // follow, and those in OnTargetPowerBandSelected, do not raise notifications.
            TargetCurvesOptions = new();
            TargetsOptions.AddItem(_PresentationFactory.CreateCheckBoxActionItem(command, GetString(RuntimeStrings._50), InputLevel.Soft, true,
                 automationId: DFSCalibrationAutomationIds.GetCalibrateItemsAutomationIds(nameof(PowerBands) + "_" + InputLevel.Soft)));
            TargetCurvesOptions[InputLevel.Soft] = true;
            if (powerBands == PowerBands.ThreePowerBands_506580 || powerBands == PowerBands.ThreePowerBands_507090)
            {
                TargetsOptions.AddItem(_PresentationFactory.CreateCheckBoxActionItem(command, GetString(_65), InputLevel.Medium, true,
                    automationId: DFSCalibrationAutomationIds.GetCalibrateItemsAutomationIds(nameof(PowerBands) + "_" + InputLevel.Medium)));
                TargetCurvesOptions[InputLevel.Medium] = true;
            }
            TargetsOptions.AddItem(_PresentationFactory.CreateCheckBoxActionItem(command, GetString(_90), InputLevel.Loud, true,
                 automationId: DFSCalibrationAutomationIds.GetCalibrateItemsAutomationIds(nameof(PowerBands) + "_" + InputLevel.Loud)));
            TargetCurvesOptions[InputLevel.Loud] = true;
        }

        /// <summary>
        /// The toggle follows the provider's current display state rather than the checkbox value.
        /// A curve that is shown is hidden and marked false, and one that is hidden is shown and
        /// marked true; a null level is treated as the default InputLevel.
        /// </summary>
        private void OnTargetPowerBandSelected(InputLevel? inputLevel)
        {
            if (_SideContentProvider.IsTargetCurveDisplayed(inputLevel.GetValueOrDefault()))
            {
                TargetCurvesOptions[inputLevel.GetValueOrDefault()] = false;
                _SideContentProvider.HideTargetCurve(inputLevel.GetValueOrDefault());
            }
            else
            {
                TargetCurvesOptions[inputLevel.GetValueOrDefault()] = true;
                _SideContentProvider.DisplayTargetCurve(inputLevel.GetValueOrDefault());
            }
        }
        /// <summary>
        /// Returns false when there is no side or selection is disabled; otherwise only sides that
        /// ContainsSide reports as part of the required side can be chosen.
        /// </summary>
        private bool CanMakeSideSelection(EarSide? side)
        {
            var result = false;
            if (side.HasValue && CanSelectSide)
            {
                result = _CalibrationRequiredSide.ContainsSide(side.Value);
            }
            return result;
        }

        /// <summary>
        /// Reads the toggle's IsChecked at the time the command runs and writes it to the session
        /// handler with notifyChange false. A null side, a side with no toggle such as Both, or a
        /// null IsChecked leaves the mute state unchanged.
        /// </summary>
        private async Task OnMuteRequested(EarSide? side)
        {
            if (side.HasValue)
            {
                var muteAction = GetMuteActionBySide(side.GetValueOrDefault());
                if (muteAction != null)
                {
                    var isMuted = muteAction.IsChecked;
                    if (isMuted.HasValue)
                    {
                        await _SessionHandler.SetIsMuted(side.Value, isMuted.GetValueOrDefault(), notifyChange: false);
                    }
                }
            }
        }
        /// <summary>
        /// The event names the changed side or sides, and each toggle is refreshed only when
        /// ContainsSide matches its side.
        /// </summary>
        private void OnMuteChanged(EventArgs<EarSide, bool> e)
        {
            UpdateMuteForSide(EarSide.Left, e);
            UpdateMuteForSide(EarSide.Right, e);
        }

        /// <summary>
        /// Acts only in binaural calibration mode, and only when the side still connected is the
        /// opposite of the lost one. For example, losing Left while Right is connected makes Right
        /// the required and current side, checks only the Right radio, and disables the Left mute
        /// toggle.
        /// </summary>
        private void OnConnectionLost(EarSide side)
        {
            if (_SessionHandler.IsBinaural && _SessionHandler.Mode == FittingMode.Calibration)
            {
                var oppositeSide = side.ReturnOppositeSide();
                if (_SessionHandler.GetConnectedSide() == oppositeSide)
                {
                    if (SideOptions?.ItemsSource != null)
                    {
                        this.SetCalibrationRequiredSide(oppositeSide);
                        SideOptions.ItemsSource.ToList().ForEach(s => s.IsChecked = (EarSide)s.CommandParameter == oppositeSide);

                        if (side == EarSide.Left && LeftMuteViewModel != null)
                        {
                            LeftMuteViewModel.IsEnabled = false;
                        }
                        else if (side == EarSide.Right && RightMuteViewModel != null)
                        {
                            RightMuteViewModel.IsEnabled = false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The new value comes from the session handler, not from the event arguments, so the
        /// toggle always shows the handler's current state.
        /// </summary>
        private void UpdateMuteForSide(EarSide side, EventArgs<EarSide, bool> e)
        {
            if (e.Value.ContainsSide(side))
            {
                var muteAction = GetMuteActionBySide(side);
                if (muteAction != null)
                {
                    muteAction.IsChecked = _SessionHandler.GetIsMuted(side);
                    SetMuteContent(muteAction);
                }
            }
        }
        /// <summary>
        /// A checked (muted) toggle shows the VolumeOn icon with the Unmute label, and an unchecked
        /// one shows VolumeOff with the Mute label.
        /// </summary>
        private void SetMuteContent(IBindableToggleButtonViewModel<IBindableContentControlViewModel<ILayoutViewModel>> muteViewModel)
        {
            if (muteViewModel != null)
            {
                var content = muteViewModel.Content;
                if (content != null)
                {
                    var isMuted = muteViewModel.IsChecked;
                    if (isMuted.Value)
                    {
                        content.Content.Thumbnail.Content = IconTypes.VolumeOn;
                        content.Content.Title.Text = GetString(RuntimeStrings.Unmute);
                    }
                    else
                    {
                        content.Content.Thumbnail.Content = IconTypes.VolumeOff;
                        content.Content.Title.Text = GetString(RuntimeStrings.Mute);
                    }
                }
            }
        }
        /// <summary>
        /// Returns null for Both or any side other than Left and Right; each caller checks for null
        /// before using the result.
        /// </summary>
        private IBindableToggleButtonViewModel<IBindableContentControlViewModel<ILayoutViewModel>> GetMuteActionBySide(EarSide side)
        {
            var muteAction = (IBindableToggleButtonViewModel<IBindableContentControlViewModel<ILayoutViewModel>>)null;

            if (side == EarSide.Right)
            {
                muteAction = RightMuteViewModel;
            }
            else if (side == EarSide.Left)
            {
                muteAction = LeftMuteViewModel;
            }
            return muteAction;
        }

        /// <summary>
        /// Keys passed to GetString; InitializeAsync registers them through
        /// AddStrings(typeof(RuntimeStrings)).
        /// </summary>
        private static class RuntimeStrings
        {
            public const string BothEars = "7568";
            public const string RightEar = "7569";
            public const string LeftEar = "7570";
            public const string TargetCurves = "8016";
            public const string _50 = "7677";
            public const string _65 = "8012";
            public const string _80 = "8013";
            public const string _70 = "3498";
            public const string _90 = "3500";
            public const string CalibrationHeader = "7816";
            public const string CalibrationDetails = "10766";
            public const string Legends = "10779";
            public const string Mute = "9502";
            public const string Unmute = "9601";
        }
    }
}
