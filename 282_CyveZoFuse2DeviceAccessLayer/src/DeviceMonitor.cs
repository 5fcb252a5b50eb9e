/*
 * Watches hearing-instrument status for a fitting session and turns monitor changes,
 * communication-device notices and system suspend into this class's events and recovery steps.
 * Initialize sets the monitor interval and subscribes to monitor value changes, device add and
 * remove notices and power notifications; Dispose removes them and frees the native registration.
 * Start and Stop keep MonitorSide in step with the sides passed to StartMonitoring and
 * StopMonitoring. Each monitor change is logged, may raise signal and battery events, then runs an
 * ordered chain that handles at most one case, and every lost-connection path ends in
 * RaiseConnectionLostEvent.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Win32;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Native;
using CyveZo.Fuse3.Native.Common;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Fuse2.DeviceAccessLayer;

[System.Runtime.Versioning.SupportedOSPlatform("windows")]
internal class DeviceMonitor : DeviceHandler, IDeviceMonitor
{
    /// <summary>
    /// Passed as the flags argument when registering for suspend and resume notifications in
    /// SubscribeToDeviceNotify.
    /// </summary>
    private const uint DeviceNotifyCallbackFlag = 2;
    /// <summary>
    /// The callback type values DeviceNotifyCallback compares against; only Suspend leads to any
    /// action beyond logging.
    /// </summary>
    private const int PowerStatusChange = 10;
    private const int ResumeAutomatic = 18;
    private const int ResumeSuspend = 7;
    private const int Suspend = 4;
    private const int PowerSettingChange = 32787;

    /// <summary>
    /// Backing field for MonitorSide; Start and Stop change it in place so that it matches the
    /// sides currently being monitored.
    /// </summary>
    private EarSide _MonitorSide;

    /// <summary>
    /// Raised only from RaiseConnectionLostEvent, after DeviceConnect's lost and connected sides
    /// have been updated and the pending task has been flagged for cancel.
    /// </summary>
    public event EventHandler<EarSide> LostConnectionEvent;
    /// <summary>
    /// Raised when a connected side's IsBatteryOK turns false, and never on the change back to
    /// true.
    /// </summary>
    public event EventHandler<EarSide> LowBatteryEvent;
    public event EventHandler<SignalStrengthEventArgs> SignalStrengthChangedEvent;
    public event EventHandler<BatteryLevelEventArgs> BatteryLevelChangedEvent;
    public event EventHandler<EarSide> ReceiverStatusChangedEvent;
    public event EventHandler<EarSide> HearingInstrumentInChargerEvent;  //Not used
    public event EventHandler<bool> UIStatusChangedEvent;               //Not used
    public event EventHandler<RemoteChannelStatus> RemoteChannelStatusChangedEvent;
    public event EventHandler<bool> TAWrappedActionEvent;               //Not used
    public event EventHandler<string> CommunicationDeviceAdded;
    public event EventHandler<string> CommunicationDeviceRemoved;

    /// <summary>
    /// A side counts only when its instrument exists and the latest monitor result reports it
    /// connected; with no monitor result yet the answer is None.
    /// </summary>
    public EarSide ConnectedSide
    {
        get
        {
            var result = EarSide.None;

            if (FittingSession.MonitorResult is not null)
            {
                if (FittingSession.RightInstrument is not null && FittingSession.MonitorResult[Side.Right].IsConnected)
                {
                    result.Include(EarSide.Right);
                }

                if (FittingSession.LeftInstrument is not null && FittingSession.MonitorResult[Side.Left].IsConnected)
                {
                    result.Include(EarSide.Left);
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Collects sides whose instrument exists and whose battery is not OK, then removes every side
    /// that ConnectedSide reports.
    /// </summary>
    public EarSide LowBatterySide
    {
        get
        {
            var result = EarSide.None;

            if (FittingSession.MonitorResult is not null)
            {
                if (FittingSession.RightInstrument is not null && FittingSession.MonitorResult[Side.Right].IsBatteryOK == false)
                {
                    result.Include(EarSide.Right);
                }

                if (FittingSession.LeftInstrument is not null && FittingSession.MonitorResult[Side.Left].IsBatteryOK == false)
                {
                    result.Include(EarSide.Left);
                }
            }

            // Example: both instruments present, both batteries not OK, only Right connected; the
            // set is Right and Left before this line and Left after it.
            result.Exclude(ConnectedSide);

            return result;
        }
    }

    /// <summary>
    /// Set only through Start and Stop, so outside code sees the monitored sides but cannot change
    /// them.
    /// </summary>
    public EarSide MonitorSide
    {
        get { return _MonitorSide; }
        private set { _MonitorSide = value; }
    }

    internal DeviceMonitor(DeviceManager deviceManager) : base(deviceManager) { }

    /// <summary>
    /// The base initializer runs first so that FittingSession and DeviceManager are ready before
    /// any handlers are attached here.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        // we tell Ratatosk to check the monitor every X milliseconds
        if (FittingSession.Options is not null)
        {
            // The monitor interval is set only when options exist; otherwise the session keeps its
            // own interval.
            FittingSession.Options.MonitorInternal = TimeSpan.FromMilliseconds(500);
        }

        //register events
        FittingSession.OnMonitorResultValueChanged += FittingSession_OnMonitorResultValueChanged;

        // These subscriptions are removed again in Dispose; calling Initialize twice would attach
        // each handler twice.
        DeviceManager.DeviceFittingSession.CommunicationDeviceRemoved += DeviceFittingSession_CommunicationDeviceRemoved;
        DeviceManager.DeviceFittingSession.CommunicationDeviceAdded   += DeviceFittingSession_CommunicationDeviceAdded;

        // Registers both the native suspend and resume callback and the SystemEvents power
        // handler.
        SubscribeToDeviceNotify();
    }

    /// <summary>
    /// Rebuilds MonitorSide from the instruments present at this moment, so a Start after Stop
    /// picks up the current pair.
    /// </summary>
    public void Start()
    {
        MonitorSide = EarSide.None;

        if (FittingSession.RightInstrument is not null)
        {
            _MonitorSide.Include(EarSide.Right);
        }

        if (FittingSession.LeftInstrument is not null)
        {
            _MonitorSide.Include(EarSide.Left);
        }

        // With no instrument at all, monitoring is not started and MonitorSide stays None.
        if (MonitorSide != EarSide.None)
        {
            Side side = MonitorSide.ToSide();
            FittingSession.StartMonitoring(side);
        }
    }

    /// <summary>
    /// Removes the given side from MonitorSide before deciding how much monitoring to stop.
    /// </summary>
    public void Stop(EarSide side = EarSide.Both)
    {
        _MonitorSide.Exclude(side);

        // Once no side is left, monitoring is stopped for both sides; this also covers the default
        // argument of Both.
        if (MonitorSide == EarSide.None)
        {
            FittingSession.StopMonitoring(Side.Both);
        }
        else if (side.IsMonaural() && MonitorSide.IsMonaural())
        {
            Side side1 = side.ToSide();
            FittingSession.StopMonitoring(side1);
        }
    }

    /// <summary>
    /// Returns 3 unless a monitor result exists, the communication device is wireless and the ear
    /// is connected; the value is also 3 when the lookup throws or carries no signal data.
    /// </summary>
    public int GetSignalStrength(EarSide earSide)
    {
        var signalStrength = 3;

        if (FittingSession is not null &&
            FittingSession.MonitorResult is not null &&
            FittingSession.CommunicationDevice is not null &&
            FittingSession.CommunicationDevice.IsWireless &&
            DeviceConnect.IsConnected(earSide))
        {
            try
            {
                Side side = earSide.ToSide();
                FittingSessionMonitorResultValue monitorResultValue = FittingSession.MonitorResult[side];
                if (monitorResultValue?.SignalStrength is not null)
                {
                    // The normalized strength is truncated to an int by the cast.
                    signalStrength = (int)monitorResultValue.SignalStrength.NormalizedSignalStrength;
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        return signalStrength;
    }

    /// <summary>
    /// The battery level is filled only when the side is connected and supports the fitting-allowed
    /// command; in all other cases the event args carry a null level.
    /// </summary>
    public BatteryLevelEventArgs GetMonitoredBatteryLevels(Side side)
    {
        int? rightBatteryLevel = null;

        if (FittingSession.MonitorResult is not null)
        {
            CyveZoLogger.Instance.Log($"ShowBatteryLevelAndState: ***** MonitorSide={side} ***** RightIsConnected={DeviceConnect.IsConnected(EarSide.Right)} LeftIsConnected={DeviceConnect.IsConnected(EarSide.Left)}", Category.Warning);

            if (DeviceConnect.IsConnected(side.ToEarSide()) &&
                DeviceSession.SideWhichSupportsCommand("HiStateHandler.IsFittingCurrentlyAllowed").ContainsSide(side.ToEarSide()))            
            {
                // Despite its name, rightBatteryLevel holds the level of whichever side was
                // requested.
                rightBatteryLevel = FittingSession.MonitorResult[side]?.BatteryLevel;
                CyveZoLogger.Instance.Log($"ShowBatteryLevelAndState: FittingSession.MonitorResult rightBatteryLevel=" + (rightBatteryLevel.HasValue ? rightBatteryLevel.ToString() : "NULL"), Category.Warning);
            }

        }

        var s = new BatteryLevelEventArgs(side.ToEarSide(), rightBatteryLevel);

        return s;
    }

    /// <summary>
    /// Defaults to true, so Both, None and sides with no reported battery level all read as OK.
    /// </summary>
    public bool GetMonitoredBatteryStatus(EarSide side)
    {
        var isBatteryOK = true;

        if (side.IsMonaural())
        {
            if (FittingSession?.MonitorResult is not null &&
                FittingSession?.MonitorResult[side.ToSide()]?.BatteryLevel is not null)
            {
                isBatteryOK = FittingSession.MonitorResult[side.ToSide()].IsBatteryOK;
            }
        }

        return isBatteryOK;
    }


    /// <summary>
    /// return the hearing instrument sides that should have a receiver attached
    /// but do not have the receiver attached.
    /// </summary>
    /// <returns>flag to indicate the hearing instrument device to process</returns>
    public EarSide GetReceiverConnectionLostSide()
    {
        var side = EarSide.None;

        // A side is reported only when its node expects a receiver and the status says explicitly
        // not attached; a missing parse result or status does not count.
        if (FittingSession.MonitorResult is not null)
        {
            if (FittingSession?.RightInstrument is not null &&
                FittingSession?.RightNode?.ShouldHaveReceiverAttached == true)
            {
                FittingSessionMonitorResultValue rightResult = FittingSession.MonitorResult[Side.Right];

                if (rightResult?.ReceiverParseResult?.Status?.IsReceiverAttached == false)
                {
                    side.Include(EarSide.Right);
                }
            }

            if (FittingSession?.LeftInstrument is not null &&
                FittingSession?.LeftNode?.ShouldHaveReceiverAttached == true)
            {
                FittingSessionMonitorResultValue leftResult = FittingSession.MonitorResult[Side.Left];

                if (leftResult?.ReceiverParseResult?.Status?.IsReceiverAttached == false)
                {
                    side.Include(EarSide.Left);
                }
            }
        }

        return side;
    }

    /// <summary>
    /// The guard skips sides already marked lost or not marked connected, so repeated notices for
    /// the same side raise the event only once.
    /// </summary>
    public async Task RaiseConnectionLostEvent(EarSide lostConnectionSide)
    {
        if (lostConnectionSide != EarSide.None && 
            DeviceConnect.LostConnectionSide.ContainsSide(lostConnectionSide) == false &&
            DeviceConnect.ConnectedSide.ContainsSide(lostConnectionSide))
        {
            // Monitoring for the side stops before the session is cleared, so no further monitor
            // changes arrive for a side being torn down.
            Stop(lostConnectionSide);
            
            await DeviceSession.ClearFittingSession(lostConnectionSide).ConfigureAwait(false);
            
            // The backing fields are changed directly, adding the side to the lost set and
            // removing it from the connected set.
            DeviceConnect._LostConnectionSide.Include(lostConnectionSide);
            DeviceConnect._ConnectedSide.Exclude(lostConnectionSide);

            // The whole accumulated lost set is passed, not just the side lost now.
            DevicePrograms.SetMuted(DeviceConnect.LostConnectionSide, false);

            // Pending device work is told to cancel before listeners hear about the loss.
            DeviceTask.IsCancelRequested = true;
            LostConnectionEvent?.Invoke(this, lostConnectionSide);
        }
    }

    /// <summary>
    /// Listeners are told first, then the connected devices of both sides are written to the log.
    /// </summary>
    public void RaiseReceiverStatusChangedEvent(EarSide statusChangedSide)
    {
        CyveZoLogger.Instance.Log("ReceiverStatusChanged", Category.Debug);
        ReceiverStatusChangedEvent?.Invoke(this, statusChangedSide);

        DeviceConnect.LogConnectedDevices(EarSide.Both);
    }

    private void RaiseConnectionLowBatEvent(EarSide lowBatSide)
    {
        LowBatteryEvent?.Invoke(this, lowBatSide);
    }

    /// <summary>
    /// Signal and old value are compared by reference, so a new SignalStrength object counts as a
    /// change even when its numbers are equal.
    /// </summary>
    private void RaiseSignalStrengthChangedEvent(MonitorResultValueChangedEventArgs e)
    {
        if (e is not null && (object)e.OldValue.SignalStrength != (object)e.NewValue.SignalStrength)
        {
            var rightSignalStrength = 0;
            var leftSignalStrength = 0;

            // Only the side that changed is filled in and the other stays 0; example: a Right
            // change with normalized strength 2 raises left 0, right 2.
            if (e.Side.ToEarSide() == EarSide.Right)
            {
                rightSignalStrength = GetSignalStrength(EarSide.Right);
            }
            else if (e.Side.ToEarSide() == EarSide.Left)
            {
                leftSignalStrength = GetSignalStrength(EarSide.Left);
            }

            var s = new SignalStrengthEventArgs(leftSignalStrength, rightSignalStrength);
            SignalStrengthChangedEvent?.Invoke(this, s);
        }
    }

    /// <summary>
    /// Battery levels are compared as nullable ints, so a change from a number to null also counts;
    /// the args come from GetMonitoredBatteryLevels, which checks connection and command support
    /// again.
    /// </summary>
    private void RaiseBatteryLevelChangedEvent(MonitorResultValueChangedEventArgs e)
    {
        if (e is null)
           return;
        
        var oldValue = e.OldValue.BatteryLevel;
        var newValue = e.NewValue.BatteryLevel;

        if (oldValue != newValue)
        {
            BatteryLevelEventArgs eventArgs = GetMonitoredBatteryLevels(e.Side);
            BatteryLevelChangedEvent?.Invoke(this, eventArgs);
        }
    }

    /// <summary>
    /// Runs for every monitor change and is async void, so an exception thrown after an await is
    /// not returned to the caller.
    /// </summary>
    private async void FittingSession_OnMonitorResultValueChanged(object sender, MonitorResultValueChangedEventArgs e)
    {
        LogMonitorData(e);

        // Signal and battery events are raised for any connected new value, even when the chain
        // below handles a receiver or battery change as well.
        if (e.NewValue.IsConnected)
        {
            RaiseSignalStrengthChangedEvent(e);
            RaiseBatteryLevelChangedEvent(e);
        }

        if (e is not null &&
            e.OldValue is not null &&
            e.NewValue is not null)
        {
            // The chain below runs only when the side was connected before, and its order sets
            // priority: a lost connection wins over leaving the charger, which wins over battery
            // and receiver changes.
            if (e.OldValue.IsConnected)
            {
                EarSide side = e.Side.ToEarSide();

                // The loss counts only when the instruments for the reported side exist; for
                // Side.Both both instruments are required.
                if (e.NewValue.IsConnected == false && IsDeviceAvailable(e))
                {
                    bool isShouldRaiseLostConnectionEvent = true;

                    CommunicationDevice communicationDevice = FittingSession.CommunicationDevice;

                    // For a SpeedLink device the IsSpeedLinkThere property is read by reflection,
                    // and when it is false no lost-connection event is raised for this change.
                    if (communicationDevice is SpeedLink)
                    {
                        var isSpeedLinkThere = ReflectionHelper.GetProperty<bool>(communicationDevice, "IsSpeedLinkThere");

                        if (isSpeedLinkThere == false)
                        {
                            isShouldRaiseLostConnectionEvent = false;
                        }
                    }

                    if (isShouldRaiseLostConnectionEvent)
                    {
                        await RaiseConnectionLostEvent(side).ConfigureAwait(false);
                    }
                }
                else if (IsHearingInstrumentinCharger(e))
                {
                    await HandleHearingInstrumentInCharger(side);
                }
                else if (IsBatteryLow(e))
                {
                    HandleBatteryLow(e, side);
                }
                else if (IsConnectionToReceiverLost(e))
                {
                    HandleConnectionToReceiverLost(e, side);
                }
                else if (IsConnectionToReceiverEstablished(e))
                {
                    HandleConnectionToReceiverEstablished(e, side);
                }
                else if (IsReceiverChanged(e))
                {
                    HandleReceiverChanged(e, side);
                }
                else if (IsReceiverChangedToUnsupported(e))
                {
                    HandleReceiverChanged(e, side);
                }
            }
        }
    }

    /// <summary>
    /// A missing new parse result makes the first term false, so the whole test is false.
    /// </summary>
    private bool IsReceiverChangedToUnsupported(MonitorResultValueChangedEventArgs e)
    {
        return (e.NewValue.ReceiverParseResult?.Status.IsReceiverAttached ?? false)
               && (e.NewValue.ReceiverParseResult?.Status.IsCRCValid == false)
               && (e.NewValue.ReceiverParseResult?.Status.IsRomVersionSupported == false);
    }

    /// <summary>
    /// The old state defaults to not attached when unknown, and the new state must be explicitly
    /// false, so a null new status is not taken as a loss.
    /// </summary>
    private bool IsConnectionToReceiverLost(MonitorResultValueChangedEventArgs e)
    {
        return (e.OldValue.ReceiverParseResult?.Status?.IsReceiverAttached ?? false)
               && (e.NewValue.ReceiverParseResult?.Status.IsReceiverAttached == false);
    }

    private void HandleConnectionToReceiverLost(MonitorResultValueChangedEventArgs e, EarSide side)
    {
        SetCurrentReceiverData(e);
        RaiseReceiverStatusChangedEvent(side);
    }

    /// <summary>
    /// The reverse of the loss test: old explicitly not attached, new attached with a valid CRC; a
    /// receiver with an invalid CRC is not taken as connected here.
    /// </summary>
    private bool IsConnectionToReceiverEstablished(MonitorResultValueChangedEventArgs e)
    {
        return (e.OldValue.ReceiverParseResult?.Status?.IsReceiverAttached == false)
               && (e.NewValue.ReceiverParseResult?.Status.IsReceiverAttached ?? false)
               && (e.NewValue.ReceiverParseResult?.Status.IsCRCValid ?? false);
    }

    private void HandleConnectionToReceiverEstablished(MonitorResultValueChangedEventArgs e, EarSide side)
    {
        SetCurrentReceiverData(e);
        RaiseReceiverStatusChangedEvent(side);
    }

    /// <summary>
    /// Example: attached before and after with a valid CRC, serial numbers A then B, gives true;
    /// the same serial on both sides gives false.
    /// </summary>
    private bool IsReceiverChanged(MonitorResultValueChangedEventArgs e)
    {
        return (e.OldValue.ReceiverParseResult?.Status?.IsReceiverAttached ?? false)
               && (e.NewValue.ReceiverParseResult?.Status.IsReceiverAttached ?? false)
               && (e.NewValue.ReceiverParseResult?.Status.IsCRCValid ?? false)
               && e.OldValue.ReceiverParseResult?.CurrentReceiverData?.SerialNumber !=
               e.NewValue.ReceiverParseResult?.CurrentReceiverData?.SerialNumber;
    }

    private void HandleReceiverChanged(MonitorResultValueChangedEventArgs e, EarSide side)
    {
        SetCurrentReceiverData(e);
        RaiseReceiverStatusChangedEvent(side);
    }

    /// <summary>
    /// Stores the new receiver data and status on the detected device information for that side;
    /// Side.Both matches neither branch, so nothing is written.
    /// </summary>
    private void SetCurrentReceiverData(MonitorResultValueChangedEventArgs e)
    {
        CyveZoLogger logger = CyveZoLogger.Instance;
        logger.Log($"ReceiverChangedEvent:: Current receiver data: {e.Side}: {e.NewValue?.ReceiverParseResult?.CurrentReceiverData}", Category.Debug);
        if (e.Side == Side.Left) 
        {
            if (DeviceDetect.LeftDeviceInformation?.ReceiverData is not null)
            {
                DeviceDetect.LeftDeviceInformation.ReceiverData.SetCurrentDetectableReceiverData(e.NewValue.ReceiverParseResult.CurrentReceiverData,
                    e.NewValue.ReceiverParseResult.Status);
                DeviceDetect.LeftDeviceInformation.ReceiverData.ReceiverStatus = e.NewValue.ReceiverParseResult.Status;
            }
        }
        else if (e.Side == Side.Right)
        {
            if (DeviceDetect.RightDeviceInformation?.ReceiverData is not null)
            {
                DeviceDetect.RightDeviceInformation.ReceiverData.SetCurrentDetectableReceiverData(e.NewValue.ReceiverParseResult.CurrentReceiverData,
                    e.NewValue.ReceiverParseResult.Status);
                DeviceDetect.RightDeviceInformation.ReceiverData.ReceiverStatus = e.NewValue.ReceiverParseResult.Status;
            }
        }
    }

    /// <summary>
    /// Raises the low-battery event only on a change to not OK; a change back to OK is taken by
    /// this branch of the chain without any event.
    /// </summary>
    private void HandleBatteryLow(MonitorResultValueChangedEventArgs e, EarSide side)
    {
        if (e.NewValue.IsBatteryOK == false)
        {
            RaiseConnectionLowBatEvent(side);
        }
    }

    /// <summary>
    /// True for a change in either direction of IsBatteryOK, which is why HandleBatteryLow checks
    /// the new value again.
    /// </summary>
    private bool IsBatteryLow(MonitorResultValueChangedEventArgs e)
    {
        return e.OldValue.IsBatteryOK != e.NewValue.IsBatteryOK;
    }

    /// <summary>
    /// Boots the side that has just left the charger, provided it is monitored, not lost and
    /// supports the fitting-allowed command; Both is preferred, otherwise Right is tried before
    /// Left.
    /// </summary>
    private async Task HandleHearingInstrumentInCharger(EarSide side)
    {
        var bootSide = EarSide.None;
        string commandName = "HiStateHandler.IsFittingCurrentlyAllowed";
            
        if (side == EarSide.Both && 
            MonitorSide == EarSide.Both &&
            DeviceConnect.LostConnectionSide == EarSide.None &&
            DeviceSession.SideWhichSupportsCommand(commandName) == EarSide.Both)
        {
            bootSide = EarSide.Both;
        }
        else if (side.ContainsSide(EarSide.Right) &&
                 MonitorSide.ContainsSide(EarSide.Right) &&
                 DeviceConnect.LostConnectionSide.ContainsSide(EarSide.Right) == false &&
                 DeviceSession.SideWhichSupportsCommand(commandName).ContainsSide(EarSide.Right))
        {
            bootSide = EarSide.Right;
        }    
        else if (side.ContainsSide(EarSide.Left) &&
                 MonitorSide.ContainsSide(EarSide.Left) &&
                 DeviceConnect.LostConnectionSide.ContainsSide(EarSide.Left) == false &&
                 DeviceSession.SideWhichSupportsCommand(commandName).ContainsSide(EarSide.Left))
        {
            bootSide = EarSide.Left;
        }
        
        if (bootSide != EarSide.None)
        {
            await DeviceConnect.Boot(bootSide).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// True only on the change from charging to not charging, so this fires when the instrument
    /// comes out of the charger.
    /// </summary>
    private bool IsHearingInstrumentinCharger(MonitorResultValueChangedEventArgs e)
    {
        return e.OldValue.HearingInstrumentState.HasFlag(HearingInstrumentState.Charging) &&
               !e.NewValue.HearingInstrumentState.HasFlag(HearingInstrumentState.Charging);
    }

    /// <summary>
    /// For one side only that side's instrument must exist; for Side.Both both instruments must
    /// exist.
    /// </summary>
    private bool IsDeviceAvailable(MonitorResultValueChangedEventArgs e)
    {
        if (e.Side != Side.Both)
        {
            return e.Side == Side.Right
                       ? FittingSession.RightInstrument is not null
                       : FittingSession.LeftInstrument is not null;
        }

        return FittingSession.LeftInstrument is not null && FittingSession.RightInstrument is not null;
    }

    private void LogMonitorData(MonitorResultValueChangedEventArgs e)
    {
        if (e is not null)
        {
            CyveZoLogger.Instance.Log($"ShowBatteryLevelAndState: OldValue: side={e.Side}, state={e.OldValue.HearingInstrumentState}, batteryOK={e.OldValue.IsBatteryOK}, batteryLevel={e.OldValue.BatteryLevel} connected={e.OldValue.IsConnected}, signal={e.OldValue.SignalStrength} {Environment.NewLine}NewValue: side={e.Side}, state={e.NewValue.HearingInstrumentState}, batteryOK={e.NewValue.IsBatteryOK}, batteryLevel={e.NewValue.BatteryLevel} connected={e.NewValue.IsConnected}, signal={e.NewValue.SignalStrength}", Category.Warning);
        }
    }

    /// <summary>
    /// Removes the handlers attached in Initialize and releases the native power registration; the
    /// null checks let this run on a partly set up instance.
    /// </summary>
    public override void Dispose()
    {
        if (FittingSession is not null)
        {
            FittingSession.OnMonitorResultValueChanged -= FittingSession_OnMonitorResultValueChanged;
        }

        if (DeviceManager.DeviceFittingSession is not null)
        {
            DeviceManager.DeviceFittingSession.CommunicationDeviceRemoved -= DeviceFittingSession_CommunicationDeviceRemoved;
            DeviceManager.DeviceFittingSession.CommunicationDeviceAdded -= DeviceFittingSession_CommunicationDeviceAdded;
        }

        UnsubscribeToDeviceNotify();
    }

    /// <summary>
    /// Raised for every currently connected side when the communication device goes away; with
    /// nothing connected it does nothing.
    /// </summary>
    internal async Task RaiseAirlinkLostConnectionEvent()
    {
        if (DeviceConnect.ConnectedSide != EarSide.None)
        {
            await RaiseConnectionLostEvent(this.DeviceConnect.ConnectedSide).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Acts only on a wired link; on a wireless link this call has no effect.
    /// </summary>
    internal async Task RaiseWiredLostConnectionEvent()
    {
        if (!DeviceCommunication.IsWireless && DeviceConnect.ConnectedSide != EarSide.None)
        {
            await RaiseConnectionLostEvent(DeviceConnect.ConnectedSide).ConfigureAwait(false);
        }
    }

    internal void RaiseRemoteChannelStatusChangedEvent(RemoteChannelStatus status)
    {
        RemoteChannelStatusChangedEvent?.Invoke(this, status);
    }

    /// <summary>
    /// The lost-connection event is raised only when the removed device had been initialized, and
    /// listeners are told of the removal after that in all cases.
    /// </summary>
    private async void DeviceFittingSession_CommunicationDeviceRemoved(string communicationDeviceName, bool wasInialized)
    {
        if (wasInialized)
        {
            await RaiseAirlinkLostConnectionEvent();
        }

        CommunicationDeviceRemoved?.Invoke(this, communicationDeviceName);
    }
    
    private void DeviceFittingSession_CommunicationDeviceAdded(string communicationDeviceName)
    {
        CommunicationDeviceAdded?.Invoke(this, communicationDeviceName);
    }

    /// <summary>
    /// The parameters are kept in a field so that the callback delegate stays referenced for as
    /// long as the registration lasts.
    /// </summary>
    DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS _Recipient;
    IntPtr _RecipientPointer;
    IntPtr _DeviceNotifyHandle;

    private void SubscribeToDeviceNotify()
    {
        // Receives the registration handle written by the native call; it stays zero if nothing is
        // written.
        IntPtr deviceNotify = IntPtr.Zero;

        _Recipient = new DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS();
        _Recipient.Callback = DeviceNotifyCallback;
        _Recipient.Context = IntPtr.Zero;

        // A copy of the parameters is placed in unmanaged memory, and that memory is released in
        // UnsubscribeToDeviceNotify.
        _RecipientPointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(_Recipient));
        System.Runtime.InteropServices.Marshal.StructureToPtr(_Recipient, _RecipientPointer, false);

        // The registration handle written to deviceNotify is kept so UnsubscribeToDeviceNotify can unregister it.
        NativeMethods.PowerRegisterSuspendResumeNotification(DeviceNotifyCallbackFlag, ref _Recipient, ref deviceNotify);
        _DeviceNotifyHandle = deviceNotify;

        // The managed power event is added next to the native callback, so one suspend can arrive
        // by both routes; DisconnectAndRaiseLostConnection drops the second one.
        SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
    }

    /// <summary>
    /// The registration is removed with the system before the callback is cleared and the
    /// memory is freed.
    /// </summary>
    private void UnsubscribeToDeviceNotify()
    {
        if (_DeviceNotifyHandle != IntPtr.Zero)
        {
            NativeMethods.PowerUnregisterSuspendResumeNotification(_DeviceNotifyHandle);
            _DeviceNotifyHandle = IntPtr.Zero;
        }

        // Clearing the callback after unregistering drops the last reference this class holds to
        // the delegate.
        _Recipient.Callback = null;

        if (_RecipientPointer != IntPtr.Zero)
        {
            System.Runtime.InteropServices.Marshal.FreeHGlobal(_RecipientPointer);
            _RecipientPointer = IntPtr.Zero;
        }

        SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
    }

    /// <summary>
    /// Returns 0 for every type; only Suspend does more than log.
    /// </summary>
    private int DeviceNotifyCallback(IntPtr context, int type, IntPtr setting)
    {
        switch (type)
        {
            case PowerStatusChange:
                CyveZoLogger.Instance.Log("PowerMode", $"Changed | {type}", Category.Debug);
                break;
            case ResumeAutomatic:
                CyveZoLogger.Instance.Log("PowerMode", $"Resumed Automatic | {type}", Category.Debug);
                break;
            case ResumeSuspend:
                CyveZoLogger.Instance.Log("PowerMode", $"Resumed Suspended | {type}", Category.Debug);
                break;
            case Suspend:
                CyveZoLogger.Instance.Log("PowerMode", $"Suspended | {type}", Category.Debug);

                // Blocks the callback until the disconnect and lost-connection handling has
                // finished.
                DisconnectAndRaiseLostConnection().Wait();

                break;
            case PowerSettingChange:
                CyveZoLogger.Instance.Log("PowerMode", $"Settings Changed | {type}", Category.Debug);
                break;
        }

        return 0;
    }

    /// <summary>
    /// Time of the last handled suspend; MinValue makes the first suspend always pass the 30-second
    /// check.
    /// </summary>
    DateTime _PowerModeChangedDateTime = DateTime.MinValue;

    private async void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
    {
        // Monitor & Raise Sleep Event if Connected

        CyveZoLogger.Instance.Log("PowerMode", $"{e.Mode}", Category.Debug);

        // Other power modes are only logged.
        if (e.Mode == PowerModes.Suspend)
        {
            await DisconnectAndRaiseLostConnection();
        }
    }

   
    private async Task DisconnectAndRaiseLostConnection()
    {
        // Duration makes the gap positive even if the clock moved back; example: a second suspend
        // 2 seconds after the first gives 2, which is not over 30, so it is ignored.
        if ((DateTime.Now - _PowerModeChangedDateTime).Duration().TotalSeconds > 30)
        {
            // The time is stored before the awaits, so a second suspend arriving during the
            // disconnect is already inside the window.
            _PowerModeChangedDateTime = DateTime.Now;
            var side = DeviceSession.GetHearingInstrumentSide(); 

            CyveZoLogger.Instance.Log("PowerMode", $"Connected Side {side}", Category.Debug);


            if (!side.IsNoEars())
            {
                await DeviceConnect.DisconnectAsync(side, true, true, false);
                // The side is marked connected again after the disconnect because
                // RaiseConnectionLostEvent acts only on sides it sees as connected.
                DeviceConnect.ConnectedSide = side;
                await RaiseConnectionLostEvent(side);
            }
        }
        else
        {
            CyveZoLogger.Instance.Log("PowerMode", $"Ignoring double sleep event", Category.Debug);
        }
    }
}
