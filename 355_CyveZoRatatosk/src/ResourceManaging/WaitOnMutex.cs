/*
 * Base for mutex handles: SafeWaitOne acquires the mutex, and Dispose releases it. Subclasses
 * receive the mutex name through MutexName.
 */
using System;

namespace CyveZo.Ratatosk.ResourceManaging
{
	public abstract class WaitOnMutex : IDisposable
	{
		protected readonly string MutexName;

		public WaitOnMutex(string mutexName)
		{
			this.MutexName = mutexName;
		}

		public abstract void SafeWaitOne();
		public abstract void SafeWaitOne(TimeSpan timeout);

		public abstract void Dispose();
	}
}
