/*
 * Runs a fitting dongle for BLE detection and connection, and turns session and connection states
 * into per-side LED signals. Initialization finds the dongle among the channel's available
 * devices, opens it, sets both LEDs solid and listens for monitor result changes; any failure
 * leaves IsOpen false. Detection turns the caller's timeout and retry arguments into BLE-only
 * detection options. Connecting goes straight to a reduced DFU connect when any node is in DFU
 * mode. Otherwise it flashes the target sides, connects, and marks the connected side. Beep
 * requests share one background task, and every LED change goes through SetLed, which swallows
 * errors.
 */
using CyveZo.Fuse3.Logging;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.DeviceAccessLayer;

internal class NoahLinkWirelessCommunicator : DeviceCommunicator
{
    private const int _MaxDiscoveryTime = 900000; // 15 min
    /// <summary>
    /// A dongle version below 2.19 counts as needing an update. For example, 2.18 gives true, 2.19
    /// gives false, and a null version gives false.
    /// </summary>
    private readonly Version _FIPSVersion2_19 = new Version("2.19");
    private FittingDongle? _FittingDongle = null;
    /// <summary>
    /// Starts completed, so the first Beep call always starts a new run.
    /// </summary>
    private Task _BeepTask = Task.CompletedTask;

    public override async Task Disconnect(Ratatosk.Side side)
    {
        // The base disconnect finishes before that side's LED is set back to solid.
        await base.Disconnect(side).ConfigureAwait(false);
        SetLed(Airlink2LedSignal.E_Solid, side);
    }

    public override void BeginDataTransfer(Ratatosk.Side side)
    {
        SetLed(Airlink2LedSignal.C_SlowFlashing, side);
    }

    public override void FinalizeDataTransfer(Ratatosk.Side side)
    {
        SetLed(Airlink2LedSignal.B_SolidWhileConnected, side);
    }

    public override Task<bool> EnterTestMode()
    {
        // Runs on the thread pool. The result is false only if the LED call throws out of SetLed.
        var result = Task.Run(() =>
        {
            var result = true;
            try
            {
                SetLed(Airlink2LedSignal.F_FastFlashing, Ratatosk.Side.Both);
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        });
        return result;
    }

    public override string GetVersion()
    {
        return _FittingDongle.Version.ToString();
    }

    public override void LeaveTestMode()
    {
        SetLed(Airlink2LedSignal.D_OffAndConnected, Ratatosk.Side.Both);
    }

    public override Task Beep(FittingNetworkNode node)
    {
        // A new beep only starts once the previous run has finished. A call made during a run gets
        // the current run, so overlapping requests are dropped, not queued.
        if (_BeepTask?.IsCompleted ?? true)
        {
            _BeepTask = Task.Run(() =>
            {
                try
                {
                    // Nodes that are null, cannot authenticate or are in DFU mode get no beep.
                    // They still go through the delay below.
                    if (node is not null && node.CanAuthenticate && node.Mode is not FittingNetworkNodeMode.Dfu)
                    {
                        // Detection is paused around the beep and resumed afterwards, even if Beep
                        // throws.
                        _FittingDongle.PauseDetect();
                        try
                        {
                            _FittingDongle.Beep(node);
                        }
                        finally
                        {
                            _FittingDongle.ResumeDetect();
                        }
                    }
                }
                catch (Exception e)
                {
                    // Beep errors are logged and not rethrown, so they do not fault the task.
                    CyveZoLogger.Instance.LogException(e);
                }

                // slows down process so multiple calib beeps dont trigger
                Task.Delay(500).Wait();
            });
        }

        // The caller waits at most 2 seconds. A slower beep goes on in the background and still
        // blocks new beeps until it ends.
        return Task.WhenAny(_BeepTask, Task.Delay(2000));
    }

    public override Task<bool> ShouldUpdateCommunicationDevice() // Check if we should tell the user that they need to update
    {
        return Task.Run(() =>
        {
            var isUpdatableDevice = false;
            var device = Ratatosk.Channel.AvailableDevices["FittingDongle:0"];

            var version = _FittingDongle.Version;
            CyveZoLogger.Instance.Log($"NLW:: Version {version}");
            // Example: version 2.5 is below 2.19, so the user is told to update.
            isUpdatableDevice = version is not null && version < _FIPSVersion2_19;

            return isUpdatableDevice;
        });
    }

    public override string GetCommunicationDeviceName()
    {
        return "FittingDongle:0";
    }

    protected override  CommunicationDevice GetCommunicationDevice()
    {
        return _FittingDongle;
    }

    protected override Task InitializeCommunicationDevice()
    {
        try
        {
            // If this lookup, the creation or Open fails, the catch below leaves IsOpen false.
            var device = Ratatosk.Channel.AvailableDevices["FittingDongle:0"];
            _FittingDongle = Ratatosk.Communication.CommunicationDevice.CreateDevice(device) as FittingDongle;
            _FittingDongle.NetworkNodeDiscoveredHandler += new EventHandler<NetworkNodeDiscoveredEventArgs>(OnHearingInstrumentDetected);
            _FittingDongle.Open();
            SetLed(Airlink2LedSignal.E_Solid, Ratatosk.Side.Both);
            // The subscription is made only after the dongle has opened, so phone-disconnect LEDs
            // depend on a successful initialization.
            FittingSession.OnMonitorResultValueChanged += FittingSession_OnMonitorResultValueChanged;
            IsOpen = true;
        }
        catch (Exception)
        {
            IsOpen = false;
        }
        return Task.CompletedTask;
    }

    protected override void DetectDevices(IEnumerable<FittingNetworkNode>? expectedNodes, int? detectTimeout, bool isExactDetect, int? multiDetectMaxRetryCount)
    {
        var enabledSides = EarSide.Both;
        if (enabledSides != EarSide.None)
        {
            // Both LEDs switch to off-and-connected while detection runs.
            SetLed(Airlink2LedSignal.D_OffAndConnected, enabledSides.ToRatatoskSide());

            // A null, zero or negative retry count gives one attempt. A count of 3 gives 3
            // attempts.
            var multiDetectMaxAttempts = multiDetectMaxRetryCount != null && multiDetectMaxRetryCount > 0 ? multiDetectMaxRetryCount.Value : 1;
            // Example: a null timeout becomes 900000, and 30000 stays 30000.
            var maxDiscoveryTime = detectTimeout ?? _MaxDiscoveryTime;

            var fittingSessionDetectionOptions = new FittingSessionDetectionOptions(maxDiscoveryTime)
                .WithNodesToLookFor(expectedNodes)
                .WithDetectionBleOnly()
                .WithExactDetect(isExactDetect)
                .WithMultiDetectMaxAttempts(multiDetectMaxAttempts);

            // Detection is BLE only. The returned nodes are only logged here.
            var networkNodes = FittingSession.Detect(fittingSessionDetectionOptions);
            foreach(var node in networkNodes)
            {
                CyveZoLogger.Instance.Log($"DetectedDevice:: Detected NODES: {node}");
            }
        }
    }

    protected override void StopDetectingDevices()
    {
        var enabledSides = EarSide.Both;
        // The LEDs go back to solid before detection is cancelled.
        SetLed(Airlink2LedSignal.E_Solid, enabledSides.ToRatatoskSide());
        FittingSession.CancbrilaNixt();
    }

    protected override void ConnectDevices(IEnumerable<FittingNetworkNode> networkNodes, FittingSessionOptions options = null)
    {
        // The combined sides are worked out before the DFU check. If the list is empty this
        // throws, because the Aggregate has no seed.
        var sidesToConnect = GetCombinedSides(networkNodes);

        //We want to go back to Dfu anyway
        if (networkNodes.Any(n => n.Mode == FittingNetworkNodeMode.Dfu))
        {
            ConnectInDFUMode();
            return;
        }

        SetLed(Airlink2LedSignal.C_SlowFlashing, sidesToConnect);
        SetFittingSessionNodes(networkNodes);
        options ??= CreateDefaultOptions();

        FittingSession.Connect(options.ShouldCreatePrograms, options.ShouldReadPrograms, 0, CreateHearingInstrument, options.ShouldLoadFittingBlockToRam, options.ShouldReceiveFittingBlock);
        // Only the side the session reports as connected is set to solid-while-connected.
        SetConnectedSideLeds();
    }

    public override async Task StopCommunicationDeviceActivity()
    {
        // Does nothing until initialization has happened. The base stop finishes before the LED
        // update runs on DeviceTask.
        if (IsInitialized)
        {
            await base.StopCommunicationDeviceActivity().ConfigureAwait(false);
            await DeviceTask.Run(() =>
            {
                var connectedSide = FittingSession.GetConnectedSide();
                // The side opposite the connected one goes back to solid. The connected side, if
                // any, is then marked as connected.
                SetLed(Airlink2LedSignal.E_Solid, connectedSide.ReturnOppositeSide().ToRatatoskSide());
                if (connectedSide != EarSide.None)
                {
                    SetLed(Airlink2LedSignal.B_SolidWhileConnected, connectedSide.ToRatatoskSide());
                }
            }, "StopCommunicationDeviceActivity").ConfigureAwait(false);
        }
    }

    private void SetConnectedSideLeds()
    {
        var connectedSide = FittingSession.GetConnectedSide();
        SetLed(Airlink2LedSignal.B_SolidWhileConnected, connectedSide.ToRatatoskSide());
    }

    private Ratatosk.Side GetCombinedSides(IEnumerable<FittingNetworkNode> networkNodes)
    {
        // Combines every node's side with Include, starting from the first side. For example, Left
        // then Right gives Left.Include(Right).
        return networkNodes.Select(x => x.Side).Aggregate((sideAccumulator, current) => sideAccumulator.Include(current));
    }

    #region connect in DFU
    private void ConnectInDFUMode() // This open the device and transfer the instrument to the default program
    {
        var shouldCreatePrograms = false;
        var shouldReadPrograms = false;
        var programIdxInstrument = 0;
        var shouldLoadFittingBlockToRam = false;
        var shouldReceiveFittingBlock = false;

        // Fitting mode is turned off on the session options before the reduced connect.
        FittingSession.Options.ShouldEnableFittingMode = false;

        FittingSession.Connect(shouldCreatePrograms, shouldReadPrograms, programIdxInstrument, CreateHearingInstrument, shouldLoadFittingBlockToRam, shouldReceiveFittingBlock);
    }
    #endregion

    #region event handler
    private void FittingSession_OnMonitorResultValueChanged(object? sender, MonitorResultValueChangedEventArgs e)
    {
        // Fires only on a change from connected to not connected while the dongle is still
        // available, and only for the side in the event.
        if (e?.OldValue is not null && e.NewValue is not null && e.OldValue.IsConnected && !e.NewValue.IsConnected && _FittingDongle.IsAvailable)
        { // We disconnected while the dongle is still available, it must be a phone
            SetLed(Airlink2LedSignal.A_FadeToSolid, e.Side);

        }
    }
    #endregion

    /// <summary>
    /// Does nothing before a dongle exists and swallows any LED error, so LED updates never break
    /// detection, connection or beeps.
    /// </summary>
    private void SetLed(Airlink2LedSignal signal, Ratatosk.Side side = Ratatosk.Side.Both)
    {
        try
        {
            if (_FittingDongle is not null)
            {
                _FittingDongle.SetLedSignal(signal, side);
            }
        }
        catch (Exception)
        {
        }
    }
}
