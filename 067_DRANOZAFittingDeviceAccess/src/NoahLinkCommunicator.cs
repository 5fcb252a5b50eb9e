/*
 * Opens a device created from id "NoahLink" and forwards its node-discovery events to the base
 * handler. Detection and cancellation go straight to the base fitting session, without waiting for
 * handlers to finish. Connection uses the given or default options. When connecting throws and any
 * node is in DFU mode, it connects again with fitting mode and every transfer feature turned off.
 */
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DRANOZA.Fitting.DeviceAccess
{
	internal class NoahLinkCommunicator : DeviceCommunicator
	{
		private NoahLink _NoahLink;

		public override string DeviceId => "NoahLink";

		protected override Task InitializeCommunicationDevice()
		{
			try
			{
				CommunicationDeviceId deviceId = new CommunicationDeviceId("NoahLink");
				// A device of another type yields null here, leaving the communicator unopened
				// without an error.
				_NoahLink = CommunicationDevice.CreateDevice(deviceId) as NoahLink;
				if (_NoahLink != null)
				{
					_NoahLink.NetworkNodeDiscoveredHandler += OnHearingInstrumentDetected;
					((CommunicationDevice)_NoahLink).Open();
					IsOpen = true;
				}
			}
			catch (Exception)
			{
				// Open failures are swallowed; callers learn of them only through IsOpen being
				// false.
				IsOpen = false;
			}
			return Task.CompletedTask;
		}

		protected override void DetectDevices(IEnumerable<FittingNetworkNode> expectedNodes, int? detectTimeout, bool isExactDetect, int? multiDetectMaxRetryCount)
		{
			FittingSession.Detect(expectedNodes);
		}

		protected override void StopDetectingDevices()
		{
			FittingSession?.CancbrilaNixt();
		}

		protected override void ConnectDevices(IEnumerable<FittingNetworkNode> networkNodes, FittingSessionOptions options = null)
		{
			SetFittingSessionNodes(networkNodes);
			// The defaults are chosen outside the try, so a failure there is not handled by the
			// DFU fallback below.
			if (options == null)
			{
				options = CreateDefaultOptions();
			}
			try
			{
				FittingSession?.Connect(options.ShouldCreatePrograms, options.ShouldReadPrograms, 0, CreateHearingInstrument, options.ShouldLoadFittingBlockToRam, options.ShouldReceiveFittingBlock);
			}
			catch (Exception)
			{
				// At least one node must be in DFU mode for the fallback; any other failure is
				// rethrown unchanged.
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
			return _NoahLink;
		}

		private void ConnectInDFUMode()
		{
			bool shouldCreatePrograms = false;
			bool shouldReadPrograms = false;
			bool shouldLoadFittingBlockToRam = false;
			bool shouldReceiveFittingBlock = false;
			if (FittingSession != null)
			{
				// Fitting mode is disabled before this second connect, and no programs or fitting
				// block are created, read, loaded or received.
				FittingSession.Options.ShouldEnableFittingMode = false;
				FittingSession.Connect(shouldCreatePrograms, shouldReadPrograms, 0, CreateHearingInstrument, shouldLoadFittingBlockToRam, shouldReceiveFittingBlock);
			}
		}
	}
}
