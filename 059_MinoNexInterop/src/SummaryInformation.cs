/*
 * Wraps a summary information handle. GetSummaryInformation opens it for a package path with an
 * update count, GetProperty reads one property and boxes it by the data type the native call
 * reports, and the SetProperty overloads write typed values. When the handle was opened with a
 * positive update count, Dispose persists the changes before releasing the handle.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace MinoNex.Interop
{
	public static partial class Msi
	{
		[DebuggerNonUserCode]
		public class SummaryInformation : MsiHandle, IDisposable
		{
			/// <summary>
			/// UpdateCount is the count passed when opening; UpdatedCount is moved past it after
			/// persisting so a second Dispose does not persist again.
			/// </summary>
			private int UpdateCount;
			private int UpdatedCount;

			public object GetProperty(SummaryInfoProperty property)
			{
				SummaryInfoDataType type;
				int value;
				FILETIME filetime;

				int bufferSize = DefaultBufferSize;
				StringBuilder stringValue = new StringBuilder(bufferSize);

				Error error = NativeMethods.MsiSummaryInfoGetProperty(Handle, property, out type, out value, out filetime, stringValue, ref bufferSize);
				// Only string values can outgrow the buffer, so the retry adds one slot for the
				// terminating null.
				if (SummaryInfoDataType.String == type && Error.MoreData == error)
				{
					stringValue.EnsureCapacity(++bufferSize);
					error = NativeMethods.MsiSummaryInfoGetProperty(Handle, property, out type, out value, out filetime, stringValue, ref bufferSize);
				}
				Check(error);

				switch (type)
				{
					// A property with no value comes back as null, so GetProperty<T> with a value
					// type T throws for it.
					case SummaryInfoDataType.Empty:
						return null;

					case SummaryInfoDataType.String:
						return stringValue.ToString();

					case SummaryInfoDataType.Integer:
						return value;

					case SummaryInfoDataType.Short:
						return (short)value;

					// Example: a high half of 1 and a low half of -1 give 0x1FFFFFFFF.
					case SummaryInfoDataType.Filetime:
						// Joins the two 32-bit halves into one 64-bit FILETIME. The low half is an
						// int, so it is read as unsigned before widening to keep its top bit from
						// being sign-extended.
						return DateTime.FromFileTime(((long)filetime.dwHighDateTime << 32) + ((long)(uint)filetime.dwLowDateTime));

					default:
						throw new NotImplementedException(string.Format("Unsupported Summary Info DataType {0}", type.ToString()));
				}
			}

			public T GetProperty<T>(SummaryInfoProperty property)
			{
				// For value types this cast is an unbox, so T must match the boxed type exactly:
				// an Integer property read as short throws.
				return (T)GetProperty(property);
			}

			public int PropertyCount
			{
				get
				{
					int count = 0;
					Check(NativeMethods.MsiSummaryInfoGetPropertyCount(Handle, out count));

					return count;
				}
			}

			public static SummaryInformation GetSummaryInformation(string databasePath, int updateCount)
			{
				uint handle;
				// A database handle of 0 makes the native call open the package at databasePath.
				Check(NativeMethods.MsiGetSummaryInformation(0, databasePath, updateCount, out handle));

				return new SummaryInformation(handle, updateCount);
			}

			public void SetProperty(SummaryInfoProperty property, short value)
			{
				FILETIME filetime = new FILETIME();
				Check(NativeMethods.MsiSummaryInfoSetProperty(Handle, property, SummaryInfoDataType.Short, value, ref filetime, null));
			}

			public void SetProperty(SummaryInfoProperty property, int value)
			{
				FILETIME filetime = new FILETIME();
				Check(NativeMethods.MsiSummaryInfoSetProperty(Handle, property, SummaryInfoDataType.Integer, value, ref filetime, null));
			}

			public void SetProperty(SummaryInfoProperty property, string value)
			{
				FILETIME filetime = new FILETIME();
				Check(NativeMethods.MsiSummaryInfoSetProperty(Handle, property, SummaryInfoDataType.String, 0, ref filetime, value));
			}

			public void SetProperty(SummaryInfoProperty property, DateTime value)
			{
				FILETIME filetime = new FILETIME();
				// The 64-bit file time is split into halves; the low half is masked to 32 bits
				// before narrowing to int.
				filetime.dwHighDateTime = (int)((long)(value.ToFileTime()) >> 32);
				filetime.dwLowDateTime = (int)((long)(value.ToFileTime()) & 0xFFFFFFFF);

				Check(NativeMethods.MsiSummaryInfoSetProperty(Handle, property, SummaryInfoDataType.Filetime, 0, ref filetime, null));
			}
		
			protected override void Dispose(bool disposing)
			{
				try
				{
					// Persist only when opened for update and not already persisted.
					if (disposing && this.UpdateCount > 0 && this.UpdateCount >= this.UpdatedCount)
					{
						Check(NativeMethods.MsiSummaryInfoPersist(Handle));
						this.UpdatedCount = this.UpdateCount + 1;
					}
				}
				finally
				{
					// The handle is released even if persisting throws.
					base.Dispose(disposing);
				}
			}

			#region Private Members

			internal SummaryInformation(uint handle, int UpdateCount) : base(handle)
			{
				this.UpdateCount = UpdateCount;
			}

			#endregion
		}
	}
}
