/*
 * Drives a wireless fitting dongle, taken from the channel's available devices under
 * "FittingDongle:0", and reflects each phase on its LEDs. Opening sets the standby signal and
 * subscribes to monitor changes, so a side that drops from connected to disconnected shows
 * download-to-aid. Detection runs BLE-only with a retry count and a timeout. Connection marks data
 * transfer on the combined sides and then on the connected side, or goes straight to a DFU connect
 * when any node is in DFU mode. Beeps run one at a time on a shared task. Version checks flag
 * firmware below 2.19.
 */
using DRANOZA.Fitting.DeviceAccess.Common;
using DRANOZA.Fitting.DeviceAccess.DeviceOperations;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.FittingDongleDriver.Helpers;
using CyveZo.Ratatosk.Fitting;
using CyveZo.XPlatform.Common;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DRANOZA.Fitting.DeviceAccess
{
	internal class NoahLinkWirelessCommunicator : DeviceCommunicator
	{
		/// <summary>
		/// Default discovery time given to the detection options when the caller passes no timeout.
		/// </summary>
		private const int _MaxDiscoveryTime = 900000;

		/// <summary>
		/// Versions strictly below 2.19 count as needing an update: 2.18 gives true, while 2.19 or
		/// an unknown (null) version gives false.
		/// </summary>
		private readonly Version _FIPSVersion2_19 = new Version(2, 19);

		/// <summary>
		/// Starts completed so that the first Beep call launches a new task.
		/// </summary>
		private Task _BeepTask = Task.CompletedTask;

		private FittingDongle _FittingDongle;

		public override string DeviceId => "FittingDongle:0";

		public override async Task Disconnect(Side side)
		{
			// The LED goes to standby only after the base disconnect finishes; if that throws, the
			// LED is left as it was.
			await base.Disconnect(side).ConfigureAwait(continueOnCapturedContext: false);
			SetLed(Airlink2LedSignal.Standby, side);
		}

		public override void BeginDataTransfer(Side side)
		{
			SetLed(Airlink2LedSignal.DataTransferStart, side);
		}

		public override void FinalizeDataTransfer(Side side)
		{
			SetLed(Airlink2LedSignal.DataTransferEnd, side);
		}

		public override Task<bool> EnterTestMode()
		{
			return Task.Run(delegate
			{
				// The result is false only when SetLed throws; with no dongle, SetLed does nothing
				// and the result stays true.
				bool result = true;
				try
				{
					SetLed(Airlink2LedSignal.TestModeStart);
				}
				catch (Exception)
				{
					result = false;
				}
				return result;
			});
		}

		public override void LeaveTestMode()
		{
			SetLed(Airlink2LedSignal.DetectionStart);
		}

		public override Task Beep(FittingNetworkNode node)
		{
			// A new beep starts only when none is running; calls that overlap share the running
			// task.
			if (_BeepTask?.IsCompleted ?? true)
			{
				_BeepTask = Task.Run(delegate
				{
					// Detection is paused around the beep and resumed afterwards, even if Beep
					// throws. Nodes that cannot authenticate or are in DFU mode get no beep, but
					// still take the 500 ms delay.
					if (_FittingDongle != null && node != null && node.CanAuthenticate && node.Mode != FittingNetworkNodeMode.Dfu)
					{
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
					// This blocking 500 ms delay runs on a pool thread and spaces out back-to-back
					// beeps.
					Task.Delay(500).Wait();
				});
			}
			// The caller waits for the beep or 2000 ms, whichever comes first; Task.WhenAny
			// completes normally even if the beep task faults.
			return Task.WhenAny(_BeepTask, Task.Delay(2000));
		}

		public override Task<bool> ShouldUpdateCommunicationDevice()
		{
			return Task.Run(delegate
			{
				bool shouldUpdate = false;
				CyveZo.Ratatosk.CommunicationDeviceId deviceId = Channel.AvailableDevices["FittingDongle:0"];
				System.Version version = _FittingDongle?.Version;
				// A missing dongle or unknown version gives false rather than asking for an
				// update.
				shouldUpdate = version != null && version < _FIPSVersion2_19;
				return shouldUpdate;
			});
		}

		public override Task<System.Version> GetVersion()
		{
			return Task.Run(() =>
			{
				System.Version version = null;
				// An open dongle reports its own version; otherwise the channel's device list is
				// refreshed and the version is read by device id without opening the device.
				if (IsOpen)
				{
					version = _FittingDongle?.Version;
				}
				else
				{
					Channel.RefreshAvailableDevices();
					version = FittingDongleDataHelper.GetFittingDongleVersion(new CyveZo.Ratatosk.CommunicationDeviceId(DeviceId));
				}
				return version;
			});
		}

		protected override CommunicationDevice GetCommunicationDevice()
		{
			return _FittingDongle;
		}

		protected override Task InitializeCommunicationDevice()
		{
			try
			{
				// Unlike the wired communicators, the id comes from the channel's current device
				// list instead of being built from a string.
				CyveZo.Ratatosk.CommunicationDeviceId deviceId = Channel.AvailableDevices["FittingDongle:0"];
				_FittingDongle = CommunicationDevice.CreateDevice(deviceId) as FittingDongle;
				if (_FittingDongle != null)
				{
					_FittingDongle.NetworkNodeDiscoveredHandler += OnHearingInstrumentDetected;
					((CommunicationDevice)_FittingDongle).Open();
					// Standby is shown right after opening, and the monitor handler is attached
					// before IsOpen is set, so a failure at either step leaves IsOpen false.
					SetLed(Airlink2LedSignal.Standby);
					FittingSession.OnMonitorResultValueChanged += FittingSession_OnMonitorResultValueChanged;
					IsOpen = true;
				}
			}
			catch (Exception)
			{
				IsOpen = false;
			}
			return Task.CompletedTask;
		}

		protected override void DetectDevices(System.Collections.Generic.IEnumerable<FittingNetworkNode> expectedNodes, int? detectTimeout, bool isExactDetect, int? multiDetectMaxRetryCount)
		{
			// The side is fixed to Both, so the None check always passes and detection LEDs light
			// on both sides.
			EarSide earSide = EarSide.Both;
			if (earSide != EarSide.None)
			{
				SetLed(Airlink2LedSignal.DetectionStart, earSide.ToRatatoskSide());
				// A null or non-positive retry count means 1 attempt; for example, 3 gives 3
				// attempts and 0 gives 1.
				int maxAttempts = ((multiDetectMaxRetryCount.HasValue && multiDetectMaxRetryCount.Value > 0) ? multiDetectMaxRetryCount.Value : 1);
				// A null timeout falls back to _MaxDiscoveryTime (900000); any given value,
				// including 0, is used as is.
				int maxDiscoveryTime = detectTimeout ?? _MaxDiscoveryTime;
				FittingSessionDetectionOptions detectionOptions = new FittingSessionDetectionOptions(maxDiscoveryTime).WithNodesToLookFor(expectedNodes).WithDetectionBleOnly().WithExactDetect(isExactDetect)
					.WithMultiDetectMaxAttempts(maxAttempts);
				FittingSession?.Detect(detectionOptions);
			}
		}

		protected override void StopDetectingDevices()
		{
			EarSide s = EarSide.Both;
			// The LED returns to standby before detection is cancelled.
			SetLed(Airlink2LedSignal.Standby, s.ToRatatoskSide());
			FittingSession?.CancbrilaNixt();
		}

		protected override void ConnectDevices(System.Collections.Generic.IEnumerable<FittingNetworkNode> networkNodes, FittingSessionOptions options = null)
		{
			// Aggregate has no seed, so an empty node list throws InvalidOperationException before
			// any LED or connection step.
			Side combinedSides = GetCombinedSides(networkNodes);
			// DFU nodes skip the LED signals and the options and connect directly with fitting
			// mode off.
			if (networkNodes.Any((FittingNetworkNode x) => x.Mode == FittingNetworkNodeMode.Dfu))
			{
				SetFittingSessionNodes(networkNodes);
				ConnectInDFUMode();
				return;
			}
			// The start signal covers every requested side; after Connect, only the sides actually
			// connected get the end signal. If Connect throws, the end signal is never sent.
			SetLed(Airlink2LedSignal.DataTransferStart, combinedSides);
			SetFittingSessionNodes(networkNodes);
			if (options == null)
			{
				options = CreateDefaultOptions();
			}
			FittingSession?.Connect(options.ShouldCreatePrograms, options.ShouldReadPrograms, 0, CreateHearingInstrument, options.ShouldLoadFittingBlockToRam, options.ShouldReceiveFittingBlock);
			SetConnectedSideLeds();
		}

		public override async Task StopCommunicationDeviceActivity()
		{
			// An uninitialized communicator skips both the base stop and the LED update.
			if (!IsInitialized)
			{
				return;
			}
			await base.StopCommunicationDeviceActivity().ConfigureAwait(continueOnCapturedContext: false);
			await DeviceTask.Run(delegate
			{
				if (FittingSession != null)
				{
					EarSide connectedSide = FittingSession.GetConnectedSide();
					// The side opposite the connected one goes to standby, and the connected side,
					// if any, gets the transfer-end signal.
					SetLed(Airlink2LedSignal.Standby, connectedSide.ReturnOppositeSide().ToRatatoskSide());
					if (connectedSide != EarSide.None)
					{
						SetLed(Airlink2LedSignal.DataTransferEnd, connectedSide.ToRatatoskSide());
					}
				}
			}, "StopCommunicationDeviceActivity").ConfigureAwait(continueOnCapturedContext: false);
		}

		protected override async ValueTask DisposeAsyncCore()
		{
			// The base is disposed first, and the dongle after it.
			await base.DisposeAsyncCore();
			_FittingDongle?.Dispose();
		}

		private void SetConnectedSideLeds()
		{
			if (FittingSession != null)
			{
				EarSide connected = FittingSession.GetConnectedSide();
				SetLed(Airlink2LedSignal.DataTransferEnd, connected.ToRatatoskSide());
			}
		}

		private Side GetCombinedSides(System.Collections.Generic.IEnumerable<FittingNetworkNode> networkNodes)
		{
			// Each node's side is folded into one value with Include, starting from the first
			// node's side.
			return networkNodes.Select((FittingNetworkNode x) => x.Side).Aggregate(new Func<Side, Side, Side>((Side sideAccumulator, Side current) => sideAccumulator.Include(current)));
		}

		private void ConnectInDFUMode()
		{
			bool shouldCreatePrograms = false;
			bool shouldReadPrograms = false;
			bool shouldLoadFittingBlockToRam = false;
			bool shouldReceiveFittingBlock = false;
			if (FittingSession != null)
			{
				FittingSession.Options.ShouldEnableFittingMode = false;
				FittingSession.Connect(shouldCreatePrograms, shouldReadPrograms, 0, CreateHearingInstrument, shouldLoadFittingBlockToRam, shouldReceiveFittingBlock);
			}
		}

		private void FittingSession_OnMonitorResultValueChanged(object sender, MonitorResultValueChangedEventArgs e)
		{
			// Only a change from connected to disconnected, with both values present and the
			// dongle available, triggers the signal for that side.
			if (e != null && e.OldValue != null && e.NewValue != null && e.OldValue.IsConnected && !e.NewValue.IsConnected && (_FittingDongle?.IsAvailable ?? false))
			{
				SetLed(Airlink2LedSignal.DownloadToAidStart, e.Side);
			}
		}

		private void SetLed(Airlink2LedSignal signal, Side side = Side.Unknown)
		{
			// Before the dongle exists, or when the cast failed, LED requests are ignored without
			// error.
			if (_FittingDongle != null)
			{
				_FittingDongle.SetLedSignal(signal, side);
			}
		}
	}
}
