using DRANOZA.Fitting.DeviceAccess.Common;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.FittingDongleDriver.Helpers;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Ratatosk.Fitting;

namespace DRANOZA.Fitting.DeviceAccess;

[SuppressMessage("Reliability", "CA2007:Consider calling ConfigureAwait on the awaited task", Justification = "<Afventende>")]
internal abstract class WeblinkCommunicator : DeviceCommunicator
{
    private const int _CancelOperationTimeoutInSeconds = 10;

    protected abstract Task RegisterRemoteChannel();
    protected abstract Task UnregisterRemoteChannel();

    internal RemoteChannelStub RemoteChannel { get; }
    internal CommunicationDevice WebLink { get; private set; } 

    public event EventHandler<DataReceivedEventArgs>? DeviceDataReceived;
    public bool IsDataReceivedEventSubscribed { get; set; }

    public override string DeviceId => "WebLink:0";

    private readonly Version _FIPSVersion2_19 = new(2, 19);

    public WeblinkCommunicator()
    {
        RemoteChannel = new RemoteChannelStub();
        RemoteChannel.DeviceDataReceived += OnDeviceDataReceived;
        IsDataReceivedEventSubscribed = false;
    }

    public async Task<RemoteChannelStatus> SendDeviceData(string data)
    {
        var deviceResult = RemoteChannelStatus.NotSet;

        if (Enum.TryParse<WeblinkStatus>(data, out var result))
        {
            switch (result)
            {
                case WeblinkStatus.RatatoskInitialize:

                    deviceResult = await PrivateRegisterRemoteChannel().ConfigureAwait(false);

                    break;
                case WeblinkStatus.RatatoskDispose:
                case WeblinkStatus.RefError:
                    await PrivateUnregisterRemoteChannel();

                    if(result == WeblinkStatus.RatatoskDispose)
                    {
                        deviceResult = RemoteChannelStatus.RemoteChannelDisposed;
                    }
                    break;
                case WeblinkStatus.Reset:
                    deviceResult = RemoteChannelStatus.Reset;

                    break;
            }
        }
        else
        {
            // communication with the gnFittingSupport project

            RemoteChannel?.InvokeDataReceived(data);
        }

        return deviceResult;
    }

	public override Task<bool> ShouldUpdateCommunicationDevice() => Task.Run(() =>
	{
		var shouldUpdate = false;

		var fittingDongleDeviceId = Channel.AvailableDevices["FittingDongle:0"];

		var currentFippVersion = FittingDongleDataHelper.GetFittingDongleVersion(fittingDongleDeviceId);

		shouldUpdate = currentFippVersion != null && currentFippVersion < _FIPSVersion2_19;

		return shouldUpdate;
	});

	protected override BootType GetBootType() => BootType.CoyoteAppBoot;

    protected override void ConnectDevices(IEnumerable<FittingNetworkNode> networkNodes, FittingSessionOptions? options = null)
    {
        SetFittingSessionNodes(networkNodes);

        options = options ?? CreateDefaultOptions();

        FittingSession?.Connect(
            shouldCreatePrograms: options.ShouldCreatePrograms,
            shouldReadPrograms: options.ShouldReadPrograms,
            v: 60000,
            createHearingInstrument: CreateHearingInstrument,
            shouldLoadFittingBlockToRam: options.ShouldLoadFittingBlockToRam,
            shouldReceiveFittingBlock: options.ShouldReceiveFittingBlock);
    }

    protected override void DetectDevices(IEnumerable<FittingNetworkNode> expectedNodes, int? detectTimeout, bool isExactDetect, int? multiDetectMaxRetryCount)
    {
        try
        {
            if (WebLink is not null)
            {
                if (FittingSession?.CommunicationDevice is not null)
                {
                    FittingSession.CommunicationDevice.NetworkNodeDiscoveredHandler -= OnHearingInstrumentDetected;
                    FittingSession.CommunicationDevice.NetworkNodeDiscoveredHandler += OnHearingInstrumentDetected;

                    FittingSession?.Detect(expectedNodes);
                }
            }
        }
        catch (Exception)
        {
#if DEBUG
            throw;
#endif
        }
    }

    protected override CommunicationDevice? GetCommunicationDevice() => WebLink;

    protected override Task InitializeCommunicationDevice()
    {
        try
        {
            // Initialize
            var weblinkId = new CommunicationDeviceId("WebLink:0");
            WebLink = CommunicationDevice.CreateDevice(weblinkId);
            WebLink.NetworkNodeDiscoveredHandler += OnHearingInstrumentDetected;

            IsOpen = true;
        }
        catch (Exception)
        {
            IsOpen = false;
        }

        return Task.CompletedTask;
    }

    protected override void StopDetectingDevices() => FittingSession?.CancbrilaNixt();

    public override Task StopCommunicationDeviceActivity()
    {
        FittingSession?.CancelCurrentOperation(_CancelOperationTimeoutInSeconds * 1000);

        return Task.CompletedTask;
    }

    protected override async ValueTask DisposeAsyncCore()
    {
        await base.DisposeAsyncCore();

        await PrivateUnregisterRemoteChannel();
    }

    private async Task<RemoteChannelStatus> PrivateRegisterRemoteChannel()
    {
        var result = RemoteChannelStatus.NotSet;       
        if (WebLink is not null)
        {
            WebLink.NetworkNodeDiscoveredHandler -= OnHearingInstrumentDetected;
            WebLink.NetworkNodeDiscoveredHandler += OnHearingInstrumentDetected;
        }
        RemoteChannel.DeviceDataReceived -= OnDeviceDataReceived;
        RemoteChannel.DeviceDataReceived += OnDeviceDataReceived;
        try
        {
            await Task.Delay(500).ConfigureAwait(false);
            await RegisterRemoteChannel();
            Channel.RefreshAvailableDevices(); // detecting available communication devices needs to be after unregistering the remote channel before this register. 
                                               // Otherwise, the remote channel will be listed twice in the list of available devices
            result = RemoteChannelStatus.Initialized;
        }
        catch (Exception)
        {
            result = RemoteChannelStatus.RatatoskMismatch;
        }

        return result;
    }

    private Task PrivateUnregisterRemoteChannel()
    {
        if (WebLink is not null)
        {
            // communication device subscription
            WebLink.NetworkNodeDiscoveredHandler -= OnHearingInstrumentDetected;
        }

        // remote channel subscription
        RemoteChannel.DeviceDataReceived -= OnDeviceDataReceived;

        return UnregisterRemoteChannel();
    }

    private void OnDeviceDataReceived(object? sender, DataReceivedEventArgs e)
    {
        DeviceDataReceived?.Invoke(this, e);
    }
}
