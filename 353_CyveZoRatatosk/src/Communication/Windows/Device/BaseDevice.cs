/*
 * Defines a device base that leaves opening, reading, writing, flushing and timeouts to subclasses
 * and keeps one shared piece of state: the name of the single owner the device is attached to.
 * Attach accepts an owner only while none is set, and Detach clears it only when the same owner
 * name is given. Dispose runs the subclass Dispose(true) and then suppresses finalization.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using NLog;

namespace CyveZo.Ratatosk.Communication.Windows.Device
{
    internal abstract class BaseDevice : IDevice, IDisposable
    {
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private readonly string _typeName;
		/// <summary>
		/// Null means unattached; IsAttached reads this field.
		/// </summary>
		private string _owner;

        public abstract string DevicePath { get; }

        public abstract IDevice Initialize();
        public abstract void Close();
        public abstract void FlushIncoming();
		public abstract byte[] Read(int bytesToRead);
        public abstract void ResetReadBuffer();
		public abstract Task<AsyncReadResult> ReadAsync(int bytesToRead);
		public abstract void Write(params byte[] data);
		public abstract Task WriteAsync(params byte[] data);
        public abstract TimeSpan SetReadTimeout(TimeSpan timeout);
        public abstract TimeSpan SetWriteTimeout(TimeSpan timeout);

		public virtual bool IsInitialized { get; protected set; }

		public bool IsAttached
		{
			[DebuggerStepThrough]
			get { return _owner != null; }
		}

		public bool WasRebooted { get; set; }

        protected BaseDevice()
		{
			_typeName = GetType().Name;
        }

		public void Attach(string owner)
		{
			if (_owner != null)
				throw new InvalidOperationException($"Device is already attached to '{_owner}'");

			// Assigned only after the already-attached check, so a null owner throws and leaves
			// the device unattached.
			_owner = owner ?? throw new ArgumentNullException("owner");
			
			Logger.Debug("{0}: Attached to '{1}'", _typeName, owner);
		}

		public void Detach(string owner)
		{
			if (owner == null)
				throw new ArgumentNullException("owner");
			if (_owner == null)
				throw new InvalidOperationException("Device is not attached");

			// string.Equals is ordinal and case-sensitive, so detaching "Main" from a device
			// attached to "main" throws below.
			if (owner.Equals(_owner))
			{
				_owner = null;
				Logger.Debug("{0}: Detached from '{1}'", _typeName, owner);
				return;
			}

			throw new InvalidOperationException($"Trying to detach from '{owner}' but device is actually attached to '{_owner}'");
		}

        protected abstract void Dispose(bool disposing);

		/// <inheritdoc />
		public void Dispose()
		{
			Dispose(true);

			// Runs only after Dispose(true) returns; if the subclass throws, finalization is not
			// suppressed.
			GC.SuppressFinalize(this);
		}
	}
}
