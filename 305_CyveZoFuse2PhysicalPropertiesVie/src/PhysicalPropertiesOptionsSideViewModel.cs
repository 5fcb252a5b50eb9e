/*
 * Backs the options panel for one ear side. It lists the vent/dome, tube, dome size, bands
 * quantity, max gain and max output choices for a product, chooses which entry to show, and writes
 * each choice back through the physical-properties handler. Initialize subscribes to events and
 * resolves the configuration name from the product's power levels. Setting
 * SelectedConfigurationTypeName to a non-null value runs Update, which loads the feature list and
 * then rebuilds each list in a fixed order. Selections reach the handler and event aggregator
 * through the property setters and OnPropertyChanged. A VentDomeChangedEvent for this side
 * re-syncs the shown values from the handler, and the pause and connection-terminated events drop
 * and restore the event subscriptions.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Automation.Instruments;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using System.Windows;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.PhysicalProperties.ViewModels;
using Prism.Events;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.XPlatform.HardwareExtensions;
using CyveZo.Fuse2.StringService.Interfaces;
using ICyveZoDialogService = CyveZo.Fuse3.Dialogs.Interfaces.ICyveZoDialogService;

#endregion

namespace CyveZo.Fuse2.PhysicalProperties.ViewModels
{
    public class PhysicalPropertiesOptionsSideViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Dependencies come from the constructor; the view model reads and writes all fitting
        /// state through these handlers and keeps no model of its own.
        /// </summary>
        private IEventAggregator _EventAggregator;
        private IFittingAPISessionPropertiesHandler _SessionProperties;
        private IFittingAPIConnectionHandler _ConnectionHandler;
        private IFittingAPIDfsCalibrationHandler _CalibrationHandler;        
        private IControlsExtendedFactory _ControlsExtendedFactory;
        private IFittingAPIPhysicalPropertiesHandler _PhysicalProperties;
        private IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
        private ILogger _Logger;
        private IPresentationFactory _PresentationFactory;

        private List<Feature> _PhysicalPropertiesFeatures;
        /// <summary>
        /// Snapshots of the selections taken by OnSaveCompleted, stored as string ids or raw values
        /// rather than item references.
        /// </summary>
        private string _selectedVentAtLastSave;
        private string _selectedDomeSizeAtLastSave;
        private string _selectedTubeSizeAtLastSave;
        /// <summary>
        /// Tracks whether OnPauseUpdates has dropped the event subscriptions, so resuming
        /// resubscribes only after a pause.
        /// </summary>
        private bool _UpdatesPaused;
        /// <summary>
        /// Starts true. UpdatePhysicalProperties sets it false when the device reports receiver
        /// data and a non-empty serial number, which sends the SelectedTube setter down its
        /// deferred branch.
        /// </summary>
        private bool _CanChangeTubeLength = true;
        /// <summary>
        /// Remembers the last vent/dome item picked under each earpiece type, so
        /// LoadSelectedVentDome can restore that pick when the user toggles between Dome and
        /// Earmold.
        /// </summary>
        private PhysicalPropertiesComboBoxItemImageViewModel _LastSelectedDomeComboBoxItem;
        private PhysicalPropertiesComboBoxItemImageViewModel _LastSelectedEarmoldComboBoxItem;
        private string _selectedBandQuantityAtLastSave;
        private string _selectedMaxGainAtLastSave;
        private string _selectedMaxOutputAtLastSave;

        /// <summary>
        /// Set by LoadAvailableVentDomes when the handler returns a recommended vent/dome id; it is
        /// forced false on a CROS/BiCROS transmitter side.
        /// </summary>
        private bool _IsRecommendationRibbonVisible;

        #endregion

        #region Properties

        /// <summary>
        /// Delegate wrapping OnEarPieceTypeChanged, assigned once in the constructor, so other code
        /// can switch the earpiece type without reaching the private method.
        /// </summary>
        public Action<EarSide, Earpiece> EarPieceTypeChanged { get; }

        public bool IsRecommendationRibbonVisible
        {
            get => _IsRecommendationRibbonVisible;
            set => SetProperty(ref _IsRecommendationRibbonVisible, value);
        }

        public bool IsSideEnabled
        {
            // Starts from CanModifySession. Only when one side is connected and the other
            // simulated, with no detected-device mismatch, does it also require this side to be
            // connected, or the session to be binaural with this side simulated and the opposite
            // side's instrument status OK. Example: CanModifySession true, this side simulated,
            // binaural, opposite side OK gives true; with the opposite side not OK it gives false.
            get
            {
                var isEnable = false;
                if (_SessionProperties != null)
                {
                    isEnable = _SessionProperties.CanModifySession;
                    if (_SessionProperties.IsOneSideConnectedOneSideSimulated() && !IsDetectedDeviceMismatch())
                    {
                        isEnable = isEnable && ((_SessionProperties.GetActiveProduct(Side)?.IsConnected ?? false) ||
                                                _SessionProperties.IsBinaural &&
                                                _SessionProperties.GetActiveProduct(Side)?.State == ActiveProductState.Simulated &&
                                                _SessionProperties.GetInstrumentStatus(Side.ReturnOppositeSide()) ==
                                                InstrumentStatus.OK);
                    }
                }

                return isEnable;
            }
        }

        /// <summary>
        /// String id of the vent/dome captured by InitializeCalibrationDirtyCaching;
        /// IsCalibrationDirty compares the current selection against it.
        /// </summary>
        public string SelectedVentDomeAtLastCalibration { get; set; }

        private bool _OptionsVisible;
        public bool OptionsVisible
        {
            get => _OptionsVisible;
            set => SetProperty(ref _OptionsVisible, value);
        }

        private EarSide _Side;
        public EarSide Side
        {
            get => _Side;
            set => SetProperty(ref _Side, value);
        }

        private IProduct _Product;
        public IProduct Product
        {
            get => _Product;
            set => SetProperty(ref _Product, value);
        }

        private bool _IsConfigurationVisibleOverride;
        /// <summary>
        /// When true, the configuration selector stays hidden whatever IsConfigurationVisible was
        /// set to. The setter raises IsConfigurationVisible because that getter combines both
        /// flags.
        /// </summary>
        public bool IsConfigurationVisibleOverride
        {
            get => _IsConfigurationVisibleOverride;
            set
            {
                if (SetProperty(ref _IsConfigurationVisibleOverride, value))
                {
                    RaisePropertyChanged("IsConfigurationVisible");
                }
            }
        }
        
        private bool _IsConfigurationVisible;
        /// <summary>
        /// Visible only when the stored flag is true and the override is false; the stored flag
        /// comes from the Product branch of OnPropertyChanged.
        /// </summary>
        public bool IsConfigurationVisible
        {
            get => _IsConfigurationVisible && !_IsConfigurationVisibleOverride;
            set => SetProperty(ref _IsConfigurationVisible, value);
        }

        private ObjectName _SelectedConfigurationTypeName;

        public ObjectName SelectedConfigurationTypeName
        {
            get { return _SelectedConfigurationTypeName; }
            set { SetProperty(ref _SelectedConfigurationTypeName, value); }
        }

        /// <summary>
        /// Display text for the receiver configuration, rebuilt by UpdateReceiverConfiguration
        /// after the tube or configuration changes.
        /// </summary>
        private ObjectName _ReceiverConfiguration;

        public ObjectName ReceiverConfiguration
        {
            get
            {
                return _ReceiverConfiguration;
            }
            set
            {
                SetProperty(ref _ReceiverConfiguration, value);

            }
        }


        private ObservableCollection<PhysicalPropertiesComboBoxItemViewModel> _VentsDomes;
        public ObservableCollection<PhysicalPropertiesComboBoxItemViewModel> VentsDomes
        {
            get => _VentsDomes;
            set => SetProperty(ref _VentsDomes, value);
        }

        /// <summary>
        /// Set after each LoadAvailableVentDomes. The count includes disabled header rows, so one
        /// dome plus one header gives false.
        /// </summary>
        private bool _HasSingleVentDome;
        public bool HasSingleVentDome
        {
            get => _HasSingleVentDome;
            set => SetProperty(ref _HasSingleVentDome, value);
        }

        private PhysicalPropertiesComboBoxItemImageViewModel _SelectedVentDome;
        public PhysicalPropertiesComboBoxItemImageViewModel SelectedVentDome
        {
            get => _SelectedVentDome;
            set => SetProperty(ref _SelectedVentDome, value);
        }

        private bool _IsTubesVisible;
        public bool IsTubesVisible
        {
            get => _IsTubesVisible;
            set => SetProperty(ref _IsTubesVisible, value);
        }

        private bool _IsTubesTooltipVisible;
        public bool IsTubesTooltipVisible
        {
            get => _IsTubesTooltipVisible;
            set => SetProperty(ref _IsTubesTooltipVisible, value);
        }

        public bool CanChangeTubeLength
        {
            get => _CanChangeTubeLength;
            set => SetProperty(ref _CanChangeTubeLength, value);
        }

        private ObservableCollection<PhysicalPropertiesComboBoxItemViewModel> _Tubes;
        public ObservableCollection<PhysicalPropertiesComboBoxItemViewModel> Tubes
        {
            get => _Tubes;
            set => SetProperty(ref _Tubes, value);
        }

        private PhysicalPropertiesComboBoxItemImageViewModel _SelectedTube;
        /// <summary>
        /// The first branch applies when the tube length may change or no tube is selected yet. It
        /// stores the value, resolves the tube feature value by string id, writes it to the
        /// handler, publishes TubeLengthChangedEvent and then rebuilds the receiver text. The order
        /// means listeners see the handler already updated. The else branch applies when the length
        /// is locked and a tube exists: the field still changes, but the handler is not written and
        /// the receiver text is rebuilt from the previously selected tube later.
        /// </summary>
        public PhysicalPropertiesComboBoxItemImageViewModel SelectedTube
        {
            get => _SelectedTube;
            set
            {
                if (CanChangeTubeLength || _SelectedTube == null)
                {               
                    if (SetProperty(ref _SelectedTube, value))
                    {
                        bool isDifferentDevice = IsDifferentDevice() ||
                                                 _SessionProperties
                                                     .GetInstrumentConnectionStatus(_Side)
                                                     .HasFlag(InstrumentConnectionStatus.Connected);

                        // Resolves to null when the features are not loaded or no tube value has
                        // the item's string id, and that null is then passed on to
                        // SetCurrentTubeSize.
                        TubeFeatureValue selectedTubeFeatureValue = GetFeatureValueFromObjectName(_SelectedTube?.Content, "JALLERIX.TubeSize") as TubeFeatureValue;
                        _PhysicalProperties.SetCurrentTubeSize(_Side, selectedTubeFeatureValue);
                        // First inform BoTE controls. 
                        _EventAggregator.GetEvent<TubeLengthChangedEvent>().Publish(new EventArgs<EarSide, ObjectName>(_Side, _SelectedTube?.Content));
                        // Update receiver configuration
                        UpdateReceiverConfiguration();
                    }
                }
                else
                {
                    // Captures the tube held before the change; the deferred update below renders
                    // the receiver configuration from this earlier tube, not from the new value.
                    PhysicalPropertiesComboBoxItemViewModel targetValue = _SelectedTube;
                    if (SetProperty(ref _SelectedTube, value))
                    {
                        // Runs through the WPF dispatcher at ContextIdle priority, so the receiver
                        // text is rebuilt after pending higher-priority work such as bindings.
                        // This needs Application.Current to exist.
                        Application.Current.Dispatcher.BeginInvoke(
                             new Action(() => UpdateReceiverConfiguration(targetValue)),
                             System.Windows.Threading.DispatcherPriority.ContextIdle);
                    }
                }
            }
        }

        private bool _IsEarpieceTypeVisible;
        public bool IsEarpieceTypeVisible
        {
            get => _IsEarpieceTypeVisible;
            set => SetProperty(ref _IsEarpieceTypeVisible, value);
        }

        private bool _IsVentsDomesVisible;
        public bool IsVentsDomesVisible
        {
            get => _IsVentsDomesVisible;
            set => SetProperty(ref _IsVentsDomesVisible, value);
        }

        /// <summary>
        /// A null vent leaves both visibility flags as they were; callers that want them hidden on
        /// no selection set them false directly.
        /// </summary>
        private void UpdateTubeDomeSizeVisibility(VentFeatureValue ventFeatureValue)
        {
            if (ventFeatureValue != null)
            {
                IsTubesVisible = ventFeatureValue.CanSupportTubeSizes;
                IsDomeSizesVisible = ventFeatureValue.CanSupportDomes;
            }
        }

        private bool _IsDomeSizesVisible;
        public bool IsDomeSizesVisible
        {
            get => _IsDomeSizesVisible;
            set => SetProperty(ref _IsDomeSizesVisible, value);
        }

        private ObservableCollection<PhysicalPropertiesComboBoxItemViewModel> _DomeSizes;
        public ObservableCollection<PhysicalPropertiesComboBoxItemViewModel> DomeSizes
        {
            get => _DomeSizes;
            set => SetProperty(ref _DomeSizes, value);
        }

        private PhysicalPropertiesComboBoxItemImageViewModel _SelectedDomeSize;
        public PhysicalPropertiesComboBoxItemImageViewModel SelectedDomeSize
        {
            get => _SelectedDomeSize;
            set => SetProperty(ref _SelectedDomeSize, value);
        }

        private bool _IsCrosBiCrosTransmitter;
        public bool IsCrosBiCrosTransmitter
        {
            get => _IsCrosBiCrosTransmitter;
            set => SetProperty(ref _IsCrosBiCrosTransmitter, value);
        }

        private IObjectSegmentedControlViewModel _EarpieceTypeSelector;
        public IObjectSegmentedControlViewModel EarpieceTypeSelector
        {
            get { return _EarpieceTypeSelector; }
            set { SetProperty(ref _EarpieceTypeSelector, value); }
        }

        public bool IsBandsQuantityVisible
        {
            // True only when the product offers a non-empty bands-quantity list; it is computed on
            // each read from Product.
            get => _Product != null && _Product.BandQtyList != null && _Product.BandQtyList.Count > 0;
        }

        private ObservableCollection<PropertyValue> _BandsQuantities;
        public ObservableCollection<PropertyValue> BandsQuantities
        {
            get => _BandsQuantities;
            set => SetProperty(ref _BandsQuantities, value);
        }

        private PropertyValue _SelectedBandsQuantity;
        public PropertyValue SelectedBandsQuantity
        {
            get => _SelectedBandsQuantity;
            set
            {
                // Unlike max gain and max output, which are written in OnPropertyChanged, the
                // bands quantity is pushed to the handler directly in this setter, including when
                // the new value is null.
                if (SetProperty(ref _SelectedBandsQuantity, value))
                {
                    _PhysicalProperties.SetCurrentBandsQuantity(_Side, _SelectedBandsQuantity);
                }
            }
        }

        public bool IsMaxGainVisible
        {
            get => _Product != null && _Product.MaxGainList != null && _Product.MaxGainList.Count > 0;
        }

        private ObservableCollection<PropertyValue> _MaxGains;
        public ObservableCollection<PropertyValue> MaxGains
        {
            get => _MaxGains;
            set => SetProperty(ref _MaxGains, value);
        }

        private PropertyValue _SelectedMaxGain;
        public PropertyValue SelectedMaxGain
        {
            get => _SelectedMaxGain;
            set => SetProperty(ref _SelectedMaxGain, value);
        }

        public bool IsMaxOutputVisible
        {
            get => _Product != null && _Product.MaxOutputList != null && _Product.MaxOutputList.Count > 0;
        }

        private ObservableCollection<PropertyValue> _MaxOutputs;
        public ObservableCollection<PropertyValue> MaxOutputs
        {
            get => _MaxOutputs;
            set => SetProperty(ref _MaxOutputs, value);
        }

        private PropertyValue _SelectedMaxOutput;
        public PropertyValue SelectedMaxOutput
        {
            get => _SelectedMaxOutput;
            set => SetProperty(ref _SelectedMaxOutput, value);
        }

        #endregion

        #region Ctor

        /// <summary>
        /// Stores the dependencies and prepares empty collections so bindings never see null lists.
        /// Product goes through its property, so the Product branch of OnPropertyChanged computes
        /// IsConfigurationVisible, while Side is written to its field without a change
        /// notification.
        /// </summary>
        public PhysicalPropertiesOptionsSideViewModel(IStringServiceManager stringServiceManager,
                                                      IEventAggregator eventAggregator,
                                                      IFittingAPISessionPropertiesHandler sessionProperties,
                                                      IFittingAPIPhysicalPropertiesHandler physicalProperties,
                                                      EarSide side,
                                                      IProduct product,
                                                      IFittingAPIConnectionHandler connectionHandler,
                                                      IFittingAPIDfsCalibrationHandler calibrationHandler,
                                                      IPresentationFactory presentationFactory,
                                                      IControlsExtendedFactory controlsExtendedFactory,
                                                      IFittingAPICrosBiCrosHandler crosBiCrosHandler,
                                                      ILogger logger)
            : base(stringServiceManager)
        {
            _EventAggregator = eventAggregator;
            _Side = side;
            Product = product;
            _SessionProperties = sessionProperties;
            _ConnectionHandler = connectionHandler;
            _PhysicalProperties = physicalProperties;
            _CalibrationHandler = calibrationHandler;
            _PresentationFactory = presentationFactory;
            _ControlsExtendedFactory = controlsExtendedFactory;
            _CrosBiCrosHandler = crosBiCrosHandler;
            _Logger = logger;

            // Registers the string ids of RunTimeStringIDs with the base so GetString can resolve
            // them later.
            AddStrings(typeof(RunTimeStringIDs));

            Tubes = new ObservableCollection<PhysicalPropertiesComboBoxItemViewModel>();
            VentsDomes = new ObservableCollection<PhysicalPropertiesComboBoxItemViewModel>();
            DomeSizes = new ObservableCollection<PhysicalPropertiesComboBoxItemViewModel>();
            BandsQuantities = new ObservableCollection<PropertyValue>();
            MaxGains = new ObservableCollection<PropertyValue>();
            MaxOutputs = new ObservableCollection<PropertyValue>();

            EarPieceTypeChanged = (p, q) => OnEarPieceTypeChanged(p, q);
            // The pause and connection-terminated subscriptions are made here and last until
            // Dispose. The other event subscriptions are made in Initialize and are toggled by
            // pausing.
            _EventAggregator?.GetEvent<PauseViewModelUpdatesEvent>().Subscribe(OnPauseUpdates);
            _EventAggregator?.GetEvent<ConnectionTerminatedEvent>().Subscribe(OnResumeUpdates);
        }

        #endregion
        
        /// <summary>
        /// Dispatches on the changed property name and runs after the base notification. Because it
        /// is async void, the code after each await, such as publishing VentDomeChangedEvent, runs
        /// once the handler call completes, and the setter that raised the change has already
        /// returned by then.
        /// </summary>
        protected override async void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            if (args.PropertyName == nameof(Product))
            {
                if (Product != null)
                {
                    // The configuration choice is shown only for products that neither detect
                    // their receiver nor are custom devices.
                    IsConfigurationVisible = !Product.IsDetectableReceiverSupported && !Product.IsCustomDevice();
                }
            } 
            else if (args.PropertyName == nameof(SelectedConfigurationTypeName))
            {
                if (SelectedConfigurationTypeName != null)
                {
                    // A new configuration name reloads the features and every list through Update.
                    Update();
                }
            } 
            else if (args.PropertyName == nameof(SelectedVentDome))
            {
                if (SelectedVentDome != null)
                {
                    bool isDifferentDevice = IsDifferentDevice() ||
                                             _SessionProperties
                                             .GetInstrumentConnectionStatus(_Side)
                                             .HasFlag(InstrumentConnectionStatus.Connected) && _SessionProperties.GetConnectedSide() == EarSide.None;

                    // The handler's current vent is the value before this change. When the handler
                    // has none, it falls back to the new selection, which makes isChanged false,
                    // so the first selection is not written back or published.
                    VentFeatureValue ventFeatureValue = GetFeatureValueFromObjectName(SelectedVentDome.Content, "VentConfiguration") as VentFeatureValue;
                    VentFeatureValue currentVent = _PhysicalProperties.GetCurrentVentFeatureValue(_Side) ??
                                                   ventFeatureValue;

                    if (ventFeatureValue != null)
                    {
                        if (EarpieceTypeSelector != null && currentVent != null)
                        {
                            // Moves the earpiece selector to the earpiece type of the handler's
                            // current vent, not of the newly picked item.
                            var earpieceType = (EarpieceTypeSelector.ItemsSource.FirstOrDefault(a =>
                                                   (a as IBindableContentControlViewModel<Earpiece>).Content.EarpieceType == currentVent.EarpieceType)) as
               ISegmentedItemViewModel<Earpiece>;
                            EarpieceTypeSelector.SelectedItem = earpieceType;
                        }

                        // Example: handler vent id "A" and a newly picked "B" give true; picking
                        // "A" again gives false, so nothing is written, published or flagged.
                        bool isChanged = ventFeatureValue.FeatureValueId != currentVent?.FeatureValueId;

                        if (isChanged)
                        {
                            // The handler is updated before the event is published, so a
                            // HandleVentDomeChanged that receives it reads the new value from the
                            // handler.
                            await _PhysicalProperties.SetVentFeatureValue(_Side, ventFeatureValue);
                            _EventAggregator.GetEvent<VentDomeChangedEvent>().Publish(new EventArgs<string, EarSide>(ventFeatureValue.DomePicturePath, _Side));
                        }

                        // Save the last selected earpiece types.
                        if (EarpieceTypeSelector != null && EarpieceTypeSelector.SelectedItem != null)
                        {
                            // The pick is stored under the earpiece type shown in the selector, so
                            // switching segments later can restore it.
                            var seletedEarpieceType =
                                (EarpieceTypeSelector.SelectedItem as ISegmentedItemViewModel<Earpiece>).Content
                                .EarpieceType;
                            if (seletedEarpieceType == EarpieceTypes.Dome)
                            {
                                _LastSelectedDomeComboBoxItem = SelectedVentDome;
                            }
                            else if (seletedEarpieceType == EarpieceTypes.Earmold)
                            {
                                _LastSelectedEarmoldComboBoxItem = SelectedVentDome;
                            }
                        }

                        // Dome sizes depend on the vent's supported domes. The list is rebuilt
                        // first so LoadSelectedDomeSize picks from the matching options, and the
                        // visibility flags follow from the new vent's abilities.
                        LoadAvailableDomeSizes();
                        LoadSelectedDomeSize();
                        UpdateTubeDomeSizeVisibility(ventFeatureValue);

                        // When vent dome changed while connected, recommend a DFS calibration.
                        if (_ConnectionHandler.IsConnected && isChanged && IsInitialized)
                        {
                            _CalibrationHandler.IsDFSCalibrationRecommended = true;
                        }
                    }
                }
                else
                {
                    // With no vent selected, neither tubes nor dome sizes can be chosen, so both
                    // are hidden.
                    IsTubesVisible = false;
                    IsDomeSizesVisible = false;
                }
            } 
            else if (args.PropertyName == nameof(SelectedDomeSize))
            {
                bool isDifferentDevice = IsDifferentDevice() ||
                                         _SessionProperties
                                             .GetInstrumentConnectionStatus(_Side)
                                             .HasFlag(InstrumentConnectionStatus.Connected);
             
                // A null selection looks up a null string id, and the resulting value, possibly
                // null, is still written to the handler.
                FeatureValue selectedFeatureValue = GetFeatureValueFromObjectName(SelectedDomeSize?.Content, "JALLERIX.DomeSize");
                _PhysicalProperties.SetCurrentDomeSize(_Side, selectedFeatureValue);
            } 
            else if (args.PropertyName == nameof(SelectedMaxGain))
            {
                // Max gain is awaited, while max output below is not awaited.
                await _PhysicalProperties.SetCurrentMaxGain(_Side, _SelectedMaxGain);
            } 
            else if (args.PropertyName == nameof(SelectedMaxOutput))
            {
                _PhysicalProperties.SetCurrentMaxOutput(_Side, _SelectedMaxOutput);
            }
        }
        /// <summary>
        /// Does nothing until the features are loaded. The list is rebuilt before the selection
        /// because LoadSelectedBandsQuantity picks from BandsQuantities.
        /// </summary>
        private void UpdateDisplayBandsQuantities()
        {
            if (_PhysicalPropertiesFeatures != null)
            {
                LoadAvailableBandsQuantity();
                LoadSelectedBandsQuantity();
            }
        }

        /// <summary>
        /// A true while not paused unsubscribes once. Any other call goes to OnResumeUpdates, so a
        /// false, or a second true while already paused, resubscribes. Example: true then true ends
        /// subscribed; true then false also ends subscribed.
        /// </summary>
        private void OnPauseUpdates(bool shouldPauseUpdates)
        {
            if(shouldPauseUpdates && !_UpdatesPaused)
            {
                _UpdatesPaused = true;
                UnsubscribeFromEvents();
            }
            else
            {
                OnResumeUpdates();
            }
        }

        /// <summary>
        /// Resubscribes only if a pause is in effect, so a connection-terminated event without an
        /// earlier pause changes nothing.
        /// </summary>
        private void OnResumeUpdates()
        {
            if(!_UpdatesPaused)
            {
                return;
            }

            _UpdatesPaused = false;
            SubscribeToEvents();
        }
    #region BandsQuantities

        /// <summary>
        /// Replaces the whole collection so the combo box sees one reset. A null product list keeps
        /// the previous collection, and Product must not be null here.
        /// </summary>
        private void LoadAvailableBandsQuantity()
        {
            if (Product.BandQtyList != null)
            {
                BandsQuantities = new ObservableCollection<PropertyValue>(Product.BandQtyList);
            }
        }

        /// <summary>
        /// Restores the handler's value only when the side's active product has the same model name
        /// and device configuration as this Product. Otherwise the first entry is chosen. Example:
        /// handler "8" with a matching product selects the entry whose Value is "8", or null if
        /// none has it; a different model selects BandsQuantities[0].
        /// </summary>
        private void LoadSelectedBandsQuantity()
        {
            string currentBandsQuantity = _PhysicalProperties.GetCurrentBandsQuantity(_Side);

            IProduct activePrd = _SessionProperties.GetActiveProduct(_Side)?.ProductStore;

            if (BandsQuantities != null && BandsQuantities.Count > 0)
            {
                var isProductsMatch = activePrd != null
                                      && (activePrd as ISimpleProduct).ModelName == (Product as ISimpleProduct).ModelName
                                      && activePrd.CurrentDeviceConfig == Product.CurrentDeviceConfig;

                if (currentBandsQuantity != null && isProductsMatch)
                {
                    SelectedBandsQuantity = BandsQuantities
                        .Where(b => b.Value == currentBandsQuantity)
                        .FirstOrDefault();
                }
                else
                {
                    SelectedBandsQuantity = BandsQuantities[0];
                }
            }
        }

    #endregion

    #region MaxGain
        private void UpdateDisplayMaxGains()
        {
            if (_PhysicalPropertiesFeatures != null)
            {
                LoadAvailableMaxGain();
                LoadSelectedMaxGain();
            }
        }

        private void LoadAvailableMaxGain()
        {
            if (Product.MaxGainList != null)
            {
                MaxGains = new ObservableCollection<PropertyValue>(Product.MaxGainList);
            }
        }

        /// <summary>
        /// Follows the same match rule as the bands quantity. Setting SelectedMaxGain then writes
        /// the value to the handler through OnPropertyChanged.
        /// </summary>
        private void LoadSelectedMaxGain()
        {
            string currentMaxGain = _PhysicalProperties.GetCurrentMaxGain(_Side);

            IProduct activePrd = _SessionProperties.GetActiveProduct(_Side)?.ProductStore;

            if (MaxGains != null && MaxGains.Count > 0)
            {
                var isProductsMatch = activePrd != null
                                      && (activePrd as ISimpleProduct).ModelName == (Product as ISimpleProduct).ModelName
                                      && activePrd.CurrentDeviceConfig == Product.CurrentDeviceConfig;

                if (currentMaxGain != null && isProductsMatch)
                {
                    SelectedMaxGain = MaxGains
                        .Where(b => b.Value == currentMaxGain)
                        .FirstOrDefault();
                }
                else
                {
                    SelectedMaxGain = MaxGains[0];
                }
            }
        }


    #endregion

    #region MaxOutput
        private void UpdateDisplayMaxOutputs()
        {
            if (_PhysicalPropertiesFeatures != null)
            {
                LoadAvailableMaxOutput();
                LoadSelectedMaxOutput();
            }
        }


        private void LoadAvailableMaxOutput()
        {
            if (Product.MaxOutputList != null)
            {
                MaxOutputs = new ObservableCollection<PropertyValue>(Product.MaxOutputList);
            }
        }
        /// <summary>
        /// Follows the same match rule. Setting SelectedMaxOutput then writes the value to the
        /// handler through OnPropertyChanged without awaiting it.
        /// </summary>
        private void LoadSelectedMaxOutput()
        {
            string currentMaxOutput = _PhysicalProperties.GetCurrentMaxOutput(_Side);

            IProduct activePrd = _SessionProperties.GetActiveProduct(_Side)?.ProductStore;

            if (MaxOutputs != null && MaxOutputs.Count > 0)
            {
                var isProductsMatch = activePrd != null
                                      && (activePrd as ISimpleProduct).ModelName == (Product as ISimpleProduct).ModelName
                                      && activePrd.CurrentDeviceConfig == Product.CurrentDeviceConfig;

                if (currentMaxOutput != null && isProductsMatch)
                {
                    SelectedMaxOutput = MaxOutputs
                        .Where(b => b.Value == currentMaxOutput)
                        .FirstOrDefault();
                }
                else
                {
                    SelectedMaxOutput = MaxOutputs[0];
                }
            }
        }

        #endregion MaxOutput

        /// <summary>
        /// Compares string ids. Example: calibrated with "V1" and now "V2" gives dirty; no
        /// selection at both times (null vs null) counts as clean.
        /// </summary>
        public bool IsCalibrationDirty()
        {
            bool dirty = false;

            if (SelectedVentDome?.Content?.StringID.ToString() != SelectedVentDomeAtLastCalibration)
            {
                dirty = true;
            }

            return dirty;
        }

        /// <summary>
        /// Runs once. The configuration is resolved first, so the vent selection exists before the
        /// calibration snapshot is taken. IsInitialized is set last, so property changes raised
        /// during setup skip the DFS recommendation and the earpiece selector command.
        /// </summary>
        public override void Initialize()
        {
            if(!IsInitialized)
            {
                SubscribeToEvents();                
                UpdateDeviceConfiguration();                
                IsVentsDomesVisible = true;
                InitializeCalibrationDirtyCaching();
                OptionsVisible = true;

                string subViewStatus = Side == EarSide.Left ? "PhysicalPropertiesLeftCalibrationDone" : "PhysicalPropertiesRightCalibrationDone";
                CanModify = _SessionProperties.CanModifySession;

                IsInitialized = true;
            }
        }

        /// <summary>
        /// Events that arrive before Initialize are ignored. Otherwise the display is re-synced
        /// only when the event's side argument includes this side.
        /// </summary>
        private void HandleVentDomeChanged(EventArgs<string, EarSide> arg)
        {
            if (!IsInitialized)
            {
                return;
            }
            
            if (arg != null && arg.OldValue.ContainsSide(_Side))
            {
                UpdateDisplayedProperties();
            }
        }

        /// <summary>
        /// A mismatch is when the product state is known and this side is detected but not
        /// connected, while its status says connected (one flag for a GATT link or either
        /// ribbon cable).
        /// </summary>
        private bool IsDetectedDeviceMismatch()
        {
            bool isDetectedDeviceMismatch = false;

            InstrumentConnectionStatus instrumentStatus = _SessionProperties.GetInstrumentConnectionStatus(Side);

            isDetectedDeviceMismatch = _SessionProperties.GetActiveProduct(Side).State != ActiveProductState.None &&
                                       _ConnectionHandler.DetectedSide.ContainsSide(Side) &&
                                       !_ConnectionHandler.ConnectedSide.ContainsSide(Side) &&
                                       instrumentStatus.HasFlag(InstrumentConnectionStatus.Connected);

            return isDetectedDeviceMismatch;
        }

        /// <summary>
        /// Compares model names of this Product and the side's active product store; with no active
        /// product or store it reports false.
        /// </summary>
        private bool IsDifferentDevice()
        {
            IActiveProduct connectedActiveProduct = Side == EarSide.Right ? _SessionProperties.RightActiveProduct : _SessionProperties.LeftActiveProduct;
            bool isDifferentDevice = false;
            if (connectedActiveProduct != null && connectedActiveProduct.ProductStore != null)
            {
                isDifferentDevice = (Product as ISimpleProduct).ModelName != (connectedActiveProduct.ProductStore as ISimpleProduct).ModelName;
            }

            return isDifferentDevice;
        }

        /// <summary>
        /// Chooses the product's default max gain and max output, falling back to the first entry
        /// when no entry has the default. Each list is skipped when it is empty or the product has
        /// no default.
        /// </summary>
        private void ResetGainAdjustmentProperties()
        {
            if (Product != null)
            {
                if (MaxGains != null && MaxGains.Count > 0 && Product.MaxGainDefaultValue != null)
                {
                    SelectedMaxGain = MaxGains
                            .Where(pv => pv.Value == Product.MaxGainDefaultValue)
                            .FirstOrDefault() ?? MaxGains[0];
                }

                if (MaxOutputs != null && MaxOutputs.Count > 0 && Product.MaxOutputDefaultValue != null)
                {
                    SelectedMaxOutput = MaxOutputs
                        .Where(pv => pv.Value == Product.MaxOutputDefaultValue)
                        .FirstOrDefault() ?? MaxOutputs[0];
                }
            }
        }

        /// <summary>
        /// Reacts to any InitialFitCompletedEvent without checking its side argument.
        /// </summary>
        private void HandleInitialFitCompletedEvent(EventArgs<EarSide> obj)
        {
            ResetGainAdjustmentProperties();
        }

        #region Private Methods.

        /// <summary>
        /// Captures the shown vent/dome id as the calibration baseline, so IsCalibrationDirty
        /// starts clean.
        /// </summary>
        private void InitializeCalibrationDirtyCaching()
        {
            SelectedVentDomeAtLastCalibration = SelectedVentDome?.Content?.StringID.ToString();
        }

        /// <summary>
        /// Records the selections at save time as string ids or raw values, so later comparisons do
        /// not depend on item instances that a list rebuild replaces.
        /// </summary>
        private void OnSaveCompleted(EventArgs eventArgs)
        {
            _selectedVentAtLastSave = SelectedVentDome?.Content?.StringID.ToString();
            _selectedDomeSizeAtLastSave = SelectedDomeSize?.Content.StringID.ToString();
            _selectedTubeSizeAtLastSave = SelectedTube?.Content?.StringID.ToString();
            _selectedBandQuantityAtLastSave = _SelectedBandsQuantity?.Value;
            _selectedMaxGainAtLastSave = _SelectedMaxGain?.Value;
            _selectedMaxOutputAtLastSave = _SelectedMaxOutput?.Value;

        }

        #region Init helpers

        /// <summary>
        /// Only applies to the concrete Product type. The first power level whose DeviceConfig
        /// equals the current configuration supplies the name, and setting it runs Update through
        /// OnPropertyChanged. When nothing matches and no name was set before, only the vent dome
        /// display is refreshed, and that step returns early unless features were loaded earlier.
        /// </summary>
        private void UpdateDeviceConfiguration()
        {
            IProduct product = _Product;
            
            if (product is Product devicePowerProduct)
            {
                foreach (DeviceCalibration powerLevel in devicePowerProduct.DevicePowerLevels)
                {
                    var configurationName = powerLevel.DeviceConfigName;
                    if (powerLevel.DeviceConfig == _Product.CurrentDeviceConfig)
                    {
                        SelectedConfigurationTypeName = configurationName;
                        break;
                    }
                }

                if (SelectedConfigurationTypeName == null)
                {
                    UpdateDisplayedVentDome();
                }
            }
        }

        /// <summary>
        /// The optional item lets the deferred tube path render with a chosen tube; otherwise
        /// SelectedTube is used. For detectable-receiver products, the form factor, a separating
        /// space (empty when the form factor text is empty), the tube and the configuration name
        /// are passed to GetString. Other products show the configuration name alone.
        /// </summary>
        private void UpdateReceiverConfiguration(PhysicalPropertiesComboBoxItemViewModel comboBoxItemViewModel = null)
        {
            PhysicalPropertiesComboBoxItemViewModel tube = comboBoxItemViewModel ?? 
                SelectedTube;

            if (_Product?.IsDetectableReceiverSupported ?? false)
            {
                var formFactorName = _Product.FormFactorName;
                var space = string.IsNullOrEmpty(formFactorName?.StringValue) ? string.Empty : " ";
                ReceiverConfiguration = GetString(formFactorName, space, tube, SelectedConfigurationTypeName);
            }
            else
            {
                ReceiverConfiguration = SelectedConfigurationTypeName;
            }
        }

        /// <summary>
        /// Needs a product and a real side, and the configuration name must map to a power level,
        /// otherwise the features stay as they were. The tube tooltip and lock are only ever set
        /// here when the device reports receiver data; otherwise they keep their earlier values.
        /// </summary>
        private void UpdatePhysicalProperties()
        {
            if (_Product != null && _Side != EarSide.None)
            {
                DeviceConfiguration? configurationType = GetDeviceConfigurationFromName(SelectedConfigurationTypeName);

                if (configurationType.HasValue)
                {
                    _PhysicalPropertiesFeatures = _PhysicalProperties.GetPhysicalPropertyFeatures(_Side, _Product as Product, configurationType.Value, VentTypes.Regular);

                    IDeviceInformation deviceInformation =
                        _ConnectionHandler.GetDeviceInformation(_Side);
                    if (deviceInformation != null)
                    {
                        if (deviceInformation.IsDetectableReceiverSupported)
                        {
                            if (deviceInformation?.ReceiverData?.CurrentReceiverData != null)
                            {
                                IsTubesTooltipVisible = true;
                                // Example: receiver data with an empty serial number leaves the
                                // tube changeable; with a serial number present the tube is locked
                                // and the SelectedTube setter defers its update.
                                CanChangeTubeLength = string.IsNullOrEmpty(deviceInformation.SerialNumber);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-syncs the shown values from the handler after another view changed them. Backing
        /// fields are written directly so the setters do not write back or publish, and change
        /// notifications are raised by hand afterwards.
        /// </summary>
        private void UpdateDisplayedProperties()
        {
            // Vent Dome Config changed
            string currentVentId =
                _PhysicalProperties.GetCurrentVentFeatureValue(_Side)?.FeatureValueStringId;
            if (SelectedVentDome?.Content.StringID.ToString() != currentVentId)
            {
                _SelectedVentDome = VentsDomes.FirstOrDefault(v =>
                    v is PhysicalPropertiesComboBoxItemImageViewModel &&
                    (v as PhysicalPropertiesComboBoxItemImageViewModel).Content.StringID.ToString()
                    == currentVentId) as PhysicalPropertiesComboBoxItemImageViewModel;

                // The handler's vent is not in the current list, for example because it belongs to
                // the other earpiece type. The list is rebuilt for that earpiece type and selected
                // again, which goes through the setter and OnPropertyChanged.
                if (_SelectedVentDome == null)
                {
                    VentFeature ventFeature =
                        GetPhysicalPropertyFeatureFromID("VentConfiguration") as
                            VentFeature;
                    EarpieceTypes earpieceType =
                        _PhysicalProperties.GetCurrentVentFeatureValue(_Side).EarpieceType;
                    LoadAvailableVentDomes(ventFeature, earpieceType);
                    LoadSelectedVentDome(ventFeature);
                }

                TubeFeature tubeFeature =
                    GetPhysicalPropertyFeatureFromID("JALLERIX.TubeSize") as TubeFeature;

                LoadAvailableTubes(tubeFeature);

                // Clears the tube so the tube block below picks the handler's tube from the
                // rebuilt list.
                _SelectedTube = null;

                // This notification runs the vent branch of OnPropertyChanged, which reloads dome
                // sizes. The handler already holds this vent, so isChanged is false there and
                // nothing is written back.
                RaisePropertyChanged(nameof(SelectedVentDome));
            }

            // Tube updated
            string currentTubeFeatureValueId =
                _PhysicalProperties.GetCurrentTubeSize(_Side)?.FeatureValueStringId;
            // Runs only when the handler has a tube and it differs from the shown one. The match
            // may be null if the list has no such id.
            if (currentTubeFeatureValueId != null &&
                SelectedTube?.Content.StringID.ToString() != currentTubeFeatureValueId)
            {
                _SelectedTube = Tubes.FirstOrDefault(v =>
                        v is PhysicalPropertiesComboBoxItemImageViewModel &&
                        (v as PhysicalPropertiesComboBoxItemImageViewModel).Content.StringID.ToString() ==
                        currentTubeFeatureValueId) as
                    PhysicalPropertiesComboBoxItemImageViewModel;

                LoadAvailableDomeSizes();
                // Clears the dome size after reloading sizes for the new tube, so the next block
                // restores the handler's size.
                _SelectedDomeSize = null;

                RaisePropertyChanged(nameof(SelectedTube));
            }

            // Dome Size updated
            string currentDomeSizeFeatureValueId = _PhysicalProperties.GetCurrentDomeSize(_Side)?.FeatureValueStringId;
            if (currentDomeSizeFeatureValueId != null &&
                SelectedDomeSize?.Content.StringID.ToString() != currentDomeSizeFeatureValueId)
            {
                // Goes through the setter, so OnPropertyChanged writes this dome size back to the
                // handler.
                SelectedDomeSize = DomeSizes.FirstOrDefault(v =>
                        v is PhysicalPropertiesComboBoxItemImageViewModel &&
                        (v as PhysicalPropertiesComboBoxItemImageViewModel).Content.StringID.ToString() ==
                        currentDomeSizeFeatureValueId) as
                    PhysicalPropertiesComboBoxItemImageViewModel;
            }

            UpdateTubeDomeSizeVisibility(_PhysicalProperties.GetCurrentVentFeatureValue(_Side));
        }
        
        #region Update Displayed Vent Dome [USA 5890]
        /// <summary>
        /// Picks the earpiece type first, then decides whether to show the Dome/Earmold selector,
        /// then builds and selects the vent list for that type. The selector visibility field is
        /// written directly, without a change notification for IsEarpieceTypeVisible.
        /// </summary>
        private void UpdateDisplayedVentDome()
        {
            if (_PhysicalPropertiesFeatures != null)
            {
                VentFeature ventFeature = GetPhysicalPropertyFeatureFromID("VentConfiguration") as VentFeature;
                VentFeatureValue currentVentFeatureSelection = _PhysicalProperties.GetCurrentVentFeatureValue(_Side);

                var earpieceType = DetermineEarpieceTypeSelection(ventFeature, currentVentFeatureSelection);

                // USA 5900, 5905 [DISPLAY LOGIC]
                if (ventFeature?.FeatureValues != null && ventFeature.FeatureValues.Count > 0 && ventFeature.Tube == CyveZo.XPlatform.Common.Tubes.ThinTube)
                {
                    if (ventFeature.FeatureValues.Any(fv => (fv as VentFeatureValue).CanSupportDomes))
                    {
                        if (ventFeature.FeatureValues.Any(fv => !(fv as VentFeatureValue).CanSupportDomes))
                        {
                            _IsEarpieceTypeVisible = true;
                            LoadEarpieceSelectorType(ventFeature);
                        }
                        else
                        {
                            _IsEarpieceTypeVisible = false;
                            EarpieceTypeSelector = null;
                        }
                    }
                    else
                    {
                        _IsEarpieceTypeVisible = false;
                        EarpieceTypeSelector = null;
                    }
                }
                else
                {
                    _IsEarpieceTypeVisible = false;
                    EarpieceTypeSelector = null;
                }

                LoadAvailableVentDomes(ventFeature, earpieceType);

                LoadSelectedVentDome(ventFeature);
            }
        }

        /// <summary>
        /// This method will determines the earpiece selection to display in the segemented control.The current feature value will dictate the selection, however there are instances where this is not the case.
        /// If there are no feature values supported by our current device, then the default value will be selected.
        /// </summary>
        /// <param name="availableVentFeature"></param>
        /// <param name="currentVentFeatureSelection"></param>
        /// <returns></returns>
        private EarpieceTypes DetermineEarpieceTypeSelection(VentFeature availableVentFeature, VentFeatureValue currentVentFeatureSelection)
        {
            EarpieceTypes earpieceType = EarpieceTypes.Dome;
            // Example: the handler's vent id is among the available values, so its earpiece type
            // wins; if it is absent, the default value's type is used, and with no values at all
            // the result stays Dome.
            if (currentVentFeatureSelection != null && availableVentFeature.FeatureValues.Where(fv => (fv as VentFeatureValue).FeatureValueId == currentVentFeatureSelection.FeatureValueId).Count() > 0 )
            {
                earpieceType = currentVentFeatureSelection.EarpieceType;
            }
            else if(availableVentFeature.FeatureValues.Count > 0)
            {
               earpieceType = (availableVentFeature.DefaultFeatureValue as VentFeatureValue).EarpieceType;
            }

            return earpieceType;
        }
        #endregion

        #region Highlight Earpiece type and vent dome [5900, 5905]
        /// <summary>
        /// Builds a new selector with two segments, Dome then Earmold, whose labels come from the
        /// string service. The guard repeats the thin-tube, mixed-abilities test, so no selector is
        /// built otherwise.
        /// </summary>
        private void LoadEarpieceSelectorType(VentFeature ventFeature)
        {
            List<FeatureValue> ventFeatureValues = ventFeature?.FeatureValues;

            if (ventFeatureValues != null && ventFeatureValues.Count > 0 && ventFeature.Tube == CyveZo.XPlatform.Common.Tubes.ThinTube)
            {
                if (ventFeature.FeatureValues.Any(fv => (fv as VentFeatureValue).CanSupportDomes))
                {
                    if (ventFeature.FeatureValues.Any(fv => !(fv as VentFeatureValue).CanSupportDomes))
                    {
                        VentFeatureValue currentVent = _PhysicalProperties.GetCurrentVentFeatureValue(_Side);
                        EarpieceTypeSelector = _ControlsExtendedFactory.CreateObjectSegmentedControlViewModel();

                        var domeEarpiece = new Earpiece()
                        {
                            EarpieceType = EarpieceTypes.Dome,
                            EarpieceDescription = GetString(RunTimeStringIDs.Domes)
                        };

                        ISegmentedItemViewModel<Earpiece> domeSegmentItemViewModel =
                            _ControlsExtendedFactory.CreateSegmentedItemViewModel<Earpiece>();
                        domeSegmentItemViewModel.DisplayContent = domeEarpiece.EarpieceDescription;
                        domeSegmentItemViewModel.Content = domeEarpiece;
                        EarpieceTypeSelector.AddItem(domeSegmentItemViewModel);

                        var earmoldEarpiece = new Earpiece()
                        {
                            EarpieceType = EarpieceTypes.Earmold,
                            EarpieceDescription = GetString(RunTimeStringIDs.Earmolds),
                        };

                        ISegmentedItemViewModel<Earpiece> earmoldSegmentItemViewModel =
                            _ControlsExtendedFactory.CreateSegmentedItemViewModel<Earpiece>();
                        earmoldSegmentItemViewModel.DisplayContent = earmoldEarpiece.EarpieceDescription;
                        earmoldSegmentItemViewModel.Content = earmoldEarpiece;
                        EarpieceTypeSelector.AddItem(earmoldSegmentItemViewModel);

                        // The command ignores selection changes before Initialize completes, so
                        // building the selector and restoring the first selection do not reload
                        // the vent list. The automation id depends on the side.
                        EarpieceTypeSelector.SelectionChangedCommand = new AnalyticsDelegateCommand(() =>
                        {
                            if (IsInitialized)
                            {
                                Earpiece selectedEarpiece =
                                    (EarpieceTypeSelector.SelectedItem as
                                            ISegmentedItemViewModel<Earpiece>)
                                    .Content;

                                OnEarPieceTypeChanged(_Side, selectedEarpiece);
                            }
                        },_Side == EarSide.Right ? PhysicalPropertiesAutomationIds.RightVentItems : PhysicalPropertiesAutomationIds.LeftVentItems);
                    }
                }
            }
        }

        /// <summary>
        /// Highlights the segment for the chosen earpiece type, then rebuilds the vent list for
        /// that type. LoadSelectedVentDome can then restore the item last picked under it.
        /// </summary>
        private void OnEarPieceTypeChanged(EarSide side, Earpiece selectedEarpiece)
        {
            var earpieceType = selectedEarpiece.EarpieceType;

            var currentVent = _PhysicalProperties.GetCurrentVentFeatureValue(_Side);
            ISegmentedItemViewModel<Earpiece> earPieceViewModel = EarpieceTypeSelector.ItemsSource.FirstOrDefault(a =>
                (a as IBindableContentControlViewModel<Earpiece>).Content.EarpieceType == earpieceType) as
                ISegmentedItemViewModel<Earpiece>;
            EarpieceTypeSelector.SelectedItem = earPieceViewModel;
            VentFeature ventFeature = GetPhysicalPropertyFeatureFromID("VentConfiguration") as
                VentFeature;
            LoadAvailableVentDomes(ventFeature, earpieceType);
            LoadSelectedVentDome(ventFeature);
        }
        #endregion
        private void UpdateDisplayedTube()
        {
            if (_PhysicalPropertiesFeatures != null)
            {
                TubeFeature tubeFeature = GetPhysicalPropertyFeatureFromID("JALLERIX.TubeSize") as TubeFeature;

                LoadAvailableTubes(tubeFeature);
                LoadSelectedTube();
            }
        }

        private void UpdateDisplayedDome()
        {
            if (_PhysicalPropertiesFeatures != null)
            {
                LoadAvailableDomeSizes();
                LoadSelectedDomeSize();
            }
        }

        /// <summary>
        /// Builds the vent/dome rows for one earpiece type with image, recommendation flag and
        /// automation id. Dome rows get a disabled header row wherever the dome type changes. The
        /// list replaces VentsDomes in one assignment.
        /// </summary>
        private void LoadAvailableVentDomes(VentFeature ventFeature, EarpieceTypes earpieceType)
        {
            IList<PhysicalPropertiesComboBoxItemViewModel> items =
                new List<PhysicalPropertiesComboBoxItemViewModel>();

            string recommendedVentDomeId = _PhysicalProperties.GetRecommendedVentDomeId(Side, Product, ventFeature,
                Product.CurrentDeviceConfig, false);
            IsRecommendationRibbonVisible = !string.IsNullOrEmpty(recommendedVentDomeId);

            // On the transmitter side of a CROS/BiCROS setup, the recommendation ribbon is hidden
            // even when the handler returns a recommendation.
            if (_CrosBiCrosHandler.CrosBiCrosEnabled() && _CrosBiCrosHandler.IsTxSide(Side))
            {
                IsRecommendationRibbonVisible = false;
            }

            if (ventFeature != null && ventFeature.FeatureValues != null &&
                ventFeature.FeatureValues.Count >
                0)
            {
                // Tracks the dome type of the previous row, so a header is added only when the
                // type changes.
                var attachIdForLefDome = string.Empty;
                foreach (VentFeatureValue ventFeatureValue in ventFeature.FeatureValues.Where(fv =>
                    (fv as VentFeatureValue).EarpieceType == earpieceType))
                {
                    var imagePath = string.Empty;

                    // Paths containing "Shell" are redirected to "Thumbnail" (every occurrence is
                    // replaced). Other paths are moved into an Attachments folder, and if the
                    // resulting file is missing the path from the feature value is used unchanged.
                    if (!string.IsNullOrEmpty((ventFeatureValue as VentFeatureValue)?.DomePicturePath))
                    {
                        // FPM 8 - Access to the wrong image, use thumbnails folder instead of ShellVariants.
                        if (ventFeatureValue is VentFeatureValue shellVentFeatureValue &&
                            shellVentFeatureValue.DomePicturePath.Contains("Shell"))
                        {
                            imagePath = ventFeatureValue?.DomePicturePath;
                            imagePath = imagePath.Replace("Shell", "Thumbnail");
                        }
                        else
                        {
                            imagePath = OverrideAttachmentPath(ventFeatureValue?.DomePicturePath);
                        }

                        // If there is no image at the expected path, use MainPictures folder.
                        if (!File.Exists(imagePath))
                        {
                            imagePath = ventFeatureValue?.DomePicturePath;
                        }
                    }

                    // Needs the ribbon visible as well, so on a transmitter side no row is marked
                    // recommended.
                    bool isRecommended = !string.IsNullOrEmpty(recommendedVentDomeId) &&
                                         recommendedVentDomeId ==
                                         ventFeatureValue.FeatureValueId && IsRecommendationRibbonVisible;

                    ObjectName ventStringName = GetString(ventFeatureValue.FeatureValueStringId);
                    
                    var ventDomeItemViewModel = new PhysicalPropertiesComboBoxItemImageViewModel(_ControlsExtendedFactory, _Logger)
                    {
                        IsRecommendedValue = isRecommended,
                        Content = ventStringName,
                        AutomationId = PhysicalPropertiesAutomationIds.GetVentItemsAutomationIds(Side.ToString(), new string[] {ventFeatureValue.RatatoskID})
                    };

                    ventDomeItemViewModel.Image.SourcePath = imagePath;
                    // Left-side images are mirrored horizontally by a ScaleX of -1.
                    ventDomeItemViewModel.Image.ScaleX = Side == EarSide.Left ? -1 : 1;

                    if (earpieceType == EarpieceTypes.Dome)
                    {
                        // The first dome sets the tracker without a header. Example: dome types X,
                        // X, Y give rows X1, X2, header, Y1.
                        if (string.IsNullOrEmpty(attachIdForLefDome))
                        {
                            attachIdForLefDome = ventFeatureValue?.DomeType;
                        }

                        if (!(attachIdForLefDome.Equals(ventFeatureValue?.DomeType, StringComparison.Ordinal)))
                        {
                            attachIdForLefDome = ventFeatureValue?.DomeType;

                            var previousGenerations = new PhysicalPropertiesComboBoxItemTextViewModel(_PresentationFactory, _Logger)
                            {
                                IsEnabled = false,
                                Content = { Text = GetString(RunTimeStringIDs.PreviousGenerations) }
                            };

                            items.Add(previousGenerations);
                        }
                    }

                    items.Add(ventDomeItemViewModel);
                }
            }
            VentsDomes = new ObservableCollection<PhysicalPropertiesComboBoxItemViewModel>(items);
            HasSingleVentDome = VentsDomes?.Count == 1;
        }

        /// <summary>
        /// Keeps the path up to the end of "MainPictures" (12 characters long) and adds Attachments
        /// plus the file name. Example: "pics/MainPictures/v1/a.png" becomes "pics/MainPictures"
        /// combined with "Attachments" and "a.png".
        /// </summary>
        private string OverrideAttachmentPath(string originalAttachmentPath)
        {
            var iOfMainPictures = "MainPictures".Count();
            var name = Path.GetFileName(originalAttachmentPath);
            var ind = originalAttachmentPath.IndexOf("MainPictures") + iOfMainPictures;

            var substring =
                originalAttachmentPath.Substring(0,ind);

            return Path.Combine(substring, "Attachments", name);
        }

        /// <summary>
        /// Finds a default row first: the recommended id for the active product, or else the
        /// feature's default value id, with the first row as the fallback. When the active product
        /// matches this one, it then tries the row last picked under the selected earpiece type,
        /// then the handler's current vent, then the default. Otherwise it uses the default
        /// directly.
        /// </summary>
        private void LoadSelectedVentDome(VentFeature ventFeature)
        {
            VentFeatureValue currentVent =
                _PhysicalProperties.GetCurrentVentFeatureValue(_Side);

            IProduct activePrd = _SessionProperties.GetActiveProduct(_Side)?.ProductStore;

            if (VentsDomes != null && VentsDomes.Count > 0)
            {
                PhysicalPropertiesComboBoxItemImageViewModel defaultVentFeatureValueViewModel = null;

                if (activePrd != null && ventFeature?.DefaultFeatureValue != null)
                {
                    string recommendedVentDomeId =
                        _PhysicalProperties.GetRecommendedVentDomeId(_Side, activePrd, ventFeature,
                            activePrd.CurrentDeviceConfig, false);
                    var featureValue = (ventFeature?.DefaultFeatureValue as VentFeatureValue);
                    // A blank recommendation falls back to the default value's string id, and
                    // either one is matched against the rows' string ids.
                    string selectedValueStringId = string.IsNullOrWhiteSpace(recommendedVentDomeId) ?
                        featureValue.FeatureValueStringId :
                        recommendedVentDomeId;

                    defaultVentFeatureValueViewModel = VentsDomes
                        .FirstOrDefault(ventDomeI =>
                            ventDomeI is PhysicalPropertiesComboBoxItemImageViewModel vfvI &&
                            vfvI.Content.StringID.ToString() == selectedValueStringId)
                        as PhysicalPropertiesComboBoxItemImageViewModel;
                }

                if (defaultVentFeatureValueViewModel == null)
                {
                    // The first row is never a header, because a header is added only when a later
                    // dome's type differs.
                    defaultVentFeatureValueViewModel = VentsDomes[0] as
                    PhysicalPropertiesComboBoxItemImageViewModel;
                }

                var isProductsMatch = currentVent != null
                                      && activePrd != null
                                      && (activePrd as ISimpleProduct).ModelName == (Product as ISimpleProduct).ModelName
                                      && activePrd.CurrentDeviceConfig == Product.CurrentDeviceConfig;

                if (isProductsMatch)
                {
                    if (EarpieceTypeSelector != null && EarpieceTypeSelector.SelectedItem != null)
                    {
                        var earpieceType =
                            (EarpieceTypeSelector.SelectedItem as ISegmentedItemViewModel<Earpiece>).Content
                            .EarpieceType;
                        if (earpieceType == EarpieceTypes.Dome)
                        {
                            SelectedVentDome = VentsDomes.FirstOrDefault(ventI =>
                                    ventI is PhysicalPropertiesComboBoxItemImageViewModel &&
                                    (ventI as PhysicalPropertiesComboBoxItemImageViewModel).Content.StringID.ToString() ==
                                    _LastSelectedDomeComboBoxItem?.Content.StringID.ToString()) as
                                PhysicalPropertiesComboBoxItemImageViewModel;
                        }
                        else if (earpieceType == EarpieceTypes.Earmold)
                        {
                            SelectedVentDome = VentsDomes.FirstOrDefault(ventI =>
                                    ventI is PhysicalPropertiesComboBoxItemImageViewModel &&
                                    (ventI as PhysicalPropertiesComboBoxItemImageViewModel).Content.StringID.ToString() ==
                                    _LastSelectedEarmoldComboBoxItem?.Content.StringID.ToString()) as
                                PhysicalPropertiesComboBoxItemImageViewModel;
                        }
                    }

                    if (SelectedVentDome == null)
                    {
                        SelectedVentDome = VentsDomes.FirstOrDefault(ventI =>
                                ventI is PhysicalPropertiesComboBoxItemImageViewModel &&
                                (ventI as PhysicalPropertiesComboBoxItemImageViewModel).Content.StringID.ToString() ==
                                currentVent.FeatureValueStringId) as
                            PhysicalPropertiesComboBoxItemImageViewModel;
                    }

                    if (SelectedVentDome == null)
                    {
                        SelectedVentDome = defaultVentFeatureValueViewModel;
                    }
                }
                else
                {
                    // Not ConnectedRecommended, NotConnected
                    SelectedVentDome = defaultVentFeatureValueViewModel;
                }
            }
        }

        /// <summary>
        /// Rebuilds the tube rows and puts back the previous selection. Reassigning the same
        /// instance raises no change, so the handler is not written again. If no new row has the
        /// same content, the first tube is chosen instead.
        /// </summary>
        private void LoadAvailableTubes(TubeFeature tubeFeature)
        {
            IList<PhysicalPropertiesComboBoxItemViewModel> items =
                new List<PhysicalPropertiesComboBoxItemViewModel>();

            if (tubeFeature != null)
            {
                foreach (FeatureValue featureValue in tubeFeature.FeatureValues)
                {
                    PhysicalPropertiesComboBoxItemImageViewModel tubeItemViewModel = new PhysicalPropertiesComboBoxItemImageViewModel(_ControlsExtendedFactory, _Logger)
                    {
                        Content = GetString(featureValue.FeatureValueStringId),
                        AutomationId = PhysicalPropertiesAutomationIds.GetTubeItemsAutomationIds(Side.ToString(), new string[] {featureValue.RatatoskID})
                    };

                    items.Add(tubeItemViewModel);
                }
            }
            PhysicalPropertiesComboBoxItemImageViewModel lastSelectedTube = SelectedTube;
            Tubes = new ObservableCollection<PhysicalPropertiesComboBoxItemViewModel>(items);
            SelectedTube = lastSelectedTube;

            // For opposite side mirror scenario
            if (SelectedTube != null && !Tubes.Any(t => t is PhysicalPropertiesComboBoxItemImageViewModel a && a.Content == SelectedTube.Content))
            {
                ResetSelectedTube();
            }

        }

        /// <summary>
        /// A device with detectable receiver data decides first: the row whose text equals the
        /// reported tube length is chosen. Otherwise the handler's tube is restored when the active
        /// product matches (null if that id is missing from the list), and with no match the first
        /// tube is chosen.
        /// </summary>
        private void LoadSelectedTube()
        {
            IProduct activePrd = _SessionProperties.GetActiveProduct(_Side)?.ProductStore;

            IDeviceInformation deviceInformation =
                _ConnectionHandler.GetDeviceInformation(_Side);

            if (deviceInformation != null)
            {
                if (deviceInformation.IsDetectableReceiverSupported)
                {
                    if (deviceInformation?.ReceiverData?.CurrentReceiverData != null)
                    {
                        string tubeLength =
                            deviceInformation.ReceiverData.CurrentReceiverData.TubeLength.ToString();

                        SelectedTube = Tubes.FirstOrDefault(t =>
                                t is PhysicalPropertiesComboBoxItemImageViewModel tubeItem && tubeItem?.Content.OriginalString == tubeLength) as
                            PhysicalPropertiesComboBoxItemImageViewModel;
                        if (SelectedTube != null)
                        {
                            return;
                        }
                    }
                }
            }

            TubeFeatureValue currentTube = _PhysicalProperties.GetCurrentTubeSize(_Side);

            if (Tubes != null && Tubes.Count > 0)
            {
                var isProductsMatch = currentTube != null
                                      && activePrd != null
                                      && (activePrd as ISimpleProduct).ModelName == (Product as ISimpleProduct).ModelName
                                      && activePrd.CurrentDeviceConfig == Product.CurrentDeviceConfig;
                if (isProductsMatch)
                {
                    SelectedTube = Tubes.FirstOrDefault(tubeI =>
                            tubeI is PhysicalPropertiesComboBoxItemImageViewModel &&
                            (tubeI as PhysicalPropertiesComboBoxItemImageViewModel).Content.StringID.ToString() ==
                            currentTube.FeatureValueStringId) as
                        PhysicalPropertiesComboBoxItemImageViewModel;
                }
                else
                {
                    SelectedTube = Tubes[0] as PhysicalPropertiesComboBoxItemImageViewModel;
                }
            }
        }

        /// <summary>
        /// Lists only the dome sizes that the current vent supports, using the handler's vent and
        /// falling back to the selected one. It reads SelectedVentDome.Content, so a vent must be
        /// selected before this runs.
        /// </summary>
        private void LoadAvailableDomeSizes()
        {
            var domeFeature = GetPhysicalPropertyFeatureFromID("JALLERIX.DomeSize");
            VentFeatureValue ventFeatureValue = GetFeatureValueFromObjectName(SelectedVentDome.Content, "VentConfiguration") as VentFeatureValue;
            VentFeatureValue currentVent =
                _PhysicalProperties.GetCurrentVentFeatureValue(_Side) ?? ventFeatureValue;

            IList<PhysicalPropertiesComboBoxItemViewModel> items =
                new List<PhysicalPropertiesComboBoxItemViewModel>();

            if (domeFeature != null)
            {
                // Example: the vent supports dome ids {1, 3} and the feature has {1, 2, 3}, so
                // rows 1 and 3 are built in the feature's order.
                foreach (FeatureValue featureValueI in domeFeature.FeatureValues.Where(v =>
                            currentVent.SupportedDomes.Select(
                                a => a.FeatureValueId).ToList()
                                .Contains(v.FeatureValueId)))
                {
                    PhysicalPropertiesComboBoxItemImageViewModel productViewModel = new PhysicalPropertiesComboBoxItemImageViewModel(_ControlsExtendedFactory, _Logger)
                    {
                        Content = GetString(featureValueI.FeatureValueStringId)
                    };

                    productViewModel.AutomationId = PhysicalPropertiesAutomationIds.GetDomeSideItemsAutomationIds(Side.ToString(),
                        new string[] { featureValueI.RatatoskID });

                    items.Add(productViewModel);
                }
            }
            DomeSizes = new ObservableCollection<PhysicalPropertiesComboBoxItemViewModel>(items);
        }

        /// <summary>
        /// Same match rule as the other lists, and a handler dome size missing from the list also
        /// falls back to the first row. Each set goes through OnPropertyChanged, which writes the
        /// size back to the handler.
        /// </summary>
        private void LoadSelectedDomeSize()
        {
            FeatureValue currentDomeSize =
                _PhysicalProperties.GetCurrentDomeSize(_Side);
            IProduct activePrd = _SessionProperties.GetActiveProduct(_Side)?.ProductStore;

            if (DomeSizes != null && DomeSizes.Count > 0)
            {
                var isProductsMatch = currentDomeSize != null
                                      && activePrd != null
                                      && (activePrd as ISimpleProduct).ModelName == (Product as ISimpleProduct).ModelName
                                      && activePrd.CurrentDeviceConfig == Product.CurrentDeviceConfig;
                if (isProductsMatch)
                {
                    SelectedDomeSize = DomeSizes.FirstOrDefault(domeSizeI =>
                            domeSizeI is PhysicalPropertiesComboBoxItemImageViewModel &&
                            (domeSizeI as PhysicalPropertiesComboBoxItemImageViewModel).Content.StringID.ToString() ==
                            currentDomeSize.FeatureValueStringId) as
                        PhysicalPropertiesComboBoxItemImageViewModel;

                    // Let's reset the SelectedDomeSize to default value the device opens to (in case the product dome is not supported for future).
                    if (SelectedDomeSize == null)
                    {
                        SelectedDomeSize = DomeSizes[0] as PhysicalPropertiesComboBoxItemImageViewModel;
                    }
                }
                else
                {
                    SelectedDomeSize = DomeSizes[0] as PhysicalPropertiesComboBoxItemImageViewModel;
                }
            }
        }

        /// <summary>
        /// An empty tube list leaves the selection unchanged.
        /// </summary>
        private void ResetSelectedTube()
        {
            if (Tubes != null && Tubes.Count > 0)
            {
                SelectedTube = Tubes[0] as PhysicalPropertiesComboBoxItemImageViewModel;
            }
        }

        #endregion

        /// <summary>
        /// FirstOrDefault on power levels returns null when no name matches, so the result is
        /// then null.
        /// </summary>
        internal DeviceConfiguration? GetDeviceConfigurationFromName(ObjectName configurationType)
        {
            // Matching uses ObjectName equality, and the first matching power level supplies the
            // device configuration.
            DeviceConfiguration? deviceConfiguration = (_Product as Product)?.DevicePowerLevels?
                .Where(powerLevel => powerLevel.DeviceConfigName == configurationType).ToList()
                .FirstOrDefault()?.DeviceConfig;

            return deviceConfiguration;
        }

        /// <summary>
        /// Takes the first feature with the id, then the first value whose string id equals the
        /// name's StringID as text. It returns null when the features are not loaded, the feature
        /// is missing or nothing matches.
        /// </summary>
        private FeatureValue GetFeatureValueFromObjectName(ObjectName featureValueObjectName, string featureID)
        {
            return _PhysicalPropertiesFeatures?.Where(feature => feature.FeatureID == featureID)
                ?.ToList()
                ?.FirstOrDefault()?.FeatureValues?.Where(featureValueI =>
                    featureValueI.FeatureValueStringId == featureValueObjectName?.StringID.ToString())
                ?.ToList()
                ?.FirstOrDefault();
        }

        /// <summary>
        /// Reads _PhysicalPropertiesFeatures without a null check, so it expects the features to be
        /// loaded and returns null only when no feature has the id.
        /// </summary>
        private Feature GetPhysicalPropertyFeatureFromID(string featureID)
        {
            return _PhysicalPropertiesFeatures
                .Where(feature => feature.FeatureID == featureID).FirstOrDefault();
        }

        #region Event subscriptions

        /// <summary>
        /// These four Prism subscriptions are the ones toggled by pausing; Initialize and
        /// OnResumeUpdates subscribe, and OnPauseUpdates and Dispose unsubscribe.
        /// </summary>
        private void SubscribeToEvents()
        {
            _EventAggregator.GetEvent<SaveCompletedEvent>().Subscribe(OnSaveCompleted);
            _EventAggregator.GetEvent<InitialFitCompletedEvent>().Subscribe(HandleInitialFitCompletedEvent);
            _EventAggregator.GetEvent<VentDomeChangedEvent>().Subscribe(HandleVentDomeChanged);
            _EventAggregator.GetEvent<MajorFirmwareVersionChangedEvent>().Subscribe(OnMajorFirmwareVersionChanged);
        }

        private void UnsubscribeFromEvents()
        {
            _EventAggregator.GetEvent<SaveCompletedEvent>().Unsubscribe(OnSaveCompleted);
            _EventAggregator.GetEvent<InitialFitCompletedEvent>().Unsubscribe(HandleInitialFitCompletedEvent);
            _EventAggregator.GetEvent<VentDomeChangedEvent>().Unsubscribe(HandleVentDomeChanged);
            _EventAggregator.GetEvent<MajorFirmwareVersionChangedEvent>().Unsubscribe(OnMajorFirmwareVersionChanged);
        }
        #endregion


        /// <summary>
        /// A firmware change can alter the available features, so everything is reloaded.
        /// </summary>
        private void OnMajorFirmwareVersionChanged()
        {
            Update();
        }

        /// <summary>
        /// Features load first because every later step reads them. The vent comes before tubes and
        /// dome sizes because dome sizes filter by the selected vent. The receiver text comes after
        /// the tube because it uses SelectedTube.
        /// </summary>
        private void Update()
        {
            UpdatePhysicalProperties();
            UpdateDisplayedVentDome();
            UpdateDisplayedTube();
            UpdateDisplayedDome();
            UpdateReceiverConfiguration();
            UpdateDisplayBandsQuantities();
            UpdateDisplayMaxGains();
            UpdateDisplayMaxOutputs();
        }
        #endregion


        /// <summary>
        /// Releases both the toggled subscriptions and the ones made in the constructor, and drops
        /// the remembered per-earpiece items.
        /// </summary>
        public override void Dispose()
        {
            UnsubscribeFromEvents();
            _EventAggregator?.GetEvent<PauseViewModelUpdatesEvent>().Unsubscribe(OnPauseUpdates);
            _EventAggregator?.GetEvent<ConnectionTerminatedEvent>().Unsubscribe(OnResumeUpdates);
            _LastSelectedDomeComboBoxItem = null;
            _LastSelectedEarmoldComboBoxItem = null;
            base.Dispose();
        }

        /// <summary>
        /// String ids registered with the string service in the constructor and resolved through
        /// GetString for labels and headers.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string CONFIGURATION = "9536";
            public const string TUBE = "9539";
            public const string VENT_DOME = "9537";
            public const string VENT_DOME_SIZE = "9538";
            public const string DOME_SIZE = "1541";
            public const string DOME_VENT_TOOLTIP = "9540";
            public const string TUBES_TOOLTIP = "10574";
            public const string SELECT_TEXT = "1571";
            public const string BAND_QUANTITY = "10351";
            public const string MAX_GAIN = "10352";
            public const string MAX_OUTPUT = "10353";
            public const string RECOMMENDED = "10870";
            public const string EarpieceType = "11385";
            public const string Domes = "11386";
            public const string Earmolds = "11387";
            public const string PreviousGenerations = "11393";

        }
    }

}
