using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    // The connection dialog's screens, as the dialog, the connection view model and the
    // states use them: each holds the user's choice on its
    // screen (bound from its view) and hands it back to the state machine through its caller.

    /// <summary>
    /// A screen of the connection flow: Continue and Back go to the state machine.
    /// </summary>
    public class ConnectionScreenViewModel : ConnectionBaseViewModel
    {
        protected ISession _Session;

        public DelegateCommand ContinueCommand { get; private set; }

        public DelegateCommand BackCommand { get; private set; }

        public ConnectionScreenViewModel(ISession session, IStringServiceManager stringService, StateMachine connectionStateMachine)
            : base(stringService, connectionStateMachine)
        {
            _Session = session;
            ContinueCommand = new DelegateCommand(c => StateMachine.SetNextState(ConnectionStateEvents.Continue), c => StateMachine != null);
            BackCommand = new DelegateCommand(c => StateMachine.SetNextState(ConnectionStateEvents.Back), c => StateMachine != null);
        }

        public List<KeyBinding> GetKeyBindings()
        {
            return new List<KeyBinding>
            {
                new KeyBinding(ContinueCommand, Key.Return, ModifierKeys.None),
                new KeyBinding(BackCommand, Key.Escape, ModifierKeys.None),
            };
        }
    }

    public class ConnectionWarningViewModel : ConnectionScreenViewModel
    {
        public EarSide Side { get; set; }
        public WarningStates WarningState { get; set; }
        public ConnectionProgressStates WarningIconState { get; set; }
        public ObjectName MessageOne { get; set; }
        public string RightProductPicturePath { get; set; }
        public string LeftProductPicturePath { get; set; }
        public string RightProductName { get; set; }
        public string LeftProductName { get; set; }

        public ConnectionWarningViewModel() : this(null, null, null)
        {
        }

        public ConnectionWarningViewModel(ISession session, IStringServiceManager stringService, StateMachine connectionStateMachine)
            : base(session, stringService, connectionStateMachine)
        {
        }

        internal static class RunTimeStringIDs
        {
            public static readonly string DisplayOnConnectInfoBoth = "DisplayOnConnectInfoBoth";
            public static readonly string DisplayOnConnectInfoRight = "DisplayOnConnectInfoRight";
            public static readonly string DisplayOnConnectInfoLeft = "DisplayOnConnectInfoLeft";
        }
    }

    public class ConnectionCompressionSelectionViewModel : ConnectionScreenViewModel
    {
        public ConnectionCompressionSelectionViewModel(ISession session, IStringServiceManager stringService, StateMachine connectionStateMachine)
            : base(session, stringService, connectionStateMachine)
        {
        }

        /// <summary>The compression speed the user picks on the screen; none until picked.</summary>
        public CompressionSpeed? SelectedCompressionSpeed { get; set; }

        public void SetUpCompressionMode()
        {
            SelectedCompressionSpeed = null;
        }
    }

    public class ConnectionValidatePinCodeViewModel : ConnectionScreenViewModel
    {
        public bool IsTrialPin { get; set; }
        public string PinCode { get; set; }
        public string RightProductPicturePath { get; set; }
        public string LeftProductPicturePath { get; set; }
        public string RightProductName { get; set; }
        public string LeftProductName { get; set; }

        public ConnectionValidatePinCodeViewModel(ISession session, IStringServiceManager stringService, StateMachine connectionStateMachine)
            : base(session, stringService, connectionStateMachine)
        {
        }

        public void Initialize()
        {
            PinCode = string.Empty;
            IsTrialPin = false;
        }
    }

    public class ExitFittingSoftwareViewModel : ConnectionScreenViewModel
    {
        public ExitFittingSoftwareViewModel(ISession session, IStringServiceManager stringService, StateMachine connectionStateMachine)
            : base(session, stringService, connectionStateMachine)
        {
        }
    }

    public class ConnectionFittingDataCorruptedViewModel : ConnectionScreenViewModel
    {
        public EarSide Side { get; private set; }
        public FittingDataCorruptedStates FittingDataCorruptedState { get; set; } = FittingDataCorruptedStates.Database;
        public EarSide TransferFromSideForSessionChoice { get; set; } = EarSide.NO_EARS;

        public ConnectionFittingDataCorruptedViewModel(ISession session, IStringServiceManager stringService, StateMachine connectionStateMachine)
            : base(session, stringService, connectionStateMachine)
        {
        }

        public void Initialize(EarSide side)
        {
            Side = side;
        }
    }

    public class ConnectionNotFoundViewModel : ConnectionScreenViewModel
    {
        public EarSide Side { get; private set; }
        public bool IsDifferentDevice { get; private set; }
        public NotConnectedStates NotConnectedState { get; set; } = NotConnectedStates.Retry;
        public bool HasValidSerialNumber { get; private set; }
        public bool? IsWireless { get; private set; }

        public ConnectionNotFoundViewModel(ISession session, IStringServiceManager stringService, StateMachine connectionStateMachine)
            : base(session, stringService, connectionStateMachine)
        {
        }

        public void InitializeMissingDevice(EarSide side)
        {
            Initialize(side, false);
        }

        public void InitializeDifferentDevice(EarSide side)
        {
            Initialize(side, true);
        }

        private void Initialize(EarSide side, bool differentDevice)
        {
            Side = side;
            IsDifferentDevice = differentDevice;
            // The session's serial number of the side is what a retry looks for.
            string serial = null;
            if (_Session != null)
            {
                serial = side == EarSide.LEFT_EAR ? _Session.ActiveProductLeft?.SerialNumber : _Session.ActiveProductRight?.SerialNumber;
                IsWireless = _Session.CommDevicePreference?.Value?.ID == "FittingDongle:0";
            }
            HasValidSerialNumber = !string.IsNullOrEmpty(serial);
        }
    }

    public class ConnectionAudiogramMismatchManagerViewModel : ConnectionScreenViewModel
    {
        private bool _IsNoAudiogram;
        public EarSide Side { get; private set; }
        public bool RightInSituEnabled { get; private set; }
        public bool LeftInSituEnabled { get; private set; }
        public NoAudiogramStates NoAudiogramState { get; set; }
        /// <summary>The sides whose instrument audiogram the user keeps.</summary>
        public EarSide DeviceAudiogramSide { get; set; } = EarSide.NO_EARS;
        /// <summary>The sides whose gains the user has recalculated from the audiogram kept.</summary>
        public EarSide RecalculateSide { get; set; } = EarSide.NO_EARS;

        public ConnectionAudiogramMismatchManagerViewModel(ISession session, IStringServiceManager stringService, StateMachine connectionStateMachine)
            : base(session, stringService, connectionStateMachine)
        {
        }

        public void InitializeAudiogramMismatch(EarSide side)
        {
            Side = side;
            _IsNoAudiogram = false;
        }

        public void InitializeAudiogramMissing(EarSide side, bool rightInSituEnabled, bool leftInSituEnabled)
        {
            Side = side;
            _IsNoAudiogram = true;
            RightInSituEnabled = rightInSituEnabled;
            LeftInSituEnabled = leftInSituEnabled;
        }

        public bool GetIsNoAudiogramState() { return _IsNoAudiogram; }
        public EarSide GetIsDeviceAudiogramSide() { return DeviceAudiogramSide; }
        public EarSide GetRecalculateSide() { return RecalculateSide; }
        public NoAudiogramStates GetNoAudiogramState() { return NoAudiogramState; }

        public void ClearAudiogramData()
        {
            Side = EarSide.NO_EARS;
            DeviceAudiogramSide = EarSide.NO_EARS;
            RecalculateSide = EarSide.NO_EARS;
        }
    }

    public class ConnectionFittingDataMismatchViewModel : ConnectionScreenViewModel
    {
        public EarSide EarSideVisible { get; set; }
        public FittingDataMismatchStates FittingDataMismatchState { get; set; } = FittingDataMismatchStates.Database;
        public System.DateTime TimeStampHostData { get; private set; }
        public System.DateTime TimeStampInstrument { get; private set; }
        public bool IsSatisfyMismatch { get; private set; }
        /// <summary>The choices the screen offers.</summary>
        public List<FittingDataMismatchStates> MismatchedStates { get; } = new List<FittingDataMismatchStates>();

        public ConnectionFittingDataMismatchViewModel(ISession session, IStringServiceManager stringService, StateMachine connectionStateMachine)
            : base(session, stringService, connectionStateMachine)
        {
        }

        public void Initialize(System.DateTime timeStampHostData, System.DateTime timeStampInstrument, bool isSatisfyMismatch)
        {
            TimeStampHostData = timeStampHostData;
            TimeStampInstrument = timeStampInstrument;
            IsSatisfyMismatch = isSatisfyMismatch;
        }

        public void SetMismatchedStates(params FittingDataMismatchStates[] states)
        {
            MismatchedStates.Clear();
            MismatchedStates.AddRange(states);
        }
    }

    public class ConnectionDeviceUpdateViewModel : ConnectionScreenViewModel
    {
        public EarSide Side { get; private set; }
        public bool IsForced { get; private set; }
        /// <summary>True when the user chose to update (always when the update is forced).</summary>
        public bool IsUpgrade { get; set; }
        public bool IsMoreInformationOpen { get; set; }

        public ConnectionDeviceUpdateViewModel(ISession session, IStringServiceManager stringService, StateMachine connectionStateMachine)
            : base(session, stringService, connectionStateMachine)
        {
        }

        public void Initialize(EarSide side, bool forcedDeviceUpdate)
        {
            Side = side;
            IsForced = forcedDeviceUpdate;
            IsUpgrade = forcedDeviceUpdate;
        }

        public void CloseMoreInformation()
        {
            IsMoreInformationOpen = false;
        }
    }

    public class ConnectionClientDataMismatchViewModel : ConnectionScreenViewModel
    {
        public EarSide Side { get; private set; }
        public bool CanUseInstrument { get; private set; }
        public ClientDataMismatchTypes ClientDataMismatchType { get; set; } = ClientDataMismatchTypes.DoNotUseInstrument;

        public ConnectionClientDataMismatchViewModel(ISession session, IStringServiceManager stringService, StateMachine connectionStateMachine, EarSide side, bool canUseInstrument)
            : base(session, stringService, connectionStateMachine)
        {
            Side = side;
            CanUseInstrument = canUseInstrument;
        }
    }

    /// <summary>
    /// One side's progress marks on the connection screen.
    /// </summary>
    public class ConnectionProgress : INotifyPropertyChanged
    {
        private ConnectionProgressStates _InstrumentState, _InstrumentInfoState, _AudiogramState, _FittingDataState;

        public event PropertyChangedEventHandler PropertyChanged;

        public ConnectionProgressStates InstrumentState { get { return _InstrumentState; } set { _InstrumentState = value; OnPropertyChanged(nameof(InstrumentState)); } }
        public ConnectionProgressStates InstrumentInfoState { get { return _InstrumentInfoState; } set { _InstrumentInfoState = value; OnPropertyChanged(nameof(InstrumentInfoState)); } }
        public ConnectionProgressStates AudiogramState { get { return _AudiogramState; } set { _AudiogramState = value; OnPropertyChanged(nameof(AudiogramState)); } }
        public ConnectionProgressStates FittingDataState { get { return _FittingDataState; } set { _FittingDataState = value; OnPropertyChanged(nameof(FittingDataState)); } }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// An instrument found by the wireless search: 253's DiscoveredInstrument (its device, product,
    /// beep delay and pre-programmed side) with the choices the wireless screen makes on it.
    /// </summary>
    public class DiscoveredInstrumentViewModel : CyveZo.Fuse.UI.CustomControls.DiscoveredInstrument, INotifyPropertyChanged
    {
        private bool _IsSelected, _IsLinked;
        private bool? _IsRightSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool CanSelect { get; set; }
        public bool IsSavedToSession { get; set; }
        public bool IsSelected { get { return _IsSelected; } set { _IsSelected = value; OnPropertyChanged(nameof(IsSelected)); } }
        /// <summary>True for the right ear, false for the left, null while no side is chosen.</summary>
        public bool? IsRightSelected { get { return _IsRightSelected; } set { _IsRightSelected = value; OnPropertyChanged(nameof(IsRightSelected)); } }
        public bool IsLinked { get { return _IsLinked; } set { _IsLinked = value; OnPropertyChanged(nameof(IsLinked)); } }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// Two discovered instruments paired to each other.
    /// </summary>
    public class DiscoveredInstrumentPairViewModel
    {
        public DiscoveredInstrumentViewModel InstrumentOne { get; set; }
        public DiscoveredInstrumentViewModel InstrumentTwo { get; set; }
        /// <summary>The two instruments are each other's binaural partners.</summary>
        public bool Paired { get; set; }
        public bool IsLinked { get; set; }
    }

    /// <summary>
    /// A side to choose on the reset screens.
    /// </summary>
    public class EarSideObject
    {
        public EarSide ID { get; set; }
        public ObjectName Name { get; set; }
    }
}
