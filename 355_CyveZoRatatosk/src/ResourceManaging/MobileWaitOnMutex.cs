using System;
using System.Threading;

namespace CyveZo.Ratatosk.ResourceManaging
{
    /// <summary>
    /// Unnamed mutex, so the lock is never shared with other processes or other instances.
    /// </summary>
    public class MobileWaitOnMutex : WaitOnMutex
	{
		private readonly Mutex _mutex;
		bool _mustDispose;
		private readonly object _lock = new object();

		public MobileWaitOnMutex(string mutexName) : base(mutexName)
		{
			this._mutex = new Mutex(false);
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
					// The timeout result is ignored; the caller continues whether or not the mutex
					// was acquired.
					this._mutex.WaitOne(timeout);
				}
				catch (AbandonedMutexException)
				{
					// Ok, wait abandoned - means the last wager died without pulsing the signal
					// So what can we do about it, right - nothing!
				}
				// Set even after a timeout, so a later release can throw because the mutex is not
				// owned.
				this._mustDispose = true;
			}
		}

		/// <summary>
		/// The finalizer runs on another thread, where ReleaseMutex throws because that thread does
		/// not own the mutex.
		/// </summary>
		~MobileWaitOnMutex()
		{
			// Destructor in class to allow release of mutex after 
			// variable has been released on the stack
			if (this._mustDispose)
			{
				try
				{
					this._mutex.ReleaseMutex();
					this._mutex.Close();
				}
				catch (ApplicationException)
				{
					// Looks like MONO has some issues as usual - don't really know what we do - die in Mono
				}
			}
			this._mustDispose = false;
		}

		public override void Dispose()
		{
			if (this._mustDispose)
			{
				this._mutex.ReleaseMutex();
				this._mutex.Close();
			}
			this._mustDispose = false;
		}
	}
}
