/*
 * Holds the state for one ear in the audiogram-change dialog: a chart, an option selector, two
 * dated radio buttons for the instrument and host audiograms, and an instrument header. The
 * constructor builds these, records the starting option and audiogram as a baseline, and then
 * subscribes to the shared AudiogramChangeContext. Event handlers filter by ear, write the new
 * option and selected audiogram back into the context, and refresh the chart's host curves.
 * IsDirty compares the context against the baseline. Dispose detaches the three handlers again.
 */
using System;
using System.Windows;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.Patient.Models.AudiogramChange;
using CyveZo.Fuse2.Patient.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Pattern.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.Fuse2.Patient.ViewModels
{
    public class ChangeAudiogramSideViewModel : BaseViewModel
    {
        private static class RunTimeStringIDs
        {
            public const string InstrumentAudiogram = "7697";
            public const string AudiogramHistory = "11396";
            public const string SessionAudiogram = "11397";
            public const string RightInstrument = "3760";
            public const string LeftInstrument = "3761";
            public const string NoRightInstrument = "9531";
            public const string NoLeftInstrument = "9532";
            public const string BiModalInstrument = "11410";
        }

        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IPatternFactory _PatternFactory;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private AudiogramChangeContext _AudiogramContext;
        /// <summary>
        /// Baseline taken in the constructor and re-taken by OnNoahAudiogramChanged; IsDirty
        /// compares the context's current selection against it by reference.
        /// </summary>
        private IAudiogram _CachedSelectedAudiogram;
        private IAudiogram _CacheHostSelectedAudiogram;
        private AudiogramOptionType _CachedOptionType;
        /// <summary>
        /// Only assigned false in the constructor and true in OnNoahAudiogramChanged, so once set
        /// it keeps IsDirty true for the rest of this instance's life, as long as a radio button is
        /// enabled.
        /// </summary>
        private bool _IsNoahAudiogramChanged;

        #region Properties ***********************************************

        private EarSide _Side;
        public EarSide Side
        {
            get => _Side;
            set => SetProperty(ref _Side, value);
        }

        private bool _IsSideAvailable;
        public bool IsSideAvailable
        {
            get => _IsSideAvailable;
            set => SetProperty(ref _IsSideAvailable, value);
        }

        private AudiogramViewModel _AudiogramChartViewModel;
        public AudiogramViewModel AudiogramChartViewModel
        {
            get => _AudiogramChartViewModel;
            set => SetProperty(ref _AudiogramChartViewModel, value);
        }

        private AudiogramOptionViewModel _AudiogramOptionViewModel;
        public AudiogramOptionViewModel AudiogramOptionViewModel
        {
            get => _AudiogramOptionViewModel;
            set => SetProperty(ref _AudiogramOptionViewModel, value);
        }

        private DatedRadioButtonViewModel _HostRadioButtonViewModel;
        public DatedRadioButtonViewModel HostRadioButtonViewModel
        {
            get => _HostRadioButtonViewModel;
            set => SetProperty(ref _HostRadioButtonViewModel, value);
        }

        private DatedRadioButtonViewModel _InstrumentRadioButtonViewModel;
        public DatedRadioButtonViewModel InstrumentRadioButtonViewModel
        {
            get => _InstrumentRadioButtonViewModel;
            set => SetProperty(ref _InstrumentRadioButtonViewModel, value);
        }

        private IInstrumentHeaderViewModel _InstrumentHeaderViewModel;
        public IInstrumentHeaderViewModel InstrumentHeaderViewModel
        {
            get => _InstrumentHeaderViewModel;
            set => SetProperty(ref _InstrumentHeaderViewModel, value);
        }

        public bool IsDirty
        {
            get
            {
                // Dirty means the context no longer matches the baseline in one of three ways: a
                // different option type, a different selected audiogram object (IAudiogram
                // operands compare by reference), or the flag set by OnNoahAudiogramChanged. Even
                // then the result is false when both radio buttons are disabled, meaning neither
                // audiogram date existed. Example: baseline Host, the user picks Instrument, and
                // the instrument button is enabled, so the result is true.
                if (_AudiogramContext != null)
                {
                    if (_IsNoahAudiogramChanged
                        || _AudiogramContext.GetSelectedOptionForSide(_Side) != _CachedOptionType
                        || _AudiogramContext.GetSelectedAudiogramForSide(_Side) != _CachedSelectedAudiogram)
                    {
                        return InstrumentRadioButtonViewModel.IsEnabled || HostRadioButtonViewModel.IsEnabled;
                    }
                }

                return false;
            }
        }
        #endregion

        public ChangeAudiogramSideViewModel(EarSide side, IStringServiceManager stringServiceManager, IFittingAPISessionPropertiesHandler sessionHandler, AudiogramChangeContext context, IPatternFactory patternFactory, IFittingAPIConnectionHandler connectionHandler) : base(stringServiceManager)
        {
            _SessionHandler = sessionHandler;
            _Side = side;
            _PatternFactory = patternFactory;
            _ConnectionHandler = connectionHandler;
            _AudiogramContext = context;
            AddStrings(typeof(RunTimeStringIDs));

            AudiogramChartViewModel = new AudiogramViewModel(StringService, _SessionHandler, context, _Side);
            AudiogramOptionViewModel = new AudiogramOptionViewModel(_Side, _SessionHandler, context, _AudiogramChartViewModel, true);
            // Each radio button is enabled only when the date passed here is non-null (see
            // DatedRadioButtonViewModel).
            InstrumentRadioButtonViewModel = new DatedRadioButtonViewModel(_Side, _AudiogramChartViewModel?.InstrumentAudiogramDate, GetString(RunTimeStringIDs.InstrumentAudiogram), context, AudiogramOptionType.Instrument, _AudiogramChartViewModel, _AudiogramOptionViewModel);
            // With a host audiogram available, a single one gets the session caption and several
            // get the history caption; with none, the caption falls back to the session one.
            ObjectName audiogramCaption = AudiogramOptionViewModel.IsHostAudiogramAvailable ? AudiogramOptionViewModel.IsSingleHostAudiogram ? GetString(RunTimeStringIDs.SessionAudiogram) : GetString(RunTimeStringIDs.AudiogramHistory) : GetString(RunTimeStringIDs.SessionAudiogram);
            HostRadioButtonViewModel = new DatedRadioButtonViewModel(_Side, _AudiogramChartViewModel?.HostAudiogramDate, audiogramCaption, context, AudiogramOptionType.Host, _AudiogramChartViewModel, _AudiogramOptionViewModel);
            // Runs before the handlers are subscribed below, so a button selected here raises the
            // option event without reaching this instance's OnAudiogramOptionChanged.
            SetSelectedRadioButton();
            InitializeInstrumentHeaderViewModel();
            IsSideAvailable = _SessionHandler.GetActiveProduct(Side) != null;

            _IsNoahAudiogramChanged = false;
            if (_AudiogramContext != null)
            {
                // The audiogram baseline comes from the session handler, while the option baseline
                // comes from the context.
                _CachedSelectedAudiogram = _Side == EarSide.Right ? sessionHandler.RightAudiogram : sessionHandler.LeftAudiogram;
                _CacheHostSelectedAudiogram = _AudiogramContext.GetSelectedHostAudiogramForSide(_Side);
                _CachedOptionType = _AudiogramContext.GetSelectedOptionForSide(_Side);
                _AudiogramContext.AudiogramOptionChanged += OnAudiogramOptionChanged;
                _AudiogramContext.HostAudiogramChanged += OnHostAudiogramChanged;
                _AudiogramContext.NoahAudiogramChanged += OnNoahAudiogramChanged;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Detaches exactly the three handlers added in the constructor; the null check matches
            // the constructor's guard.
            if (_AudiogramContext != null)
            {
                _AudiogramContext.AudiogramOptionChanged -= OnAudiogramOptionChanged;
                _AudiogramContext.HostAudiogramChanged -= OnHostAudiogramChanged;
                _AudiogramContext.NoahAudiogramChanged -= OnNoahAudiogramChanged;
            }
        }

        #region Callbacks ************************************************
        /// <summary>
        /// Every side view model receives every option event, so each one ignores events for the
        /// other ear. For its own ear it stores the option and makes the matching audiogram
        /// current: the instrument audiogram for Instrument, otherwise the host audiogram last
        /// chosen. Host curves are refreshed only for Instrument.
        /// </summary>
        private void OnAudiogramOptionChanged(object sender, AudiogramOptionEventArgs e)
        {
            if (e.Side != _Side)
            {
                return;
            }

            _AudiogramContext.SetSelectedOptionForSide(e.Side, e.OptionType);
            IAudiogram audiogram = e.OptionType == AudiogramOptionType.Instrument ? _AudiogramContext.GetInstrumentAudiogramForSide(_Side) : _AudiogramContext.GetSelectedHostAudiogramForSide(_Side);
            _AudiogramContext.SetSelectedAudiogram(audiogram);
            if (e.OptionType == AudiogramOptionType.Instrument)
            {
                AudiogramChartViewModel.UpdateHostCurves();
            }
        }

        /// <summary>
        /// A host audiogram pick implies the Host option, so the option is switched first. The
        /// picked audiogram then becomes both the stored host choice and the current selection.
        /// Null audiograms and other ears are ignored.
        /// </summary>
        private void OnHostAudiogramChanged(object sender, HostAudiogramEventArgs e)
        {
            if(e.Audiogram == null || e.Audiogram.Side != _Side)
            {
                return;
            }
            UpdateSelectedOption(AudiogramOptionType.Host);
            _AudiogramContext.SetSelectedHostAudiogram(e.Audiogram);
            _AudiogramContext.SetSelectedAudiogram(e.Audiogram);
            AudiogramChartViewModel.UpdateHostCurves();
        }

        /// <summary>
        /// Re-baselines to the context's current selection so later comparisons start from it,
        /// refreshes the chart and the options, and sets the flag that keeps this side dirty.
        /// </summary>
        private void OnNoahAudiogramChanged(object sender, EventArgs args)
        {
            _CachedSelectedAudiogram = _AudiogramContext.GetSelectedAudiogramForSide(_Side);
            _CacheHostSelectedAudiogram = _AudiogramContext.GetSelectedHostAudiogramForSide(_Side);
            AudiogramChartViewModel.UpdateHostCurves();
            AudiogramOptionViewModel.InitializeOptions();
            _IsNoahAudiogramChanged = true;
        }

        /// <summary>
        /// Does nothing when the option already matches. Otherwise this instance's option handler
        /// is detached while the option and radio buttons change. Selecting a radio button raises
        /// AudiogramOptionChanged, which would re-enter OnAudiogramOptionChanged, and
        /// OnHostAudiogramChanged sets the audiogram itself right afterwards. Other subscribers,
        /// such as the dialog, still receive the event.
        /// </summary>
        private void UpdateSelectedOption(AudiogramOptionType optionType)
        {
            if (_AudiogramContext?.GetSelectedOptionForSide(_Side) != optionType)
            {
                _AudiogramContext.AudiogramOptionChanged -= OnAudiogramOptionChanged;
                _AudiogramContext.SetSelectedOptionForSide(_Side, optionType);
                SetSelectedRadioButton();
                _AudiogramContext.AudiogramOptionChanged += OnAudiogramOptionChanged;
            }
        }
        #endregion

        /// <summary>
        /// Only enabled buttons are touched, so a disabled button keeps its current state. Setting
        /// the matching button to true raises the option event through
        /// DatedRadioButtonViewModel.IsSelected; setting a button to false raises nothing.
        /// </summary>
        private void SetSelectedRadioButton()
        {
            AudiogramOptionType selectedOption = _AudiogramContext.GetSelectedOptionForSide(_Side);
			if (HostRadioButtonViewModel != null && HostRadioButtonViewModel.IsEnabled)
			{
				HostRadioButtonViewModel.IsSelected = selectedOption == AudiogramOptionType.Host;
			}

			if (InstrumentRadioButtonViewModel != null && InstrumentRadioButtonViewModel.IsEnabled)
			{
				InstrumentRadioButtonViewModel.IsSelected = selectedOption == AudiogramOptionType.Instrument; 
			}
		}

        private void InitializeInstrumentHeaderViewModel()
        {
            // The header is created once; later calls reuse it and only refresh the
            // device-dependent parts below.
            if (InstrumentHeaderViewModel == null)
            {
                InstrumentHeaderViewModel = _PatternFactory?.CreateInstrumentHeaderViewModel();
                if (_Side == EarSide.Right)
                {
                    InstrumentHeaderViewModel.Title.Title.Text = GetString("3760");
                }
                else if (_Side == EarSide.Left)
                {
                    InstrumentHeaderViewModel.Title.Title.Text = GetString("3761");
                }
                InstrumentHeaderViewModel.Title.Title.FontSize = CyveZo.Fuse3.Presentation.Interfaces.FontSize.Body;
            }
            var isDetectorReceiver = false;
            DetectableReceiverData recevierData = null;
            var deviceInformation = _ConnectionHandler.GetDeviceInformation(_Side);
            var noToBlePairedSide = deviceInformation?.ReceiverData == null;
            // Without receiver data, whether device information or its ReceiverData is null, the
            // header is not filled from the product. Instead the dedicated bimodal flag is
            // computed and the method returns. The flag is true only when the session is not
            // binaural and the opposite ear has an active product whose store reports a bimodal
            // dedicated product; a null store counts as false.
            if (noToBlePairedSide)
            {
                var activeProduct = _SessionHandler.GetActiveProduct(_Side.ReturnOppositeSide());
                IsUIDedicatedBimodal = !_SessionHandler.IsBinaural && activeProduct != null && (activeProduct.ProductStore?.IsBimodalDedicatedProduct() ?? false);
                return;
            }

            // The tube length from the current receiver data becomes the text of an ObjectName
            // with id -1.
            ObjectName receivrtTube = new ObjectName(-1,
                deviceInformation.ReceiverData.CurrentReceiverData.TubeLength.ToString());
            var activeProductForSide = _SessionHandler.GetActiveProduct(_Side);
            
            if (activeProductForSide != null)
            {
                isDetectorReceiver = activeProductForSide.IsDetectableReceiverSupported;
            }

            var productStore = activeProductForSide?.ProductStore;
            if (productStore != null)
            {
                // The third argument is true only for a non-custom device without detectable
                // receiver support.
                InstrumentHeaderViewModel.FullName?.InitializeFromProductAndDeviceCalibration(
                    productStore, productStore.CurrentDeviceCalibration,
                    !productStore.IsCustomDevice() && !isDetectorReceiver, receivrtTube, _Side, _SessionHandler.IsFlexDevice(_Side, productStore));

                // For detectable receivers, receiver data is read from the session handler and
                // pushed into the header's detectable receiver view model when both exist.
                if (isDetectorReceiver)
                {
                    recevierData = _SessionHandler.GetReceiverData(_Side);
                    if (recevierData != null && InstrumentHeaderViewModel.FullName != null)
                    {
                        InstrumentHeaderViewModel.FullName.DetectableReceiverViewModel.SetReceiverData(recevierData.CurrentReceiverData);
                    }
                }
            }
        }
        /// <summary>
        /// Assigned only in the no-receiver branch of InitializeInstrumentHeaderViewModel;
        /// otherwise it keeps its default of false.
        /// </summary>
        private bool _IsUIDedicatedBimodal;
        public bool IsUIDedicatedBimodal
        {
            get => _IsUIDedicatedBimodal;
            set { SetProperty(ref _IsUIDedicatedBimodal, value); }
        }
    }
}
