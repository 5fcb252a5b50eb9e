using System;

namespace MinoNex.Interop
{
	public static partial class Msi
	{
		/// <summary>
		/// An installer handle (session, database, view, record, summary information); disposing it
		/// closes the handle.
		/// </summary>
		public abstract class MsiHandle : IDisposable
		{
			internal MsiHandle(uint handle)
			{
				Handle = handle;
			}

			public uint Handle { get; private set; }

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			protected virtual void Dispose(bool disposing)
			{
				if (Handle != 0)
				{
					NativeMethods.MsiCloseHandle(Handle);
					Handle = 0;
				}
			}
		}
	}
}
