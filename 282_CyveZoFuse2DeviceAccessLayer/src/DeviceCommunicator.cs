/*
 * Base for communicators that drive one kind of communication device through a Ratatosk
 * FittingSession. Subclasses supply device start-up, detection, stopping, connection and the
 * device itself. This class queues the public operations through DeviceTask and keeps the per-side
 * channels and the lifecycle flags. Initialize must finish before detection or connection, because
 * it creates the channels and puts the device on the session. StopDetection combines stopping a
 * pending initialize, stopping a running detection and the current DeviceTask work into one task,
 * which later calls reuse until it completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;
using CyveZo.Ratatosk.Product;
using EarSide = CyveZo.XPlatform.Common.EarSide;
using EarSideExtensions = CyveZo.Fuse2.DeviceAccessLayer.EarSideExtensions;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    internal abstract class DeviceCommunicator : IDisposable
    {
        #region -- fields & properties --

        private bool _IsDisposed;

        /// <summary>
        /// Starts completed so the first StopDetection builds a new stop task; while that task is
        /// pending, further calls return it unchanged.
        /// </summary>
        private Task _CompleteCancbrilaNixtionTask = Task.CompletedTask;

        protected FittingSession FittingSession { get; set; }

        protected Channel LeftChannel { get; set; }

        protected Channel RightChannel { get; set; }
        
        /// <summary>
        /// Set by Detect and cleared when detection is stopped; OnHearingInstrumentDetected
        /// forwards each found node to it.
        /// </summary>
        protected Action<FittingNetworkNode> DeviceDetectedAction { get; private set; }

        public bool IsInitialized { get; protected set; }

        public Func<FittingNetworkNode, HearingInstrument> CreateHearingInstrument { get; set; }

        public bool IsInitializing { get; protected set; }

        public bool IsOpen { get; protected set; }

        public bool IsWireless
        {
            // False when no device is available.
            get { return GetCommunicationDevice()?.IsWireless ?? false; }
        }

        #endregion
        
        #region -- abstract functions --

        protected abstract Task InitializeCommunicationDevice();

        protected abstract void DetectDevices(IEnumerable<FittingNetworkNode> expectedNodes, 
                                              int? detectTimeout,
                                              bool isExactDetect, 
                                              int? multiDetectMaxRetryCount);

        protected abstract void StopDetectingDevices();

        protected abstract void ConnectDevices(IEnumerable<FittingNetworkNode> networkNodes, FittingSessionOptions options = null);

        public abstract String GetCommunicationDeviceName();
        
        protected abstract CommunicationDevice GetCommunicationDevice();

        #endregion
        
        #region -- public functions --

        public virtual Task Initialize(FittingSession fittingSession)
        {
            var startInitialize = Task.CompletedTask;

            // Skipped once initialized; Dispose clears IsInitialized so a later call builds fresh
            // channels.
            if (!IsInitialized)
            {
                FittingSession = fittingSession;
                
                startInitialize = DeviceTask.Run(() =>
                {
                    // IsInitializing is true only around the blocking device start-up, which is
                    // the window where StopDetection calls CancelInitializeCommunicationDevice.
                    IsInitializing = true;
                    InitializeCommunicationDevice().Wait();
                    IsInitializing = false;

                    // The channels and the session's device are set after start-up because both
                    // read GetCommunicationDevice.
                    CreateChannels();

                    SetCommunicationDeviceOnFittingSession();

                    IsInitialized = true;
                    // Reset so that a later Dispose releases the newly created channels.
                    _IsDisposed = false;
                });
            }

            return startInitialize;
        }

        public Task Detect(Action<FittingNetworkNode> deviceDetectedAction,
                           IEnumerable<FittingNetworkNode> expectedNodes,
                           int? detectTimeout,
                           bool isExactDetect, 
                           int? multiDetectMaxRetryCount)
        {
            // Stored before detection starts so nodes found right away already have a target.
            DeviceDetectedAction = deviceDetectedAction;

            return DeviceTask.Run(() => DetectDevices(expectedNodes, detectTimeout,isExactDetect,multiDetectMaxRetryCount));
        }

        public Task StopDetection()
        {
            CyveZoLogger.Instance.Log("DeviceOperation:: Stopping Detection for " + GetCommunicationDeviceName(), Category.Trace);
            // Only one stop runs at a time: while the previous stop task is unfinished, that same
            // task is returned again.
            if (_CompleteCancbrilaNixtionTask.IsCompleted)
            {
                var stopInitialize = Task.CompletedTask;
                var stopDetection = Task.CompletedTask;

                if (IsInitializing)
                {
                    stopInitialize = CancelInitializeCommunicationDevice();
                }

                if (IsInitialized)
                {
                    // Detection is stopped only if DeviceTask still has unfinished work.
                    if(DeviceTask.CurrentTask?.IsCompleted == false)
                    {
                        // Runs on the thread pool, outside DeviceTask; clearing the action
                        // afterwards keeps late discoveries from being forwarded.
                        stopDetection = Task.Run(() =>
                                                 {
                                                     CyveZoLogger.Instance.Log("DeviceOperation:: Cancel Detect", Category.Debug);
                                                     StopDetectingDevices();
                                                     DeviceDetectedAction = null;
                                                 });
                    }
                }

                // A faulted current task is left out, so its exception does not fault the stop
                // task.
                if (DeviceTask.CurrentTask?.Status != TaskStatus.Faulted)
                {
                    _CompleteCancbrilaNixtionTask = Task.WhenAll(stopInitialize, stopDetection, DeviceTask.CurrentTask);
                }
                else
                {
                    _CompleteCancbrilaNixtionTask = Task.WhenAll(stopInitialize, stopDetection);
                }
                
            }
            
            CyveZoLogger.Instance.Log("DeviceOperation:: Stopped Detection for " + GetCommunicationDeviceName(), Category.Trace);
            return _CompleteCancbrilaNixtionTask;
        }

        public virtual Task Beep(FittingNetworkNode node)
        {
            return Task.CompletedTask;
        }

        public Task Connect(IEnumerable<FittingNetworkNode> networkNodes, FittingSessionOptions options = null)
        {
            return DeviceTask.Run(() => ConnectDevices(networkNodes, options));
        }

        public virtual Task Boot(Side side)
        {
            return DeviceTask.Run(() =>
            {
                // Each requested side is booted only if it is connected. With Side.Both, both
                // sides are checked in turn, so GetChannelFor only ever gets a single side.
                if (side.Includes(Side.Left) && IsConnected(Side.Left))
                {
                    GetChannelFor(Side.Left)?.Boot(GetBootType());
                }

                if (side.Includes(Side.Right) && IsConnected(Side.Right))
                {
                    GetChannelFor(Side.Right)?.Boot(GetBootType());
                }
            }, side: side.ToEarSide());
        }

        /// <summary>
        /// Boot type used for both sides; subclasses may override it.
        /// </summary>
        protected virtual BootType GetBootType() => BootType.DspRunning;

        public virtual Task Disconnect(Side side)
        {
            // The binaural branch needs both sides requested and both connected; e.g. Side.Both
            // with only the right side connected falls through to the right-only branch.
            return DeviceTask.Run(() =>
            {
                //Disconnect binaural
                if (side.Includes(Side.Left) && side.Includes(Side.Right) 
                                             && IsConnected(Side.Left) && IsConnected(Side.Right))
                {
                    FittingSession.LeftInstrument.Mode = HearingInstrumentMode.Off;
                    FittingSession.RightInstrument.Mode = HearingInstrumentMode.Off;
                    // The binaural branch keeps the session's nodes and instruments, unlike the
                    // monaural branches below, which clear them.
                    FittingSession.Disconnect(Side.Both, true);
                }
                //Disconnect monaural left
                else if (side.Includes(Side.Left) && IsConnected(Side.Left))
                {
                    FittingSession.LeftInstrument.Mode = HearingInstrumentMode.Off;
                    FittingSession.Disconnect(Side.Left, false);
                    FittingSession.LeftNode = null;
                    FittingSession.LeftInstrument = null;
                }
                //Disconnect monaural right
                else if (side.Includes(Side.Right) && IsConnected(Side.Right))
                {
                    FittingSession.RightInstrument.Mode = HearingInstrumentMode.Off;
                    FittingSession.Disconnect(Side.Right, false);
                    FittingSession.RightNode = null;
                    FittingSession.RightInstrument = null;
                }
            }, side: side.ToEarSide());
        }
        
        private bool IsConnected(Side side)
        {
            // A missing session counts as not connected.
            return side == Side.Left ? FittingSession?.IsLeftConnected == true : FittingSession?.IsRightConnected == true;
        }

        public void Dispose()
        {
            Dispose(true);
            // Cleared so the next Initialize runs its start-up again.
            IsInitialized = false;
        }

        public Channel GetChannelFor(Side side)
        {
            if (side == Side.Both)
            {
                // Channels exist only per side, so Both is rejected.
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

        /// <summary>
        /// By default there is no device update and no test mode; subclasses override these.
        /// </summary>
        public virtual Task<bool> ShouldUpdateCommunicationDevice() => Task.FromResult(false);

        public virtual Task<bool> EnterTestMode() => Task.FromResult(false);

        public virtual void LeaveTestMode()
        {
        }

        public virtual Task StopCommunicationDeviceActivity()
        {
            // Cancels the session's current operation synchronously and returns a completed task.
            FittingSession?.CancelCurrentOperation();
            return Task.CompletedTask;
        }

        public virtual Task CancelInitializeCommunicationDevice()
        {
            return Task.CompletedTask;
        }

        public virtual String GetVersion() { return String.Empty; }
        #endregion

        #region -- protected functions --

        public FittingSessionOptions CreateDefaultOptions()
        {
            // Builds new options on each call: create programs, load the fitting block to RAM and
            // receive it, but do not read programs.
            return new FittingSessionOptions()
            {
                ShouldCreatePrograms = true,
                ShouldReadPrograms = false,
                ShouldLoadFittingBlockToRam = true,
                ShouldReceiveFittingBlock = true
            };
        }

        protected void CreateChannels()
        {
            // Both channels use the same communication device, one per side.
            LeftChannel = Channel.CreateChannel(GetCommunicationDevice(), Side.Left);
            RightChannel = Channel.CreateChannel(GetCommunicationDevice(), Side.Right);
        }

        protected void SetCommunicationDeviceOnFittingSession()
        {
            FittingSession.CommunicationDevice = GetCommunicationDevice();
        }

        protected virtual void OnHearingInstrumentDetected(object sender, NetworkNodeDiscoveredEventArgs e)
        {
            // After StopDetection clears the action, found nodes are only logged.
            CyveZoLogger.Instance.Log($"Ratatosk: OnHearingInstrumentDetected=>{e.FittingNetworkNode}", Category.Debug);
            DeviceDetectedAction?.Invoke(e.FittingNetworkNode);
        }

        protected void SetFittingSessionNodes(IEnumerable<FittingNetworkNode> networkNodes)
        {
            // Only the first node per side is used, and a side with no node keeps its current
            // session node.
            var leftNode = networkNodes.FirstOrDefault(x => x.Side == Side.Left);            
            if (leftNode != null)
            {
                FittingSession.LeftNode = leftNode;
            }

            var rightNode = networkNodes.FirstOrDefault(x => x.Side == Side.Right);            
            if (rightNode != null)
            {
                FittingSession.RightNode = rightNode;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls release the channels only once; Initialize
            // resets it.
            if (!_IsDisposed)
            {
                if (disposing)
                {
                    LeftChannel?.Dispose();
                    RightChannel?.Dispose();
                }
                
                _IsDisposed = true;
            }
        }
#endregion
    
    }
}
