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

			// Timer fires once after interval ms; Timeout.Infinite disables repeating, so each
			// request runs its function at most once.
			_Timer = new Timer(state =>
			{
				// A later request or Dispose sets _Timer to null, so a callback already queued
				// skips the function.
				if (_Timer == null) return;

				_Timer?.Dispose();
				_Timer = null;
				function?.Invoke(param).Await();
			}, null, interval, Timeout.Infinite);
		}

		/// <summary>
		/// Unlike the async overload, zero interval still goes through the timer.
		/// </summary>
		public void Debounce(int interval, Action<object> action, object param = null)
		{
			_Timer?.Dispose();
			_Timer = null;

			_Timer = new Timer(state =>
			{
				if (_Timer == null) return;

				_Timer?.Dispose();
				_Timer = null;
				action(param);
			}, null, interval, Timeout.Infinite);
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
