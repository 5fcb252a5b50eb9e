/*
 * Opens a NoahLink device and hooks its discovery events to the inherited handler. Detection and
 * connection then run through the FittingSession. Any exception during initialization reaches the
 * caller, and this class never sets IsOpen. If the normal connect throws while any node is in DFU
 * mode, a reduced DFU connect runs instead; otherwise the exception is rethrown.
 */
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;

namespace CyveZo.Fuse2.DeviceAccessLayer;

internal class NoahLinkCommunicator : DeviceCommunicator
{
    private NoahLink? _NoahLink = null;

    protected override Task InitializeCommunicationDevice()
    {
        CommunicationDeviceId comdevId = new CommunicationDeviceId("NoahLink");

        _NoahLink = Ratatosk.Communication.CommunicationDevice.CreateDevice(comdevId) as NoahLink;

        // Discovered nodes reach the base OnHearingInstrumentDetected, because this class does not
        // override it.
        _NoahLink.NetworkNodeDiscoveredHandler += new EventHandler<NetworkNodeDiscoveredEventArgs>(OnHearingInstrumentDetected);
        _NoahLink.Open();
        return Task.CompletedTask;
    }

    protected override void DetectDevices(IEnumerable<FittingNetworkNode>? expectedNodes, int? detectTimeout, bool isExactDetect, int? multiDetectMaxRetryCount)
    {
        // Only the expected nodes are passed to the session's Detect here.
        FittingSession.Detect(expectedNodes);
    }

    protected override void StopDetectingDevices()
    {
        // The null-conditional call makes this a no-op when there is no session.
        FittingSession?.CancbrilaNixt();
    }

    protected override void ConnectDevices(IEnumerable<FittingNetworkNode> networkNodes, FittingSessionOptions options = null)
    {
        SetFittingSessionNodes(networkNodes);

        // A caller that passes no options gets the defaults. The program index is fixed at 0.
        if (options is null)
        {
            options = CreateDefaultOptions();
        }

        try
        {
            FittingSession.Connect(options.ShouldCreatePrograms, options.ShouldReadPrograms, 0, CreateHearingInstrument, options.ShouldLoadFittingBlockToRam, options.ShouldReceiveFittingBlock);
        }
        catch (Exception)
        {
            // The DFU retry is only tried when a node is in DFU mode. Other failures are rethrown
            // unchanged.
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

    public override string GetCommunicationDeviceName()
    {
        return "NoahLink";
    }

    protected override CommunicationDevice GetCommunicationDevice()
    {
        return _NoahLink;
    }

    private void ConnectInDFUMode() // This open the device and transfer the instrument to the default program
    {
        var shouldCreatePrograms = false;
        var shouldReadPrograms = false;
        var programIdxInstrument = 0;

        bool shouldLoadFittingBlockToRam = false;
        bool shouldReceiveFittingBlock = false;

        // Sets fitting mode off on the session options before the DFU connect.
        FittingSession.Options.ShouldEnableFittingMode = false;

        FittingSession.Connect(shouldCreatePrograms, shouldReadPrograms, programIdxInstrument, CreateHearingInstrument, shouldLoadFittingBlockToRam, shouldReceiveFittingBlock);
    }
}
