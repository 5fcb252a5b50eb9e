using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Common
{
	public class ActionHelper : IDisposable
	{
		Timer _Timer;

		public async Task Debounce(int interval, Func<object, Task> function, object param = null)
		{
			_Timer?.Dispose();
			_Timer = null;

			if (interval <= 0)
			{
				await (function?.Invoke(param) ?? Task.CompletedTask);
				return;
			}

			Schedule(interval, () => function?.Invoke(param).Await());
		}

		/// <summary>
		/// Unlike the async overload, zero interval still goes through the timer.
		/// </summary>
		public void Debounce(int interval, Action<object> action, object param = null)
		{
			_Timer?.Dispose();
			_Timer = null;

			Schedule(interval, () => action(param));
		}

		/// <summary>
		/// Creates the timer disarmed, stores it in _Timer, then arms it, so the callback always
		/// sees its own timer in the field. run is called on the timer's thread-pool thread.
		/// </summary>
		private void Schedule(int interval, Action run)
		{
			// Timer fires once after interval ms; Timeout.Infinite disables repeating, so each
			// request runs its function at most once.
			Timer timer = null;
			timer = new Timer(state =>
			{
				// A later request or Dispose replaces or clears _Timer, so a callback already queued
				// skips the function.
				if (Interlocked.CompareExchange(ref _Timer, null, timer) != timer) return;

				timer.Dispose();
				run();
			}, null, Timeout.Infinite, Timeout.Infinite);
			_Timer = timer;
			timer.Change(interval, Timeout.Infinite);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool isDisposing)
		{
			if (isDisposing)
			{
				_Timer?.Dispose();
				_Timer = null;
			}
		}
	}
}
