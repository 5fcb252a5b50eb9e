/*
 * A scan controller that passes the start and stop requests from ScanControllerBase to an
 * IBleManager. The active flag chooses ScanType.Active or ScanType.Passive, and an empty Uuid
 * array goes along with the timeout.
 */
using CyveZo.XPlatform.Ble.Contracts;
using System;
using System.Threading.Tasks;

namespace CyveZo.Ratatosk.Communication.Advertisement.ScanControllers
{
	internal class RemoteCommunicationScanController : ScanControllerBase
	{
		#region Private Fields

		private readonly IBleManager _bleManager;

		#endregion Private Fields

		#region Constructors

		public RemoteCommunicationScanController(IBleManager bleManager, ScanParameters scanParameters) : base(scanParameters)
		{
			// A null manager is rejected here, so the overrides below never need to check it.
			_bleManager = bleManager ?? throw new ArgumentNullException(nameof(bleManager));
			Logger.Info($"XPlatform ScanController constructed: {scanParameters}");
		}

		#endregion Constructors

		#region Protected Methods

		protected override Task StopScanning() => _bleManager.StopScanning();

		protected override Task StartScanning(bool duplicateFiltering, bool active, TimeSpan scanTimeout)
			=> _bleManager.StartScanning(scanTimeout, active ? ScanType.Active : ScanType.Passive, Array.Empty<Uuid>());

		/// <summary>
		/// This overload reuses the three-argument start, so only the timeout and the scan type
		/// derived from the active flag reach the manager.
		/// </summary>
		protected override Task StartScanning(bool duplicateFiltering, bool active, TimeSpan scanTimeout, TimeSpan scanInterval, TimeSpan scanWindow)
		{
			return StartScanning(duplicateFiltering, active, scanTimeout);
		}

		#endregion Protected Methods
	}
}
