/*
 * Tracks one ear side's instrument connection and turns it into a localized status label, a
 * progress state and a thumbnail. The thumbnail is either a WiFi geometry or a WiFiStates signal
 * level. Initialize must run first. It fixes the side and side label, derives the state from the
 * session handler, then seeds the signal strength. UpdateSignalStrength changes the thumbnail only
 * for the matching side, when the communication device is wireless and the status is Good. Only
 * the Connected state sets Good.
 */
namespace CyveZo.Fuse2.Connection.ViewModels;

using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

public class InstrumentStatusViewModel : BaseViewModel, IInstrumentStatusViewModel
{
    #region Properties

    private readonly IFittingAPIConnectionHandler _ConnectionHandler;

    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

    private EarSide _Side;
    public EarSide Side
    {
        get
        {
            return this._Side;
        }
        private set
        {
            this.SetProperty(ref this._Side, value);
        }
    }

    private ObjectName _StatusLabel;
    public ObjectName StatusLabel
    {
        get
        {
            return this._StatusLabel;
        }
        private set
        {
            this.SetProperty(ref this._StatusLabel, value);
        }
    }

    private ObjectName _SideLabel;
    public ObjectName SideLabel
    {
        get
        {
            return this._SideLabel;
        }
        private set
        {
            this.SetProperty(ref this._SideLabel, value);
        }
    }

    /// <summary>
    /// Starts as the WiFi geometry. Once a signal reading is applied, this holds a WiFiStates value
    /// instead, so bindings must accept either type.
    /// </summary>
    private object _StatusThumbNail = Geometries.WiFi;
    public object StatusThumbNail
    {
        get { return _StatusThumbNail; }
        set
        {
            SetProperty(ref _StatusThumbNail, value);
        }
    }

    private ProgressStates _InstrumentStatus;
    public ProgressStates InstrumentStatus
    {
        get
        {
            return this._InstrumentStatus;
        }
        set
        {
            this.SetProperty(ref this._InstrumentStatus, value);
        }
    }

    private InstrumentState _InstrumentState;
    public InstrumentState InstrumentState
    {
        get
        {
            return this._InstrumentState;
        }
        private set
        {
            this.SetProperty(ref this._InstrumentState, value);
        }
    }
    #endregion

    public InstrumentStatusViewModel(
        IStringServiceManager stringService,
        IFittingAPIConnectionHandler connectionHandler,
        IFittingAPISessionPropertiesHandler sessionHandler)
        : base(stringService, null)
    {
        this._ConnectionHandler = connectionHandler;
        this._SessionHandler = sessionHandler;
    }

    #region Methods
    public void UpdateInstrumentStatus(InstrumentState status)
    {
        // The state is stored before the switch, so it is updated even for values that fall to
        // default. Those values leave the label, progress state and thumbnail as they were.
        this.InstrumentState = status;

        switch (status)
        {
            case InstrumentState.NoInstrument:
                this.StatusLabel = this.GetString(RunTimeStrings.NoInstrument);
                this.InstrumentStatus = ProgressStates.Waiting;
                StatusThumbNail = Geometries.WiFi;
                break;
            // Connected does not reset the thumbnail, so a signal level shown earlier stays until
            // the next UpdateSignalStrength call.
            case InstrumentState.Connected:
                this.StatusLabel = this.GetString(RunTimeStrings.Connected);
                this.InstrumentStatus = ProgressStates.Good;
                break;
            case InstrumentState.Simulated:
                this.StatusLabel = this.GetString(RunTimeStrings.NotConnected);
                this.InstrumentStatus = ProgressStates.Progress;
                StatusThumbNail = Geometries.WiFi;
                break;
            default:
                break;
        }
    }

    public void Initialize(EarSide side)
    {
        this.Side = side;
        this.SideLabel = this.GetString(side == EarSide.Left ? RunTimeStrings.Left : RunTimeStrings.Right);
        // With no active product the side stays NoInstrument. With a product it becomes Connected
        // if the session reports it connected, otherwise Simulated.
        var state = InstrumentState.NoInstrument;

        if (this._SessionHandler.GetActiveProduct(side) != null)
        {
            state = this._SessionHandler.GetIsConnected(side) ? InstrumentState.Connected : InstrumentState.Simulated;
        }

        this.UpdateInstrumentStatus(state);

        // This must follow UpdateInstrumentStatus, because UpdateSignalStrength only acts once
        // InstrumentStatus is Good.
        this.InitializeSignalStrength();
    }

    public void UpdateSignalStrength(int signalStrength, EarSide side)
    {
        // Readings for the other ear are ignored, as are readings taken while this side is not
        // Good, so a Waiting or Progress side keeps its WiFi geometry.
        if (this._ConnectionHandler.IsCommunicationDeviceWireless && side == this.Side && this.InstrumentStatus == ProgressStates.Good)
        {
            // Negative readings map to index 0, and others are shifted up by two. Examples: -5
            // gives 0, 0 gives 2, 1 gives 3, and 7 gives 9, which is clamped to 4.
            var signalStrengthIndex = signalStrength < 0 ? 0 : signalStrength + 2;
            var maxSignalStrengthIndex = 4;
            if (signalStrengthIndex > maxSignalStrengthIndex)
            {
                signalStrengthIndex = maxSignalStrengthIndex;
            }

            // The index is kept in the range 0 to 4 before the cast to WiFiStates.
            this.StatusThumbNail = (WiFiStates)signalStrengthIndex;
        }
    }

    public void InitializeSignalStrength()
    {
        // Device information is only queried when the device is wireless and the connected side
        // includes this side.
        if (this._ConnectionHandler.IsCommunicationDeviceWireless
            && this._ConnectionHandler.ConnectedSide.ContainsSide(this.Side))
        {
            var signalStrength = this._ConnectionHandler.GetDeviceInformation(this.Side).SignalStrength;

            this.UpdateSignalStrength(signalStrength, this.Side);
        }
    }
    #endregion
    #region Helpers

    /// <summary>
    /// These are string keys passed to GetString, not display text.
    /// </summary>
    private static class RunTimeStrings
    {
        public const string NoInstrument = "3369";
        public const string Connected = "2331";
        public const string NotConnected = "2181";
        public const string Right = "330";
        public const string Left = "329";
    }

    #endregion
}
