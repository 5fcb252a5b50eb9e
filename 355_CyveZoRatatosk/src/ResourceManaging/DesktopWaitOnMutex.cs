using System;
using System.Threading;
using NLog;

namespace CyveZo.Ratatosk.ResourceManaging
{
	/// <summary>
	/// Named operating-system mutex, so the lock is shared between processes with the same name.
	/// </summary>
	public class DesktopWaitOnMutex : WaitOnMutex
	{
		private readonly Mutex _mutex;
		bool _didEnter;
		private readonly object _lock = new object();

		public DesktopWaitOnMutex(string mutexName) : base(mutexName)
		{
			// Created without ownership; ownership comes only from SafeWaitOne.
			this._mutex = new Mutex(false, mutexName);
		}

		public override void SafeWaitOne()
		{
			this.SafeWaitOne(Timeout.InfiniteTimeSpan);
		}

		public override void SafeWaitOne(TimeSpan timeout)
		{
			lock (this._lock)
			{
				try
				{
					// WaitOne returns false on timeout, which is turned into an exception below.
					_didEnter = this._mutex.WaitOne(timeout);
				}
				catch (AbandonedMutexException)
				{
					// Ok, weait abandoned - means the last wager died without pulsing the signal
					// The mutex is still owned by this thread, so record that for Dispose.
					_didEnter = true;
					return;
				}

				if (!_didEnter)
				{
					throw new InvalidOperationException("Mutex " + MutexName + " was not acquired " + Environment.StackTrace);
				}
			}
		}

		/// <summary>
		/// Runs on the finalizer thread, where ReleaseMutex fails because a mutex can only be
		/// released by the thread that owns it.
		/// </summary>
		~DesktopWaitOnMutex()
		{
			this.Dispose();
		}

		public override void Dispose()
		{
			try
			{
				lock (this._lock)
				{
					// Release only after a successful wait, because releasing an unowned mutex
					// throws.
					if (_didEnter)
					{
						_didEnter = false;
						this._mutex.ReleaseMutex();
					}
					this._mutex.Close();
					this._mutex.Dispose();
				}
			}
			catch (ApplicationException)
			{
				// Looks like MONO has some issues as usual - don't really know what we do - die in Mono
			}
		}
	}
}
