/*
 * Opens a SpeedLink device and routes its node-discovery events through a handler that registers a
 * ManualResetEvent for each callback. Detection clears those events and calls Detect. If Detect
 * throws, the left and right sides are probed separately instead. Afterwards, detection blocks
 * until every registered callback has set its event. StopDetectingDevices sets all events, which
 * releases that wait. Connection uses the caller's options or the defaults. If it fails while a
 * node is in DFU mode, a reduced connect with fitting mode turned off runs instead.
 */
using CyveZo.Fuse2.DeviceAccessLayer.Common;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;
using CyveZo.Ratatosk;

namespace CyveZo.Fuse2.DeviceAccessLayer;

internal class SpeedlinkCommunicator : DeviceCommunicator
{
    private SpeedLink? _SpeedLink = null;
    /// <summary>
    /// Holds one event per discovery callback in the current detection round. The handler,
    /// DetectDevices and StopDetectingDevices all change or read it.
    /// </summary>
    private List<ManualResetEvent> _DeviceDetectedActionsCompleted = new List<ManualResetEvent>();

    protected override Task InitializeCommunicationDevice()
    {
        // Any failure while creating, subscribing or opening is swallowed, and IsOpen is left
        // false.
        try
        {
            CommunicationDeviceId comdevId = new CommunicationDeviceId("SpeedLink:0");

            _SpeedLink = Ratatosk.Communication.CommunicationDevice.CreateDevice(comdevId) as SpeedLink;

            _SpeedLink.NetworkNodeDiscoveredHandler += new EventHandler<NetworkNodeDiscoveredEventArgs>(OnHearingInstrumentDetected);

            _SpeedLink.Open();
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
        try
        {
            // Clearing first limits the wait below to callbacks from this round.
            _DeviceDetectedActionsCompleted.Clear();
            FittingSession?.Detect(expectedNodes);
        }
        catch
        {
            // A node the probe finds goes to DeviceDetectedAction, not through the discovery
            // handler.
            TryHackyDetection();
        }
        finally
        {
            if (_DeviceDetectedActionsCompleted.Count > 0)
            {
                // Blocks until each event registered in this round has been set, either by its
                // handler finishing or by StopDetectingDevices.
                WaitHandle.WaitAll(_DeviceDetectedActionsCompleted.ToArray());
            }
        }
    }

    protected override void StopDetectingDevices()
    {
        FittingSession?.CancbrilaNixt();
        // Releases a DetectDevices call that is waiting on its callbacks.
        _DeviceDetectedActionsCompleted.ForEach(e => e.Set());
    }

    protected override void ConnectDevices(IEnumerable<FittingNetworkNode> networkNodes, FittingSessionOptions options = null)
    {
        SetFittingSessionNodes(networkNodes);
        bool shouldCreatePrograms = true;
        bool shouldReadPrograms = false;
        bool shouldLoadFittingBlockToRam = true;
        bool shouldReceiveFittingBlock = true;

        try
        {
            // A null options argument falls back to the defaults, and the program index is always
            // 0.
            options ??= CreateDefaultOptions();
            FittingSession.Connect(options.ShouldCreatePrograms, options.ShouldReadPrograms, 0, CreateHearingInstrument, options.ShouldLoadFittingBlockToRam, options.ShouldReceiveFittingBlock);
        }
        catch
        {
            // The reduced connect is tried only when at least one node is in DFU mode. Other
            // exceptions are rethrown unchanged.
            if (networkNodes.Any(x => x.Mode == FittingNetworkNodeMode.Dfu))
            {
                ConnectInDFUMode();
            }
            else
            {
                throw;
            }
        }
    }

    protected override CommunicationDevice GetCommunicationDevice()
    {
        return _SpeedLink;
    }

    protected override void OnHearingInstrumentDetected(object? sender, NetworkNodeDiscoveredEventArgs e)
    {
        // Registered unset before the base handler runs, and set in the finally block even if that
        // handler throws, so the wait in detection cannot hang on a failed callback.
        var mre = new ManualResetEvent(false);
        _DeviceDetectedActionsCompleted.Add(mre);
        try
        {
            base.OnHearingInstrumentDetected(sender, e);
        }
        finally
        {
            mre.Set();
        }
    }

    public override string GetCommunicationDeviceName()
    {
        return "SpeedLink:0";
    }

    private void TryHackyDetection(Ratatosk.Side side)
    {
        var channel = GetChannelFor(side);
        var node = HackyDetectionHelper.DetectNodeFor(channel);
        if (node != null)
        {
            DeviceDetectedAction?.Invoke(node);
        }
    }

    /// <summary>
    /// Left is probed before Right, and each side reports its node on its own.
    /// </summary>
    private void TryHackyDetection()
    {
        TryHackyDetection(Ratatosk.Side.Left);
        TryHackyDetection(Ratatosk.Side.Right);
    }

    private void ConnectInDFUMode() // This open the device and transfer the instrument to the default program
    {
        var shouldCreatePrograms = false;
        var shouldReadPrograms = false;
        var programIdxInstrument = 0;

        bool shouldLoadFittingBlockToRam = false;
        bool shouldReceiveFittingBlock = false;

        // Fitting mode is turned off on the session options before the reduced connect.
        FittingSession.Options.ShouldEnableFittingMode = false;

        FittingSession.Connect(shouldCreatePrograms, shouldReadPrograms, programIdxInstrument, CreateHearingInstrument, shouldLoadFittingBlockToRam, shouldReceiveFittingBlock);
    }
}
