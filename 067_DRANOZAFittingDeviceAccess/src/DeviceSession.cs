/*
 * Wraps a Ratatosk fitting session and a replaceable device communicator into the one session
 * object the rest of the fitting code uses. Most public calls forward to DeviceCommunicator and
 * fall back to a completed task or a neutral default when none is set, while reconfiguration,
 * synchronization and node queries go straight to FittingSession. The communication device
 * monitor's events drive a background swap. Unplugging the device in use cancels the current
 * operation and disposes the communicator, and plugging the same id back in rebuilds and
 * initializes it. InitializeCommunicationDevice only acts after SetCommunicationDevice has chosen
 * a communicator.
 */
using System.Diagnostics.CodeAnalysis;
using DRANOZA.Fitting.DeviceAccess.Common;
using DRANOZA.Fitting.DeviceAccess.DeviceCommunicators;
using DRANOZA.Fitting.DeviceAccess.DeviceOperations;
using Microsoft.Extensions.Logging;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Fitting.DeviceAccess;

/// <summary>
/// The DeviceSession is responsible for the communication with the hearing instrument.
/// It wraps the Ratatosk FittingSession and handles the operations.
/// In the DRANOZA fitting context this is the class that should be used.
/// </summary>
[SuppressMessage("CodeQuality", "IDE0079:Remove unnecessary suppression", Justification = "<Pending>")]
[SuppressMessage("Reliability", "CA2007:Consider calling ConfigureAwait on the awaited task", Justification = "<Pending>")]
internal class DeviceSession : IDeviceSession
{		
	/// <summary>
	/// Task of the latest removal handler. It starts completed so that Detect and the added handler
	/// can await it before any removal has happened.
	/// </summary>
	private Task _CommunicationDeviceRemoved = Task.CompletedTask;
	/// <summary>
	/// Task of the latest added handler, which Detect awaits so that detection never starts while a
	/// communicator is being rebuilt.
	/// </summary>
	private Task _CommunicationDeviceAdded = Task.CompletedTask;

	private ILogger<DeviceSession> _Logger;
    public event Action<string, bool>? CommunicationDeviceRemoved;
    public event Action<string>? CommunicationDeviceAdded;
    public event Action<EarSide, FittingSessionMonitorResultValue>? FittingSessionMonitorResultChanged;

    public IFittingSession FittingSession { get; }
    public IDeviceCommunicator? DeviceCommunicator { get; set; }

    public ICommunicationDeviceMonitor CommunicationDevicesMonitor { get; }

	public DeviceSession(IFittingSession fittingSession, ICommunicationDeviceMonitor communicationDeviceMonitor, ILogger<DeviceSession> logger)
    {
        // Initialize the session fields
        CommunicationDevicesMonitor = communicationDeviceMonitor;
        FittingSession = fittingSession;

		_Logger = logger;

		// We need to initialize this for the operation to remain cancellable if a communication device was unplugged or replugged
		DeviceTask.Initialize(FittingSession);

		// subscription for detecting if communication device is disconnected or reconnected
		CommunicationDevicesMonitor.CommunicationDeviceRemoved += OnCommunicationDeviceRemoved;
		CommunicationDevicesMonitor.CommunicationDeviceAdded += OnCommunicationDeviceAdded;
    }

	private void OnCommunicationDeviceRemoved(string communicationDeviceName)
	{
		// The work runs on the thread pool so that cancelling and disposing does not block the
		// monitor's event thread. The task is stored so that later calls can wait for it.
		_CommunicationDeviceRemoved = Task.Run(async () =>
		{
			// Only the communicator in use is torn down. Removing any other device just raises
			// CommunicationDeviceRemoved, always with false as the second argument.
			if (DeviceCommunicator?.DeviceId == communicationDeviceName)
			{
				// The running operation and DeviceTask are told to stop before the communicator is
				// disposed, so work in flight is cancelled rather than left using a disposed
				// communicator.
				FittingSession.CancelCurrentOperation();
				DeviceTask.IsCancelRequested = true;

				await DeviceCommunicator.DisposeAsync().AsTask();
			}

			CommunicationDeviceRemoved?.Invoke(communicationDeviceName, false);
		});
	}

	private async void OnCommunicationDeviceAdded(string communicationDeviceName)
	{
		// Waiting for the pending removal keeps a quick unplug and replug in order, so the
		// replacement is built only after the old communicator has been disposed.
		await _CommunicationDeviceRemoved;

		_CommunicationDeviceAdded = Task.Run(async () =>
		{
			// A communicator is rebuilt only if it was disposed, as after a removal, and has the
			// same id. For example, if "FittingDongle:0" is unplugged and replugged, a new
			// communicator is created and initialized against the same FittingSession. Adding any
			// other device only raises the event.
			if ((DeviceCommunicator?.IsDisposed ?? false) && DeviceCommunicator.DeviceId == communicationDeviceName)
			{
				DeviceCommunicator = CreateDeviceCommunicator(communicationDeviceName);
				await DeviceCommunicator.Initialize(FittingSession);
			}

			CommunicationDeviceAdded?.Invoke(communicationDeviceName);
		});
	}

    public Task StopDetection()
    {
        // With no communicator there is nothing to stop, so a completed task is returned.
        return DeviceCommunicator?.StopDetection() ?? Task.CompletedTask;
	}


    public async Task Detect(Func<FittingNetworkNode, Task> deviceDetectedAction, DetectionOptions options)
    {
		// Need to wait in case the communication device was disconnected or reconnected
		await _CommunicationDeviceRemoved;
        await _CommunicationDeviceAdded;

		// Detection silently does nothing when no communicator is set or the monitor reports its
		// device as absent.
		if (DeviceCommunicator is not null && IsCommunicationDeviceConnected())
        {
            // Cancelling the caller's token stops detection on the communicator and blocks until
            // that stop completes.
            options.CancellationToken.Register(() => DeviceCommunicator.StopDetection().Wait());

            _Logger.LogInformation("Detecting devices");
            
            await DeviceCommunicator.Detect(deviceDetectedAction, options.ExpectedNodes, options.DetectTimeout, options.ExactDetect, options.MultiDetectMaxRetryCount)
                .ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The forwarding members here and below return a completed task when no communicator has been
    /// set.
    /// </summary>
    public Task Beep(FittingNetworkNode node) => DeviceCommunicator?.Beep(node) ?? Task.CompletedTask;

    public Task Connect(IEnumerable<FittingNetworkNode> detectedDevices, FittingSessionOptions? options = null) 
        => DeviceCommunicator?.Connect(detectedDevices, options) ?? Task.CompletedTask;

    /// <summary>
    /// EarSide is converted to the Ratatosk side type before it reaches the communicator.
    /// </summary>
    internal Task Boot(EarSide side) => DeviceCommunicator?.Boot(side.ToRatatoskSide()) ?? Task.CompletedTask;
    public Task Disconnect(EarSide side) => DeviceCommunicator?.Disconnect(side.ToRatatoskSide()) ?? Task.CompletedTask;
    public void Reconfigure(ReconfigurationValues reconfiguration, Side side) => FittingSession.Reconfigure(reconfiguration, side);
    public void Synchronize(SynchronizationType synchronizationType) => FittingSession.Synchronize(synchronizationType);

    public void SetCommunicationDevice(string communicationDeviceName)
    {
        // Passing the current device id again keeps the existing communicator and its state. Only
        // a different id replaces it, and the new one is not initialized here.
        if (IsNotCurrentCommunicationDevice(communicationDeviceName))
        {
            DeviceCommunicator = CreateDeviceCommunicator(communicationDeviceName);
        }
    }

    /// <summary>
    /// Virtual, so that a derived session can supply the communicator instead of the factory lookup
    /// by name.
    /// </summary>
    internal virtual DeviceCommunicator CreateDeviceCommunicator(string communicationDeviceName)
    {
        return DeviceCommunicatorFactory.GetDeviceCommunicator(communicationDeviceName);
    }

    public bool IsCommunicationDeviceConnected(string communicationDeviceName)
    {
        // The WebLink id is reported as connected without asking the monitor.
        if(communicationDeviceName == "WebLink:0")
        {
            return true;
        }

        return CommunicationDevicesMonitor.IsCommunicationDeviceConnected(communicationDeviceName);
    }

    /// <summary>
    /// Teardown order: the handlers are detached first so no removal or addition swap can start
    /// during disposal, and then the monitor, communicator, fitting session and DeviceTask are
    /// released.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
		// communication device monitor
		CommunicationDevicesMonitor.CommunicationDeviceRemoved -= OnCommunicationDeviceRemoved;
		CommunicationDevicesMonitor.CommunicationDeviceAdded -= OnCommunicationDeviceAdded;

		CommunicationDevicesMonitor?.Dispose();

		// device communicator
		if (DeviceCommunicator is not null)
        {
            await DeviceCommunicator.DisposeAsync();
        }

        // fitting session
        FittingSession?.Dispose();

        // device task
        await DeviceTask.CleanUp();

        GC.SuppressFinalize(this);
    }

    private bool IsNotCurrentCommunicationDevice(string communicationDeviceName)
    {
        return DeviceCommunicator?.DeviceId != communicationDeviceName;
    }

    public async Task InitializeCommunicationDevice()
    {
        // Initialization is skipped when no communicator has been chosen or its device is not
        // currently connected.
        if (DeviceCommunicator is not null && IsCommunicationDeviceConnected(DeviceCommunicator.DeviceId))
        {
            await DeviceCommunicator.Initialize(FittingSession).ConfigureAwait(false);
        }
    }

    public Task Initialize() => CommunicationDevicesMonitor.Initialize();

    /// <summary>
    /// This only detaches the swap handlers. Nothing is disposed, and after this call plugging or
    /// unplugging devices no longer replaces the communicator.
    /// </summary>
    public void StopMonitoring()
    {
        // communication device monitor
        CommunicationDevicesMonitor.CommunicationDeviceRemoved -= OnCommunicationDeviceRemoved;
        CommunicationDevicesMonitor.CommunicationDeviceAdded -= OnCommunicationDeviceAdded;
    }

    public Task<Version?> GetCommunicationDeviceVersion() => DeviceCommunicator?.GetVersion() ?? Task.FromResult<Version?>(null);

    public string? GetCurrentCommunicationDeviceId() => DeviceCommunicator?.DeviceId;

    public bool IsCommunicationDeviceConnected() => IsCommunicationDeviceConnected(DeviceCommunicator?.DeviceId);
    
    public Task<bool> ShouldUpdateCommunicationDevice() => DeviceCommunicator?.ShouldUpdateCommunicationDevice() ?? Task.FromResult(false);

    /// <summary>
    /// A side is included only when its node is set and connected, so the result can hold zero, one
    /// or two nodes. Clones are returned rather than the session's own node objects.
    /// </summary>
    public List<FittingNetworkNode> GetConnectedNodes()
    {
        var list = new List<FittingNetworkNode>();

        if (FittingSession.LeftNode is not null && FittingSession.IsLeftConnected)
        {
            list.Add(FittingSession.LeftNode!.Clone());
        }

        if (FittingSession.RightNode is not null && FittingSession.IsRightConnected)
        {
            list.Add(FittingSession.RightNode!.Clone());
        }

        return list;
    }

    /// <summary>
    /// Nodes are matched by serial number. Right is checked last, so if both session nodes share
    /// the serial the result is Right, and a null node gives None.
    /// </summary>
    public EarSide GetNodeSide(FittingNetworkNode node)
    {
        var earSide = EarSide.None;

        if (node is not null && FittingSession is not null)
        {
            if (FittingSession.LeftNode?.SerialNumber == node.SerialNumber)
            {
                earSide = EarSide.Left;
            }

            if (FittingSession.RightNode?.SerialNumber == node.SerialNumber)
            {
                earSide = EarSide.Right;
            }
        }

        return earSide;
    }

    /// <summary>
    /// Get peer ID
    /// </summary>
    public virtual string GetPeerId()
    {
        return string.Empty;
    }

    /// <summary>
    /// Get Peer Info
    /// </summary>
    public virtual (string legacyID, bool deviceIDFound) GetPeerInfo()
    {
        return (default, false);
    }

    /// <summary>
    /// With no communicator the session reports itself as registered.
    /// </summary>
    public bool IsCommunicationDeviceRegistered() => DeviceCommunicator?.IsRegistered ?? true;
    
    public void StartConnectionMonitoring()
    {
        FittingSession.OnMonitorResultValueChanged += FittingSession_OnMonitorResultValueChanged;
    }

    public void StopConnectionMonitoring()
    {
        FittingSession.OnMonitorResultValueChanged -= FittingSession_OnMonitorResultValueChanged;
    }

    private void FittingSession_OnMonitorResultValueChanged(object? sender, MonitorResultValueChangedEventArgs e)
    {
        // The Ratatosk side in the event args is translated to EarSide before the session's own
        // event is raised.
        FittingSessionMonitorResultChanged?.Invoke(e.Side.ToEarSide(), e.NewValue);
    }
}
