/*
 * Exposes the active communication device of the device manager's fitting session to callers.
 * Callers can select a device type, check whether it is connected or needs an update, enter and
 * leave test mode, boot a single ear and send data through the web link. Every call reaches the
 * communicator through DeviceManager.DeviceFittingSession, so the type chosen by Set decides which
 * communicator later calls see. The desired type is also kept in a field, so it can be recorded
 * before a switch and checked or applied later. Data received from the web link communicator is
 * re-raised to subscribers of DeviceDataReceived.
 */
using System;
using System.Threading.Tasks;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Native;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using CyveZo.Ratatosk;
using Communication = CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
	#region DeviceCommunication
	/// <summary>Public interface to device communication.</summary>
	internal class DeviceCommunication : DeviceHandler, IDeviceCommunication
	{
		#region private fields...
		/// <summary>
		/// Upper bound in milliseconds (15 seconds) for waits on the device monitor and on update
		/// checks. When it elapses the wait ends, but the underlying task is not cancelled.
		/// </summary>
		private const int CommunicationDeviceTimeOut = 15000;
        private readonly bool _Terminated;
        /// <summary>
        /// Written by Set and SetDesiredCommunicationDevice. It holds the enum's default value
        /// until one of them is called.
        /// </summary>
        private CommunicationDeviceTypes _DesiredCommunicationDevice;
        /// <summary>
        /// Volatile, so a read on another thread sees the latest written value without taking a
        /// lock.
        /// </summary>
        private volatile bool _IsInitializing;
        private readonly bool _HasAirlink2InitializedFromConnect;
		#endregion


        #region internal interface...

        internal bool IsInitializing
        {
            get { return _IsInitializing; }
            private set { _IsInitializing = value; }
        }


        #endregion

		#region public interface...

        /// <summary>Raised when data has been received from the companion device and stored ready for download via the device fitting API, otherwise NULL.</summary>
		public event EventHandler<DataReceivedEventArgs> DeviceDataReceived;

        /// <summary>Raised when communication device type has been changed.</summary>
        public event EventHandler<CommunicationDeviceTypes> CommunicationDeviceChanged;

        /// <summary>Raised when communication device is initializing.</summary>
        public event EventHandler CommunicationDeviceInitializing;

        /// <summary>Raised when communication device is initialized.</summary>
        public event EventHandler CommunicationDeviceInitialized;


		/// <summary>
		/// Indicates if the currrent communication type is Weblink.
		/// </summary>
		public bool IsWebLink
		{
			// A null communicator gives false, because an is test on null fails.
			get { return this.DeviceManager.DeviceFittingSession.DeviceCommunicator is WeblinkCommunicator; }
		}

		/// <summary>
		/// Indicates if the current communication type is wireless.
		/// </summary>
		public bool IsWireless
		{
			// A missing communicator counts as not wireless instead of throwing.
			get { return this.DeviceManager.DeviceFittingSession.DeviceCommunicator?.IsWireless ?? false; }
		}

        public bool HasAirlink2Initialized { get; private set; }

		/// <summary>
		/// Indicates if a open communication device is attached.
		/// </summary>
		public bool IsCommunicationDeviceOpen => this.DeviceManager.DeviceFittingSession.DeviceCommunicator?.IsOpen ?? false;

		public void UpdateCommunicationDeviceMonitor() =>
            this.DeviceManager.DeviceFittingSession.UpdateCommunicationDeviceMonitor();

        /// <summary>
        /// Races the communicator's own update check against the timeout. The answer is used only
        /// if the check finished successfully in time, so a slow, faulted or cancelled check, or a
        /// missing communicator, reports false.
        /// </summary>
        public async Task<bool> IsCommunicationDeviceUpdateAvailable()
        {
            var updateNeeded = false;

            if (this.DeviceManager.DeviceFittingSession.DeviceCommunicator != null)
            {
                var updateTypeTask = this.DeviceManager.DeviceFittingSession.DeviceCommunicator.ShouldUpdateCommunicationDevice();
                // After a timeout the check keeps running, and its later result is ignored.
                await Task.WhenAny(updateTypeTask, Task.Delay(CommunicationDeviceTimeOut));
                // RanToCompletion excludes faulted and cancelled tasks, so the await below cannot
                // rethrow.
                if (updateTypeTask.Status == TaskStatus.RanToCompletion)
                {
                    updateNeeded = await updateTypeTask;
                }
            }

            return updateNeeded;
        }

        /// <summary>Gets or sets the peer ID.</summary>
        public string PeerId { get; set; }

        /// <summary>Gets or sets a valur indicating it Noah was started manually or by the ECC.</summary>
        public bool IsLaunchedFromEcc { get; set; }
		#endregion

		#region private fields...
		private readonly object _NoahlinkLockObject = new object();
		#endregion
		#region construction and finalization...

		/// <summary>New instance of the DeviceCommunication class.</summary>
        internal DeviceCommunication(DeviceManager deviceManager) : base(deviceManager)
		{
		}

		#endregion

		#region public methods and properties...
		#region accessible through DeviceCommunication property of DeviceAccess...

		/// <summary>Sets the current communication device type to the specified value.</summary>
		public void Set(CommunicationDeviceTypes newDeviceType)
		{
            // The desired type is recorded even when the session is null and the switch itself is
            // skipped.
            this._DesiredCommunicationDevice = newDeviceType;
            // The session switches by string id, so the enum is mapped first; for example,
            // SpeedLink becomes "SpeedLink:0".
            this.DeviceManager.DeviceFittingSession?.SetCommunicationDevice(GetCommunicationDeviceTypeName(newDeviceType));
		}

        /// <summary>Sets the desired communication device type to the specified value. Useful, when an authentication is required to switch the device.</summary>
        public void SetDesiredCommunicationDevice(CommunicationDeviceTypes newDeviceType)
        {
            // Records the choice without touching the session.
            // VerifyDesiredCommunicationDeviceAsync and IsAvailable read it later.
            this._DesiredCommunicationDevice = newDeviceType;
        }

        public string GetCommunicationDeviceTypeName(CommunicationDeviceTypes deviceType)
        {
            // Types not listed in the switch leave the id null. NoahLink is the only listed id
            // without the ":0" suffix.
            string communicationDeviceId = null;
            switch (deviceType)
            {
                case CommunicationDeviceTypes.FittingDongle: communicationDeviceId = "FittingDongle:0"; break;
                case CommunicationDeviceTypes.SpeedLink: communicationDeviceId = "SpeedLink:0"; break;
                case CommunicationDeviceTypes.NoahLink: communicationDeviceId = "NoahLink"; break;
                case CommunicationDeviceTypes.WebLink: communicationDeviceId = "WebLink:0"; break;
                case CommunicationDeviceTypes.Hipro: communicationDeviceId = "Hipro:0"; break;
            }

            return communicationDeviceId;
        }

        public CommunicationDeviceTypes GetDeviceType(string communicationDeviceId)
        {
            // Any unmatched string, including null and "Hipro:0", returns this Hipro default.
            CommunicationDeviceTypes deviceType = CommunicationDeviceTypes.Hipro;
            switch (communicationDeviceId)
            {
                case "FittingDongle:0": deviceType = CommunicationDeviceTypes.FittingDongle; break;
                case "SpeedLink:0": deviceType = CommunicationDeviceTypes.SpeedLink; break;
                case "NoahLink": deviceType = CommunicationDeviceTypes.NoahLink; break;
                case "WebLink:0": deviceType = CommunicationDeviceTypes.WebLink; break;
            }
            return deviceType;
        }

		#endregion


        /// <summary>
        /// Initializes the monitor and switches to the fitting dongle. It then initializes that
        /// communicator with the fitting session before asking for test mode. An exception from
        /// either of those two steps yields false.
        /// </summary>
        public async Task<bool> EnterTestMode()
        {
            var result = false;

            await this.DeviceManager.DeviceFittingSession.InitializeCommunicationDeviceMonitor()
                .ConfigureAwait(false);

            // The communicator is read after Set, so the null check below sees whatever the switch
            // to the fitting dongle left in the session.
            this.Set(CommunicationDeviceTypes.FittingDongle);

            if (this.DeviceManager.DeviceFittingSession.DeviceCommunicator != null)
            {
                try
                {
                    await this.DeviceManager.DeviceFittingSession.DeviceCommunicator
                        .Initialize(this.DeviceManager.DeviceFittingSession.FittingSession)
                        .ConfigureAwait(false);

                    result = await this.DeviceManager.DeviceFittingSession.DeviceCommunicator.EnterTestMode()
                        .ConfigureAwait(false);
                }
                catch (Exception)
                {
                    result = false;
                }
            }

            return result;
        }

        public void LeaveTestMode()
        {
            try
            {
                // Any exception here, including one from a null communicator, is logged and not
                // rethrown.
                this.DeviceManager.DeviceFittingSession.DeviceCommunicator.LeaveTestMode();
            }
            catch (Exception e)
            {
                CyveZoLogger.Instance.LogException(e);
            }
        }

        public string GetCommunicationDeviceVersion()
        {
            return this.DeviceManager.DeviceFittingSession.DeviceCommunicator.GetVersion();
        }

        public FittingDongleType FittingDongleGetType()
        {
            var fittingDeviceType = FittingDongleType.Airlink1;

            return fittingDeviceType;
        }

        public Task StopCommunicationDeviceActivity()
        {
            // If the manager, session or communicator is null, this returns a null Task rather
            // than a completed one.
            return this.DeviceManager?.DeviceFittingSession?.DeviceCommunicator?.StopCommunicationDeviceActivity();
        }

        /// <summary>
        /// The web link type is skipped and reported as None. For other types, the monitor gets up
        /// to 15 seconds to initialize. If the desired device is then not connected,
        /// ConnectionUnavailable is returned; otherwise Set applies it and None is returned.
        /// </summary>
        public async Task<CommunicationStatusMessage> VerifyDesiredCommunicationDeviceAsync()
        {
			var commStatusMessage = CommunicationStatusMessage.None;

			if(_DesiredCommunicationDevice != CommunicationDeviceTypes.WebLink)
			{
				var initTask = this.DeviceManager.DeviceFittingSession.InitializeCommunicationDeviceMonitor();
				// The connection check below runs even if initialization timed out, using whatever
				// the monitor knows by then.
				await Task.WhenAny(initTask, Task.Delay(CommunicationDeviceTimeOut));

				var communicationDevice = _DesiredCommunicationDevice;
				if (!this.DeviceManager.DeviceFittingSession.IsCommunicationDeviceConnected(this.GetCommunicationDeviceTypeName(communicationDevice)))
				{
					commStatusMessage = CommunicationStatusMessage.ConnectionUnavailable;
				}
				else
				{
					var knownCommunicationDevice = _DesiredCommunicationDevice;
					this.Set(knownCommunicationDevice);
				}
			}
            return commStatusMessage;
        }

        public async Task<bool> IsCommunicationDeviceAvailableAsync(CommunicationDeviceTypes communicationDevice)
        {
            // Waits for monitor initialization with no timeout, unlike
            // VerifyDesiredCommunicationDeviceAsync.
            await this.DeviceManager.DeviceFittingSession.InitializeCommunicationDeviceMonitor()
                .ConfigureAwait(false);
            // Checks the given type, not the desired one, and does not switch to it.
            return this.DeviceManager.DeviceFittingSession.IsCommunicationDeviceConnected(this.GetCommunicationDeviceTypeName(communicationDevice));
        }

        public async Task SendDeviceData(string data)
        {
            // Switches to the web link only when the current communicator is not already one.
            var weblinkCommunicator = this.DeviceManager.DeviceFittingSession.DeviceCommunicator as WeblinkCommunicator;
            if (weblinkCommunicator == null)
            {
                this.Set(CommunicationDeviceTypes.WebLink);
                weblinkCommunicator = this.DeviceManager.DeviceFittingSession.DeviceCommunicator as WeblinkCommunicator;
            }

            // The handler is attached before sending, so data received in response reaches
            // DeviceDataReceived.
            SubscribeToDataReceived(weblinkCommunicator);

            var remoteChannelStatus = await weblinkCommunicator.SendDeviceData(data)
                .ConfigureAwait(false);

            // The channel status returned by the send is published through the device monitor, if
            // one exists.
            this.DeviceMonitor?.RaiseRemoteChannelStatusChangedEvent(remoteChannelStatus);
        }

        private void SubscribeToDataReceived(WeblinkCommunicator weblinkCommunicator)
        {
            // The flag on the communicator keeps repeated sends from attaching the handler again.
            if (weblinkCommunicator != null && !weblinkCommunicator.IsDataReceivedEventSubscribed)
            {
                // Ensure (we don't know) we don't subscribe more than once
                weblinkCommunicator.DeviceDataReceived -= this.OnDeviceDataReceived;
                // The removal just before adding means at most one subscription from this handler,
                // even if the flag was reset while the handler stayed attached.
                weblinkCommunicator.DeviceDataReceived += this.OnDeviceDataReceived;
                weblinkCommunicator.IsDataReceivedEventSubscribed = true;
            }
        }

        internal Channel GetChannel(EarSide side)
        {
            // Maps the ear side to the library's side type. A null communicator yields a null
            // channel.
            return this.DeviceManager.DeviceFittingSession.DeviceCommunicator?.GetChannelFor(side.ToRatatoskSide());
        }

        private bool BootDevice(EarSide side, BootType bootType)
        {
            var result = false;
            // Only a single ear is booted. For any other side nothing is logged and false is
            // returned.
            if (side.IsMonaural())
            {
                CyveZoLogger.Instance.Log($"Boot {side} started. Boot type={bootType}",
                    XPlatform.Logging.Interfaces.Category.CommunicationDevice);
                try
                {
                    var channel = GetChannel(side);
                    channel?.Boot(bootType);
                    // A null channel skips the boot but still counts as success; only an exception
                    // makes the result false.
                    result = true;
                }
                catch (Exception ex)
                {
                    CyveZoLogger.Instance.LogException(ex);
                    // Prefers the inner exception's message when one exists.
                    CyveZoLogger.Instance.Log($"Boot {side} failed: {ex.InnerException?.Message ?? ex.Message}",
                        XPlatform.Logging.Interfaces.Category.CommunicationDevice);
                }
                finally
                {
                    // Runs on both success and failure, so each started boot gets a closing log
                    // entry.
                    CyveZoLogger.Instance.Log($"Boot {side} endeded",
                        XPlatform.Logging.Interfaces.Category.CommunicationDevice);
                }
            }
            return result;
        }

        internal bool IsAvailable()
        {
            // Checks the desired type, not the active communicator, so it can report on a device
            // that Set has not yet switched to.
            var communicationDeviceId = GetCommunicationDeviceTypeName(_DesiredCommunicationDevice);
            return this.DeviceManager.DeviceFittingSession.IsCommunicationDeviceConnected(communicationDeviceId);
        }

        private CommunicationDeviceTypes GetDeviceType(CommunicationDeviceId communicationDeviceId)
        {
            // An unmatched or null id returns this cast value of -1. Unlike the public string
            // overload, both "Hipro" and "Hipro:0" map to Hipro here.
            var deviceType = (CommunicationDeviceTypes)(-1);

            // The null-conditional Name lets a null id fall through to the -1 result.
            switch (communicationDeviceId?.Name)
            {
                case "FittingDongle:0":
                    deviceType = CommunicationDeviceTypes.FittingDongle;
                    break;
                case "SpeedLink:0":
                    deviceType = CommunicationDeviceTypes.SpeedLink;
                    break;
                case "NoahLink":
                    deviceType = CommunicationDeviceTypes.NoahLink;
                    break;
                case "WebLink:0":
                    deviceType = CommunicationDeviceTypes.WebLink;
                    break;
                case "Hipro":
                case "Hipro:0":
                    deviceType = CommunicationDeviceTypes.Hipro;
                    break;
            }

            return deviceType;
        }

        public override void Dispose()
        {
        }

        public Task TerminateCommunicationDevice()
        {
            var communicationTask = Task.CompletedTask;

            // Only an initialized communicator is disposed. Otherwise the already completed task
            // is returned.
            if (this.DeviceManager.DeviceFittingSession?.DeviceCommunicator?.IsInitialized == true)
            {
                CyveZoLogger.Instance.Log("TerminateCommunicationDevice started...", XPlatform.Logging.Interfaces.Category.Fuse2DAL);

                // Disposal runs through DeviceTask.Run under the given name, and the returned task
                // lets callers wait for it to finish.
                communicationTask = DeviceTask.Run(this.DeviceManager.DeviceFittingSession.DeviceCommunicator.Dispose,
                    "TerminateCommunicationDevice");
            }

            return communicationTask;
        }

		/// <summary>Called when device data has been received from the connected device.</summary>
		private void OnDeviceDataReceived(object sender, DataReceivedEventArgs e)
		{
			// Re-raises with this instance as sender, so subscribers see DeviceCommunication
			// rather than the communicator. With no subscribers, nothing happens.
			this.DeviceDataReceived?.Invoke(this, e);
		}
		#endregion
	}
	#endregion
}
