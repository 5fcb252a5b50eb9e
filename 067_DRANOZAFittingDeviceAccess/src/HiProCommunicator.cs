/*
 * Opens a device created from id "Hipro:0", routes its node-discovery events to the base handler,
 * and drives detection and connection through the base fitting session. Each discovery callback
 * adds a ManualResetEvent to a shared list and sets it when done. DetectDevices clears that list,
 * runs Detect, then blocks until the recorded events are set. StopDetectingDevices cancels and
 * sets every event, which releases that wait. A failed connect is retried with fitting mode off
 * when any node is in DFU mode.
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
	internal class HiProCommunicator : DeviceCommunicator
	{
		private Hipro _HiPro;

		private List<ManualResetEvent> _DeviceDetectedActionsCompleted = new List<ManualResetEvent>();

		public override string DeviceId => "Hipro:0";

		protected override Task InitializeCommunicationDevice()
		{
			try
			{
				CommunicationDeviceId deviceId = new CommunicationDeviceId("Hipro:0");
				// The "as" cast gives null for any other device type; then no handler is attached
				// and IsOpen is left as it was.
				_HiPro = CommunicationDevice.CreateDevice(deviceId) as Hipro;
				if (_HiPro != null)
				{
					_HiPro.NetworkNodeDiscoveredHandler += OnHearingInstrumentDetected;
					((CommunicationDevice)_HiPro).Open();
					// IsOpen becomes true only after Open returns; an exception from create or
					// open is swallowed, sets IsOpen false, and the task still completes.
					IsOpen = true;
				}
			}
			catch (Exception)
			{
				IsOpen = false;
			}
			return Task.CompletedTask;
		}

		protected override void DetectDevices(IEnumerable<FittingNetworkNode> expectedNodes, int? detectTimeout, bool isExactDetect, int? multiDetectMaxRetryCount)
		{
			try
			{
				// Clearing events from an earlier run means the wait below covers only callbacks
				// raised by this Detect.
				lock (_DeviceDetectedActionsCompleted) _DeviceDetectedActionsCompleted.Clear();
				FittingSession?.Detect(expectedNodes);
			}
			finally
			{
				// The wait sits in finally, so it runs even when Detect throws, and the exception
				// surfaces only after pending handlers signal.
				if (_DeviceDetectedActionsCompleted.Count > 0)
				{
					WaitHandle[] waitHandles;
					// The array is a snapshot, so callbacks that register after the copy are not
					// waited on.
					lock (_DeviceDetectedActionsCompleted) waitHandles = _DeviceDetectedActionsCompleted.ToArray();
					WaitHandle.WaitAll(waitHandles);
				}
			}
		}

		protected override void StopDetectingDevices()
		{
			FittingSession?.CancbrilaNixt();
			// Setting every tracked event lets a DetectDevices call blocked in WaitAll return.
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
				if (options == null)
				{
					options = CreateDefaultOptions();
				}
				FittingSession?.Connect(options.ShouldCreatePrograms, options.ShouldReadPrograms, 0, CreateHearingInstrument, options.ShouldLoadFittingBlockToRam, options.ShouldReceiveFittingBlock);
			}
			catch (Exception)
			{
				// Only a failed connect with at least one DFU-mode node falls back; otherwise the
				// bare throw rethrows the original exception.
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
			return _HiPro;
		}

		private void ConnectInDFUMode()
		{
			bool shouldCreatePrograms = false;
			bool shouldReadPrograms = false;
			bool shouldLoadFittingBlockToRam = false;
			bool shouldReceiveFittingBlock = false;
			if (FittingSession != null)
			{
				// Fitting mode is switched off on the session options before connecting, with all
				// four features false and 0 as the third argument.
				FittingSession.Options.ShouldEnableFittingMode = false;
				FittingSession.Connect(shouldCreatePrograms, shouldReadPrograms, 0, CreateHearingInstrument, shouldLoadFittingBlockToRam, shouldReceiveFittingBlock);
			}
		}

		protected override void OnHearingInstrumentDetected(object sender, NetworkNodeDiscoveredEventArgs e)
		{
			// The event starts unset and joins the list before the base handler runs, so a
			// concurrent wait includes it; finally sets it even when the handler throws.
			ManualResetEvent deviceDetectedActionCompleted = new ManualResetEvent(false);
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
	}
}
