/*
 * A scan controller that does no radio work: it logs its parameters when constructed, and every
 * start or stop request finishes at once with an already completed task.
 */
namespace CyveZo.Ratatosk.Communication.Advertisement.ScanControllers
{
	internal class NoOpScanController : ScanControllerBase
	{
		public NoOpScanController(ScanParameters scanParameters) : base(scanParameters)
		{
			Logger.Info($"{nameof(NoOpScanController)} ScanController constructed: {scanParameters}");
		}

		protected override System.Threading.Tasks.Task StopScanning()
		{
			return System.Threading.Tasks.Task.CompletedTask;
		}

		protected override System.Threading.Tasks.Task StartScanning(bool duplicateFiltering, bool active, System.TimeSpan scanTimeout)
		{
			return System.Threading.Tasks.Task.CompletedTask;
		}

		/// <summary>
		/// The interval and window overload forwards to the three-argument form, so both start
		/// paths behave the same.
		/// </summary>
		protected override System.Threading.Tasks.Task StartScanning(bool duplicateFiltering, bool active, System.TimeSpan scanTimeout, System.TimeSpan scanInterval, System.TimeSpan scanWindow)
		{
			return StartScanning(duplicateFiltering, active, scanTimeout);
		}
	}
}
