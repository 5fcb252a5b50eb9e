/*
 * Adapts the device-communication base to a WebLink remote device by sorting incoming text into
 * connection-state changes or forwarded device data. SendDeviceData parses the text as a
 * WeblinkStatus: Connected registers the remote channel and wires up the discovery and data
 * handlers, Disconnected or ConnectionClosed removes them, and text that does not parse is pushed
 * into RemoteChannelStub. RemoteChannelStub's DeviceDataReceived is raised again from this class.
 * InitializeCommunicationDevice creates the WebLink device, so it must run before registration can
 * attach the discovery handler. Detection, connection and cancellation go to FittingSession, and
 * subclasses decide how the channel is actually registered and unregistered.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;

using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;
using CyveZo.Ratatosk.Fitting.Workflows;

using CyveZo.Ratatosk.Communication.FittingDongleDriver.Helpers;
using CyveZo.Fuse2.DeviceAccessLayer.Common;
using CyveZo.Fuse3.Logging.Analytics;
using CyveZo.Fuse3.Analytics.Data;
using CyveZo.XPlatform.RemoteCommunication.Contracts;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    internal abstract class WeblinkCommunicator : DeviceCommunicator
    {
        /// <summary>
        /// Multiplied by 1000 when passed to CancelCurrentOperation, so the value sent is 10000.
        /// </summary>
        private const int _CancelOperationTimeoutInSeconds = 10;

        internal RemoteChannelStub RemoteChannel { get; }

        internal CommunicationDevice WebLink { get; private set; }

        /// <summary>
        /// Hides the base event, so handlers attached through a DeviceCommunicator-typed reference
        /// do not get what this class raises.
        /// </summary>
        public new event EventHandler<DataReceivedEventArgs> DeviceDataReceived;

        /// <summary>
        /// Threshold for ShouldUpdateCommunicationDevice: 2.18 asks for an update, while 2.19 or a
        /// null version does not.
        /// </summary>
        private readonly Version _FIPSVersion2_19 = new Version(2, 19);

        public bool IsDataReceivedEventSubscribed { get; set; }

        public WeblinkCommunicator() : base ()
        {
            RemoteChannel = new RemoteChannelStub();
            // Attached at construction so data forwarded through the stub reaches
            // DeviceDataReceived before any Connected status arrives.
            RemoteChannel.DeviceDataReceived += OnDeviceDataReceived;
            IsDataReceivedEventSubscribed = false;
        }
        public override string GetCommunicationDeviceName()
        {
            return "WebLink:0";
        }

        protected abstract Task RegisterRemoteChannel();

        protected abstract Task UnregisterRemoteChannel();

        /// <summary>
        /// Hides the base method. Returns the default status for Disconnected, for unparsed text
        /// and for any enum value without a case. Enum.TryParse also accepts numeric text, so a
        /// string such as "0" counts as a status and is not forwarded as data.
        /// </summary>
        public new async Task<RemoteChannelStatus> SendDeviceData(string data)
        {
            RemoteChannelStatus result = default(RemoteChannelStatus);
            if (Enum.TryParse(data, out WeblinkStatus weblinkStatus))
            {
                switch (weblinkStatus)
                {
                    case WeblinkStatus.Connected:
                        result = await PrivateRegisterRemoteChannel().ConfigureAwait(false);
                        break;

                    case WeblinkStatus.Disconnected:
                    case WeblinkStatus.ConnectionClosed:
                        // Unregistering also detaches OnDeviceDataReceived; a later Connected
                        // attaches it again.
                        await PrivateUnregisterRemoteChannel();
                        if (weblinkStatus == WeblinkStatus.ConnectionClosed)
                        {
                            result = RemoteChannelStatus.SessionFailed;
                        }
                        break;

                    case WeblinkStatus.TimedOut:
                        result = RemoteChannelStatus.WeblinkTimeout;
                        break;
                }
            }
            else
            {
                // Only text that is not a WeblinkStatus name or number is handed on as device
                // data.
                RemoteChannel?.InvokeDataReceived(data);
            }
            return result;
        }

        /// <summary>
        /// Removing each handler before adding it again keeps repeated Connected messages from
        /// attaching duplicates. Every failure ends up as Failed, and the handlers stay attached
        /// when that happens.
        /// </summary>
        private async Task<RemoteChannelStatus> PrivateRegisterRemoteChannel()
        {
            var remoteChannelStatus = default(RemoteChannelStatus);
            if (WebLink != null)
            {
                WebLink.NetworkNodeDiscoveredHandler -= OnHearingInstrumentDetected;
                WebLink.NetworkNodeDiscoveredHandler += OnHearingInstrumentDetected;
            }
            RemoteChannel.DeviceDataReceived -= OnDeviceDataReceived;
            RemoteChannel.DeviceDataReceived += OnDeviceDataReceived;
            try
            {
                // Waits half a second before the subclass registration runs.
                await Task.Delay(500).ConfigureAwait(false);

                await RegisterRemoteChannel();
                // Runs only after registration succeeds, so the available-device list is refreshed
                // against the newly registered channel.
                Channel.RefreshAvailableDevices();

                remoteChannelStatus = RemoteChannelStatus.OK;
            }
            catch (Exception ex)
            {
                // Prefers the inner exception's message and falls back to the outer one.
                CyveZoLogger.Instance.Log($"Failed to register RemoteChannel. Exception: {ex.InnerException?.Message ?? ex.Message ?? "nothing"}", CyveZo.XPlatform.Logging.Interfaces.Category.Error);
                remoteChannelStatus = RemoteChannelStatus.Failed;
            }
            return remoteChannelStatus;
        }

        /// <summary>
        /// Detaches the handlers synchronously and then returns the subclass task without awaiting
        /// it.
        /// </summary>
        private Task PrivateUnregisterRemoteChannel()
        {
            if (WebLink != null)
            {
                WebLink.NetworkNodeDiscoveredHandler -= OnHearingInstrumentDetected;
            }
            RemoteChannel.DeviceDataReceived -= OnDeviceDataReceived;
            return UnregisterRemoteChannel();
        }

        private void OnDeviceDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Raises the event again with this communicator as the sender in place of the stub.
            DeviceDataReceived?.Invoke(this, e);
        }

        public override Task<bool> ShouldUpdateCommunicationDevice()
        {
            return Task.Run<bool>(() =>
            {
                var updateNeeded = false;

                // Looks up the dongle entry by its fixed key and reads its version from that
                // entry.
                var deviceId = Channel.AvailableDevices["FittingDongle:0"];
                var existingVersion = FittingDongleDataHelper.GetFittingDongleVersion(deviceId);
                updateNeeded = existingVersion != null && existingVersion < _FIPSVersion2_19;

                return updateNeeded;
            });
        }

        protected override BootType GetBootType()
        {
            return BootType.ColdStart;
        }

        /// <summary>
        /// The session nodes are set first, so Connect works on the nodes passed in. When options
        /// is null, CreateDefaultOptions supplies the flags.
        /// </summary>
        protected override void ConnectDevices(IEnumerable<FittingNetworkNode> networkNodes, FittingSessionOptions options = null)
        {
            SetFittingSessionNodes(networkNodes);

            if (options == null)
            {
                options = CreateDefaultOptions();
            }
            FittingSession.Connect(options.ShouldCreatePrograms, options.ShouldReadPrograms, 60000, CreateHearingInstrument, options.ShouldLoadFittingBlockToRam, options.ShouldReceiveFittingBlock);
        }

        protected override void DetectDevices(IEnumerable<FittingNetworkNode> expectedNodes, int? detectTimeout, bool isExactDetect, int? multiDetectMaxRetryCount)
        {
            try
            {
                FittingSession.Detect(expectedNodes);
            }
            catch (WorkFlowTimeoutException ex)
            {
                CyveZoLogger.Instance.Log($"{nameof(WeblinkCommunicator)}.{nameof(DetectDevices)} Cancellation of workflow timed out: {ex.Message}", CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        protected override CommunicationDevice GetCommunicationDevice()
        {
            return WebLink;
        }

        protected override Task InitializeCommunicationDevice()
        {
            var weblinkCommunicationDeviceId = new CommunicationDeviceId("WebLink:0");
            WebLink = CommunicationDevice.CreateDevice(weblinkCommunicationDeviceId);
            // The discovery handler is attached here once; later registrations remove it and add
            // it back so there is still only one.
            WebLink.NetworkNodeDiscoveredHandler += OnHearingInstrumentDetected;
            return Task.CompletedTask;
        }

        protected override void StopDetectingDevices()
        {
            try
            {
                // Does nothing when there is no session.
                this.FittingSession?.CancbrilaNixt();
            }
            catch (WorkFlowTimeoutException ex)
            {
                CyveZoLogger.Instance.Log($"{nameof(WeblinkCommunicator)}.{nameof(StopDetectingDevices)} Cancellation of workflow timed out: {ex.Message}", CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.Log($"Failed to cancel detection for Weblink. Exception: {ex.InnerException?.Message ?? ex.Message ?? "nothing"}", CyveZo.XPlatform.Logging.Interfaces.Category.Error);
            }
        }

        public override Task StopCommunicationDeviceActivity()
        {
            try
            {
                this.FittingSession?.CancelCurrentOperation(_CancelOperationTimeoutInSeconds * 1000);
            }
            catch (WorkFlowTimeoutException ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
            return Task.CompletedTask;
        }

        protected override async void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Runs after base disposal, detaching both handlers and starting the subclass
            // unregistration.
            await PrivateUnregisterRemoteChannel();
        }
    }
}
