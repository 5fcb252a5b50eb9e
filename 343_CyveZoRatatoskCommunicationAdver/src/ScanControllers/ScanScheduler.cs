/*
 * Holds off suspend requests so that scanning runs for at least a minimum time before it can be
 * suspended. RefreshSchedule sets the earliest suspend time to now plus minimumScanTime and sets a
 * cool-down end after that. OnSuspend blocks its caller until the earliest suspend time. OnResume
 * starts a new schedule only once the cool-down has passed. All times are UTC.
 */
namespace CyveZo.Ratatosk.Communication.Advertisement.ScanControllers
{
	using System;
	using System.Threading;
	using System.Threading.Tasks;

	using NLog;

	internal class ScanScheduler
	{
		#region Private Fields

		private static readonly Logger Logger = LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");

		private readonly TimeSpan _minimumScanTime;
		private readonly TimeSpan _maxTimeBetweenScanSchedules;
		private readonly CancellationToken _cancellationToken;

		private DateTime _suspendScanCoolDownEndTime = DateTime.MinValue;
		private DateTime _scheduleScanTime = DateTime.MinValue;

		#endregion Private Fields

		#region Constructors

		public ScanScheduler(TimeSpan minimumScanTime, TimeSpan maxTimeBetweenScanSchedules, CancellationToken token)
		{
			_minimumScanTime = minimumScanTime;
			_maxTimeBetweenScanSchedules = maxTimeBetweenScanSchedules;
			_cancellationToken = token;
			RefreshSchedule();

			if (Logger.IsInfoEnabled)
			{
				Logger.Info($"minimumScanTime : {minimumScanTime} , maxTimeBetweenScanSchedules : {maxTimeBetweenScanSchedules}");
			}
		}

		#endregion Constructors

		#region Public Methods

		public void OnSuspend()
		{
			var now = DateTime.UtcNow;

			if (now >= _scheduleScanTime)
			{
				// scanTime IS up - it's time to suspend scanning - continue, then
				return;
			}

			var delayTime = _scheduleScanTime - now;

			if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"{nameof(ScanScheduler)} - scheduling scanning interval. Sleeping suspend requests for {(long)delayTime.TotalMilliseconds} ms");
			}

			// This blocks the calling thread for the remaining time. Cancelling the token ends the
			// wait with OperationCanceledException, and the cool-down is left unchanged.
			Task.Delay(delayTime, _cancellationToken).Wait(_cancellationToken);

			if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"{nameof(ScanScheduler)} - resuming operation");
			}

			// The cool-down counts from when the suspend was requested, not from when the wait
			// ended. Example: with minimumScanTime 10 s and max 30 s, the schedule is at T+10. A
			// suspend at T+4 waits 6 s and sets the cool-down end to T+34, so a resume at T+20
			// keeps the old schedule.
			_suspendScanCoolDownEndTime = now + _maxTimeBetweenScanSchedules;
		}

		public void OnResume()
		{
			// Event: "Resumed" signalled.
			// And if cool down has passed, then schedule a scanning for the future

			if (DateTime.UtcNow > _suspendScanCoolDownEndTime)
			{
				RefreshSchedule();
			}
		}

		private void RefreshSchedule()
		{
			_scheduleScanTime = DateTime.UtcNow + _minimumScanTime;
			_suspendScanCoolDownEndTime = _scheduleScanTime + _maxTimeBetweenScanSchedules;

			if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"{nameof(ScanScheduler)} - refreshing scan schedule. ScheduleTime={_scheduleScanTime:G}, SuspendScanCDTime={_suspendScanCoolDownEndTime:G}");
			}
		}

		public override string ToString()
		{
			return $"{nameof(ScanScheduler)}: MinimumScanTime={_minimumScanTime.TotalMilliseconds} ms, MaxTimeBetweenSchedules={_maxTimeBetweenScanSchedules.TotalMilliseconds} ms, ScheduledScanTime={_scheduleScanTime:G}, SuspendScanCoolDownTime={_suspendScanCoolDownEndTime:G}";
		}

		#endregion Public Methods
	}
}
