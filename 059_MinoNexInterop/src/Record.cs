using System.IO;
using System.Text;

namespace MinoNex.Interop
{
	public static partial class Msi
	{
		/// <summary>
		/// An installer record: numbered fields (from 1; field 0 holds a format string) of strings,
		/// integers or streams.
		/// </summary>
		public class Record : MsiHandle, IRecord
		{
			internal Record(uint handle)
				: base(handle)
			{}

			/// <summary>
			/// Creates a record of the given number of fields.
			/// </summary>
			public Record(int fieldCount)
				: base(NativeMethods.MsiCreateRecord(fieldCount))
			{}

			/// <summary>
			/// A record of the given values in fields 1, 2, ...: integers (a bool as 1 or 0) or
			/// strings; a null leaves its field null.
			/// </summary>
			public static Record FromValues(params object[] values)
			{
				Record record = new Record(values.Length);
				for (int i = 0; i < values.Length; ++i)
				{
					if (values[i] is int || values[i] is bool)
						record.SetInteger(i + 1, System.Convert.ToInt32(values[i]));
					else if (values[i] != null)
						record.SetString(i + 1, values[i].ToString());
				}
				return record;
			}

			public int FieldCount
			{
				get { return NativeMethods.MsiRecordGetFieldCount(Handle); }
			}

			public void ClearData()
			{
				Check(NativeMethods.MsiRecordClearData(Handle));
			}

			public int DataSize(int field)
			{
				return NativeMethods.MsiRecordDataSize(Handle, field);
			}

			public int GetInteger(int field)
			{
				return NativeMethods.MsiRecordGetInteger(Handle, field);
			}

			public string GetString(int field)
			{
				int length = DefaultBufferSize;
				StringBuilder value = new StringBuilder(length);
				Error error = NativeMethods.MsiRecordGetString(Handle, field, value, ref length);
				if (Error.MoreData == error)
				{
					value.EnsureCapacity(++length);
					error = NativeMethods.MsiRecordGetString(Handle, field, value, ref length);
				}
				Check(error);
				return value.ToString(0, length);
			}

			public bool IsNull(int field)
			{
				return NativeMethods.MsiRecordIsNull(Handle, field);
			}

			public byte[] ReadStream(int field, int bufferSize)
			{
				byte[] buffer = new byte[bufferSize];
				int length = bufferSize;
				Check(NativeMethods.MsiRecordReadStream(Handle, field, buffer, ref length));
				if (length < bufferSize)
				{
					System.Array.Resize(ref buffer, length);
				}
				return buffer;
			}

			public byte[] ReadStream(int field)
			{
				return ReadStream(field, DataSize(field));
			}

			public void SetInteger(int field, int value)
			{
				Check(NativeMethods.MsiRecordSetInteger(Handle, field, value));
			}

			public void SetStream(int field, string filePath)
			{
				if (!File.Exists(filePath))
					throw new FileNotFoundException(filePath);
				Check(NativeMethods.MsiRecordSetStream(Handle, field, filePath));
			}

			public void SetString(int field, string value)
			{
				Check(NativeMethods.MsiRecordSetString(Handle, field, value));
			}
		}
	}
}
