/*
 * Base class for talking to hearing instruments through one communication device. Subclasses
 * create the device and carry out detection, stopping and connecting. This base routes each public
 * operation through DeviceTask.Run with an operation name, and a side where one applies.
 * Initialize must finish before channels or the session's device exist. It creates the device,
 * then the left and right channels, then sets the device on the fitting session. Detect stores a
 * callback that OnHearingInstrumentDetected invokes for each discovered node. StopDetection
 * combines cancellation of initialization, stopping, and the pending tasks into one shared task.
 * Disposal releases both channels once.
 */
using DRANOZA.Fitting.DeviceAccess.Common;
using DRANOZA.Fitting.DeviceAccess.DeviceOperations;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.HiPro;
using CyveZo.Ratatosk.Fitting;
using CyveZo.Ratatosk.Product;
using System.Threading.Tasks;

namespace DRANOZA.Fitting.DeviceAccess;

internal abstract class DeviceCommunicator : IDeviceCommunicator, IAsyncDisposable
{
    public abstract string DeviceId { get; }

    public virtual bool IsRegistered => true;

    /// <summary>
    /// False when no communication device exists yet.
    /// </summary>
    public bool IsWireless => GetCommunicationDevice()?.IsWireless ?? false;

    protected IFittingSession? FittingSession { get; set; }
    protected Channel? LeftChannel { get; private set; }
    protected Channel? RightChannel { get; private set; }
    /// <summary>
    /// Set by Detect and cleared by StopDetection; null while detection is not active, so
    /// discovered nodes are then ignored.
    /// </summary>
    protected Func<FittingNetworkNode, Task>? DeviceDetectedAction { get; private set; }

    private bool _IsDisposed;
    /// <summary>
    /// The last combined stop task; while it is still running, StopDetection returns it instead of
    /// starting another.
    /// </summary>
    private Task _CompleteCancbrilaNixtionTask = Task.CompletedTask;
    /// <summary>
    /// Holds the most recent Detect run so that StopDetection also waits for it.
    /// </summary>
    private Task _DetectTask = Task.CompletedTask;

    public bool IsInitialized { get; protected set; }
    public Func<FittingNetworkNode, HearingInstrument>? CreateHearingInstrument { get; set; }
    public bool IsInitializing { get; protected set; }
    public bool IsOpen { get; protected set; }
    public bool IsDisposed => _IsDisposed;

    /// <summary>
    /// Only a call made while not initialized does work; other calls return a completed task. Order
    /// matters: the device must exist before CreateChannels, and both before the session gets its
    /// device. IsInitializing is true only during the device step, which lets StopDetection cancel
    /// it. If that step throws, Wait throws, IsInitializing stays true and IsInitialized stays
    /// false.
    /// </summary>
    public virtual Task Initialize(IFittingSession fittingSession)
    {
        var task = Task.CompletedTask;
        if (!IsInitialized)
        {
            FittingSession = fittingSession;
            task = DeviceTask.Run(() =>
                {
                    IsInitializing = true;
                    InitializeCommunicationDevice().Wait();
                    IsInitializing = false;
                    CreateChannels();
                    SetCommunicationDeviceOnFittingSession();
                    IsInitialized = true;
                    _IsDisposed = false;
                },
                nameof(Initialize)
            );
        }

        return task;
    }

    /// <summary>
    /// Each call replaces the stored callback and the tracked detection task.
    /// </summary>
    public Task Detect(
        Func<FittingNetworkNode, Task> deviceDetectedAction,
        IEnumerable<FittingNetworkNode>? expectedNodes,
        int? detectTimeout,
        bool isExactDetect,
        int? multiDetectMaxRetryCount
    )
    {
        DeviceDetectedAction = deviceDetectedAction;
        _DetectTask = DeviceTask.Run(
            () => DetectDevices(expectedNodes, detectTimeout, isExactDetect, multiDetectMaxRetryCount),
            nameof(Detect));
        return _DetectTask;
    }

    protected abstract Task InitializeCommunicationDevice();

    protected abstract void DetectDevices(
        IEnumerable<FittingNetworkNode>? expectedNodes,
        int? detectTimeout,
        bool isExactDetect,
        int? multiDetectMaxRetryCount
    );

    public Task StopDetection()
    {
        if (_CompleteCancbrilaNixtionTask.IsCompleted)
        {
            var beginTask = Task.CompletedTask;
            var stopDetectingTask = Task.CompletedTask;
            // Cancelling initialization is needed only while the device step is still running.
            if (IsInitializing)
            {
                beginTask = CancelInitializeCommunicationDevice();
            }

            if (IsInitialized)
            {
                // Detection is stopped only when some device task is still running; the callback
                // is cleared after the subclass stops.
                if (DeviceTask.CurrentTask?.IsCompleted == false)
                {
                    stopDetectingTask = Task.Run(() =>
                    {
                        StopDetectingDevices();
                        DeviceDetectedAction = null;
                    });
                }
            }

            // A faulted current device task is left out of the combined task, so that earlier
            // fault does not surface from StopDetection.
            _CompleteCancbrilaNixtionTask = DeviceTask.CurrentTask?.Status != TaskStatus.Faulted
                ? Task.WhenAll(beginTask, stopDetectingTask, _DetectTask, DeviceTask.CurrentTask!)
                : Task.WhenAll(beginTask, stopDetectingTask, _DetectTask);
        }

        return _CompleteCancbrilaNixtionTask;
    }

    protected abstract void StopDetectingDevices();

    protected abstract void ConnectDevices(
        IEnumerable<FittingNetworkNode> networkNodes,
        FittingSessionOptions? options = null
    );

    /// <summary>
    /// No-op by default; a subclass may override it.
    /// </summary>
    public virtual Task Beep(FittingNetworkNode node)
    {
        return Task.CompletedTask;
    }

    public Task Connect(IEnumerable<FittingNetworkNode> networkNodes, FittingSessionOptions? options = null)
    {
        return DeviceTask.Run(() => ConnectDevices(networkNodes, options), nameof(Connect));
    }

    /// <summary>
    /// Each side is booted only if it was requested and is connected; Side.Both boots left, then
    /// right.
    /// </summary>
    public virtual Task Boot(Side side)
    {
        return DeviceTask.Run(() =>
            {
                if (side.Includes(Side.Left) && IsConnected(Side.Left))
                {
                    GetChannelFor(Side.Left)?.Boot(GetBootType());
                }

                if (side.Includes(Side.Right) && IsConnected(Side.Right))
                {
                    GetChannelFor(Side.Right)?.Boot(GetBootType());
                }
            },
            nameof(Boot), side.ToEarSide());
    }

    protected virtual BootType GetBootType()
    {
        return BootType.Normal;
    }

    /// <summary>
    /// Both sides requested and connected: both are switched off and one Disconnect(Side.Both) is
    /// made. Otherwise only the first requested and connected side is handled, left before right.
    /// Example: Side.Both with only the right side connected skips the first two blocks and
    /// disconnects right. The one-sided paths also clear that side's node and instrument.
    /// </summary>
    public virtual Task Disconnect(Side side)
    {
        return DeviceTask.Run(() =>
            {
                if (side.Includes(Side.Left) && side.Includes(Side.Right) && IsConnected(Side.Left) &&
                    IsConnected(Side.Right))
                {
                    FittingSession!.LeftInstrument!.Mode = HearingInstrumentMode.Off;
                    FittingSession.RightInstrument!.Mode = HearingInstrumentMode.Off;
                    FittingSession.Disconnect(Side.Both, true);
                    return;
                }

                if (side.Includes(Side.Left) && IsConnected(Side.Left))
                {
                    FittingSession!.LeftInstrument!.Mode = HearingInstrumentMode.Off;
                    FittingSession.Disconnect(Side.Left, false);
                    FittingSession.LeftNode = null;
                    FittingSession.LeftInstrument = null;
                    return;
                }

                if (side.Includes(Side.Right) && IsConnected(Side.Right))
                {
                    FittingSession!.RightInstrument!.Mode = HearingInstrumentMode.Off;
                    FittingSession.Disconnect(Side.Right, false);
                    FittingSession.RightNode = null;
                    FittingSession.RightInstrument = null;
                }
            },
            nameof(Disconnect), side.ToEarSide());
    }

    private bool IsConnected(Side side)
    {
        // False while no fitting session is set.
        return side == Side.Left ? FittingSession?.IsLeftConnected ?? false : FittingSession?.IsRightConnected ?? false;
    }

    /// <summary>
    /// Accepts only Left or Right; Side.Both throws, and any other value returns the right channel.
    /// Null before Initialize.
    /// </summary>
    public Channel? GetChannelFor(Side side)
    {
        if (side == Side.Both)
        {
            throw new ArgumentException($"{side} must be monaural");
        }

        return side == Side.Left ? LeftChannel : RightChannel;
    }

    public virtual void BeginDataTransfer(Side side)
    {
    }

    public virtual void FinalizeDataTransfer(Side side)
    {
    }

    public virtual Task<bool> ShouldUpdateCommunicationDevice()
    {
        return Task.FromResult(false);
    }

    public virtual Task<bool> EnterTestMode()
    {
        return Task.FromResult(false);
    }

    public virtual void LeaveTestMode()
    {
    }

    /// <summary>
    /// Cancels the session's current operation; the returned task is already complete.
    /// </summary>
    public virtual Task StopCommunicationDeviceActivity()
    {
        FittingSession?.CancelCurrentOperation();
        return Task.CompletedTask;
    }

    public virtual Task CancelInitializeCommunicationDevice()
    {
        return Task.CompletedTask;
    }

    public FittingSessionOptions CreateDefaultOptions()
    {
        return new FittingSessionOptions
        {
            ShouldCreatePrograms = true,
            ShouldReadPrograms = false,
            ShouldLoadFittingBlockToRam = true,
            ShouldReceiveFittingBlock = true
        };
    }

    /// <summary>
    /// Without a communication device the channel properties are left unchanged.
    /// </summary>
    protected void CreateChannels()
    {
        var communicationDevice = GetCommunicationDevice();
        if (communicationDevice is not null)
        {
            LeftChannel = Channel.CreateChannel(GetCommunicationDevice(), Side.Left);
            RightChannel = Channel.CreateChannel(GetCommunicationDevice(), Side.Right);
        }
    }

    protected abstract CommunicationDevice? GetCommunicationDevice();

    protected void SetCommunicationDeviceOnFittingSession()
    {
        FittingSession!.CommunicationDevice = GetCommunicationDevice()!;
    }

    protected virtual void OnHearingInstrumentDetected(object sender,
        NetworkNodeDiscoveredEventArgs e)
    {
        // The callback's task is not awaited, so detection continues while the callback runs.
        DeviceDetectedAction?.Invoke(e.FittingNetworkNode).ConfigureAwait(false);
    }

    /// <summary>
    /// A side missing from the nodes, or a null sequence, leaves the session's existing node for
    /// that side in place.
    /// </summary>
    protected void SetFittingSessionNodes(IEnumerable<FittingNetworkNode>? networkNodes)
    {
        var leftNode = networkNodes?.FirstOrDefault(x => x.Side == Side.Left);
        if (leftNode != null)
        {
            FittingSession!.LeftNode = leftNode;
        }

        var rightNode = networkNodes?.FirstOrDefault(x => x.Side == Side.Right);
        if (rightNode != null)
        {
            FittingSession!.RightNode = rightNode;
        }
    }

    #region IDisposable
    /// <summary>
    /// Clears IsInitialized after the channels are released and suppresses the finalizer, which
    /// would repeat the same work.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await DisposeAsyncCore();

        IsInitialized = false;

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Guarded by _IsDisposed so the channels are disposed once. Initialize resets the flag when it
    /// runs again.
    /// </summary>
    protected virtual async ValueTask DisposeAsyncCore()
    {
        if (!_IsDisposed)
        {
            await Task.Run(() =>
            {
                LeftChannel?.Dispose();
                RightChannel?.Dispose();
            });
            _IsDisposed = true;
        }
    }

    public virtual Task<Version?> GetVersion() => Task.FromResult<Version?>(new Version());

    /// <summary>
    /// Runs the same core synchronously; it does not run after DisposeAsync, which suppressed
    /// finalization.
    /// </summary>
    ~DeviceCommunicator()
    {
        DisposeAsyncCore().GetAwaiter().GetResult();
    }

    #endregion IDisposable
}
