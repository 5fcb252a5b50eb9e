/*
 * Opens a HiPro communication device through the Ratatosk library and sends its node-discovery
 * events through a tracking handler, then runs detection and connection through the inherited
 * FittingSession. Each detection round clears a list of ManualResetEvents and calls Detect. If
 * Detect throws, each side is probed directly instead. After either path, the call blocks until
 * every discovery callback that started in the round has finished. StopDetectingDevices sets all
 * pending events, so a detect that is waiting returns. A connect that fails while any target node
 * is in DFU mode is retried with fitting mode and all program and fitting-block steps turned off.
 */
using CyveZo.Fuse2.DeviceAccessLayer.Common;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;

namespace CyveZo.Fuse2.DeviceAccessLayer;

internal class HiProCommunicator : DeviceCommunicator
{
    /// <summary>
    /// Set during initialization and returned by GetCommunicationDevice.
    /// </summary>
    private Ratatosk.Communication.Hipro? _HiPro = null;
    /// <summary>
    /// Holds one event per discovery callback in the current round. Every access except the Count
    /// check is made under a lock on the list itself.
    /// </summary>
    private List<ManualResetEvent> _DeviceDetectedActionsCompleted = new List<ManualResetEvent>();

    protected override Task InitializeCommunicationDevice()
    {
        // Any exception from creation, subscription or Open is swallowed and only reported through
        // IsOpen being false.
        try
        {
            CommunicationDeviceId comdevId = new CommunicationDeviceId("Hipro:0");

            _HiPro = Ratatosk.Communication.CommunicationDevice.CreateDevice(comdevId) as Ratatosk.Communication.Hipro;

            _HiPro.NetworkNodeDiscoveredHandler += new EventHandler<NetworkNodeDiscoveredEventArgs>(OnHearingInstrumentDetected);

            _HiPro.Open();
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
            // Clearing first means the wait in the finally block only covers callbacks from this
            // round.
            lock (_DeviceDetectedActionsCompleted) _DeviceDetectedActionsCompleted.Clear();
            FittingSession?.Detect(expectedNodes);
        }
        catch
        {
            // Nodes found by the per-side probe go to DeviceDetectedAction directly, not through
            // the discovery event.
            TryHackyDetection();
        }
        finally
        {
            if (_DeviceDetectedActionsCompleted.Count > 0)
            {
                ManualResetEvent[] pending;
                // The handler adds events under the lock, so the events are copied under the lock
                // and the wait runs on that copy.
                lock (_DeviceDetectedActionsCompleted) pending = _DeviceDetectedActionsCompleted.ToArray();
                // Each event is set either when its handler finishes or by StopDetectingDevices,
                // so both of those release this wait.
                WaitHandle.WaitAll(pending);
            }
        }
    }

    protected override void StopDetectingDevices()
    {
        FittingSession?.CancbrilaNixt();
        // Setting every tracked event releases a DetectDevices call that is blocked in its finally
        // block.
        lock (_DeviceDetectedActionsCompleted) _DeviceDetectedActionsCompleted.ForEach(e => e.Set());
    }

    protected override void ConnectDevices(IEnumerable<FittingNetworkNode> networkNodes, FittingSessionOptions options = null)
    {
        SetFittingSessionNodes(networkNodes);

        try
        {
            // A null options argument falls back to the defaults. The program index passed is
            // always 0.
            options ??= CreateDefaultOptions();
            FittingSession.Connect(options.ShouldCreatePrograms, options.ShouldReadPrograms, 0, CreateHearingInstrument, options.ShouldLoadFittingBlockToRam, options.ShouldReceiveFittingBlock);
        }
        catch (Exception)
        {
            // The fallback only runs when at least one node is in DFU mode. Otherwise, throw
            // rethrows the original exception with its stack intact.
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
        return _HiPro;
    }

    private void ConnectInDFUMode() // This open the device and transfer the instrument to the default program
    {
        var shouldCreatePrograms = false;
        var shouldReadPrograms = false;
        var programIdxInstrument = 0;

        bool shouldLoadFittingBlockToRam = false;
        bool shouldReceiveFittingBlock = false;

        // Sets fitting mode off on the session's options object before the reduced connect uses
        // it.
        FittingSession.Options.ShouldEnableFittingMode = false;

        FittingSession.Connect(shouldCreatePrograms, shouldReadPrograms, programIdxInstrument, CreateHearingInstrument, shouldLoadFittingBlockToRam, shouldReceiveFittingBlock);
    }

    public override string GetCommunicationDeviceName()
    {
        return "Hipro:0";
    }
    protected override void OnHearingInstrumentDetected(object? sender, NetworkNodeDiscoveredEventArgs e)
    {
        // The event starts unset and is registered before the base handler runs, so a waiting
        // detect also covers callbacks that are still running. The finally block sets it even if
        // the base handler throws.
        var mre = new ManualResetEvent(false);
        lock (_DeviceDetectedActionsCompleted) _DeviceDetectedActionsCompleted.Add(mre);
        try
        {
            base.OnHearingInstrumentDetected(sender, e);
        }
        finally
        {
            mre.Set();
        }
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
    /// Probes Left and then Right separately, so either side can report a node without the other.
    /// </summary>
    private void TryHackyDetection()
    {
        TryHackyDetection(Ratatosk.Side.Left);
        TryHackyDetection(Ratatosk.Side.Right);
    }
}
