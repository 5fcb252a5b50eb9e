/*
 * Opens a device created from id "SpeedLink:0" and wraps the base discovery handler so that each
 * callback is tracked by a ManualResetEvent in a shared list. DetectDevices empties the list, runs
 * Detect, and then blocks until every callback recorded so far has signalled, so detection returns
 * only after its handlers finish. StopDetectingDevices cancels detection and sets all events,
 * releasing that wait. Connecting uses the given or default options. When it fails and any node is
 * in DFU mode, it falls back to a connect with fitting mode off.
 */
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DRANOZA.Fitting.DeviceAccess
{
	internal class SpeedlinkCommunicator : DeviceCommunicator
	{
		private SpeedLink _SpeedLink;

		private List<ManualResetEvent> _DeviceDetectedActionsCompleted = new List<ManualResetEvent>();

		public override string DeviceId => "SpeedLink:0";

		protected override Task InitializeCommunicationDevice()
		{
			try
			{
				CommunicationDeviceId deviceId = new CommunicationDeviceId("SpeedLink:0");
				// A device of another type makes this null, so no handler is attached and the
				// device is not opened.
				_SpeedLink = CommunicationDevice.CreateDevice(deviceId) as SpeedLink;
				if (_SpeedLink != null)
				{
					_SpeedLink.NetworkNodeDiscoveredHandler += OnHearingInstrumentDetected;
					((CommunicationDevice)_SpeedLink).Open();
					IsOpen = true;
				}
			}
			catch (Exception)
			{
				// Any failure while creating or opening is swallowed and only recorded as IsOpen
				// being false.
				IsOpen = false;
			}
			return Task.CompletedTask;
		}

		protected override void DetectDevices(IEnumerable<FittingNetworkNode> expectedNodes, int? detectTimeout, bool isExactDetect, int? multiDetectMaxRetryCount)
		{
			try
			{
				// Events left from a previous detection are dropped so the wait covers only this
				// run's callbacks.
				lock (_DeviceDetectedActionsCompleted) _DeviceDetectedActionsCompleted.Clear();
				FittingSession?.Detect(expectedNodes);
			}
			catch
			{
				// The bare throw keeps the original stack, and the finally block below still waits
				// for started handlers before it propagates.
				throw;
			}
			finally
			{
				if (_DeviceDetectedActionsCompleted.Count > 0)
				{
					WaitHandle[] waitHandles;
					// Copying under the lock gives a fixed array, so callbacks added after this
					// point are not waited on.
					lock (_DeviceDetectedActionsCompleted) waitHandles = _DeviceDetectedActionsCompleted.ToArray();
					WaitHandle.WaitAll(waitHandles);
				}
			}
		}

		protected override void StopDetectingDevices()
		{
			FittingSession?.CancbrilaNixt();
			// Setting every event unblocks a DetectDevices call waiting in WaitAll, even for
			// handlers that have not finished.
			lock (_DeviceDetectedActionsCompleted) _DeviceDetectedActionsCompleted.ForEach(delegate(ManualResetEvent e)
			{
				e.Set();
			});
		}

		protected override void ConnectDevices(IEnumerable<FittingNetworkNode> networkNodes, FittingSessionOptions options = null)
		{
			SetFittingSessionNodes(networkNodes);
			try
			{
				// The defaults are created inside the try, so a failure here can also lead into
				// the DFU fallback.
				if (options == null)
				{
					options = CreateDefaultOptions();
				}
				FittingSession?.Connect(options.ShouldCreatePrograms, options.ShouldReadPrograms, 0, CreateHearingInstrument, options.ShouldLoadFittingBlockToRam, options.ShouldReceiveFittingBlock);
			}
			catch
			{
				// Without a DFU-mode node, the original exception is rethrown.
				if (networkNodes.Any((FittingNetworkNode x) => x.Mode == FittingNetworkNodeMode.Dfu))
				{
					ConnectInDFUMode();
					return;
				}
				throw;
			}
		}

		protected override CommunicationDevice GetCommunicationDevice()
		{
			return _SpeedLink;
		}

		protected override void OnHearingInstrumentDetected(object sender, NetworkNodeDiscoveredEventArgs e)
		{
			ManualResetEvent deviceDetectedActionCompleted = new ManualResetEvent(false);
			// Registering before the base handler runs lets a concurrent DetectDevices include
			// this callback; finally sets the event even when the handler throws.
			lock (_DeviceDetectedActionsCompleted) _DeviceDetectedActionsCompleted.Add(deviceDetectedActionCompleted);
			try
			{
				base.OnHearingInstrumentDetected(sender, e);
			}
			finally
			{
				deviceDetectedActionCompleted.Set();
			}
		}

		private void ConnectInDFUMode()
		{
			bool shouldCreatePrograms = false;
			bool shouldReadPrograms = false;
			bool shouldLoadFittingBlockToRam = false;
			bool shouldReceiveFittingBlock = false;
			if (FittingSession != null)
			{
				// Fitting mode is turned off before reconnecting, with no programs created or read
				// and no fitting block loaded or received.
				FittingSession.Options.ShouldEnableFittingMode = false;
				FittingSession.Connect(shouldCreatePrograms, shouldReadPrograms, 0, CreateHearingInstrument, shouldLoadFittingBlockToRam, shouldReceiveFittingBlock);
			}
		}
	}
}
