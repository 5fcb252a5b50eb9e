using System.Collections;
using System.Collections.Generic;

namespace MinoNex.Interop
{
	public static partial class Msi
	{
		/// <summary>
		/// A query opened on a database (<see cref="Database.OpenView"/>): executed, then fetched
		/// record by record; disposing it closes the query.
		/// </summary>
		public class View : MsiHandle, IView
		{
			internal View(uint handle)
				: base(handle)
			{}

			/// <summary>
			/// Executes the query with its parameters: one <see cref="Record"/>, or the values of
			/// the query's parameter markers in order (integers or strings).
			/// </summary>
			public View Execute(params object[] parameters)
			{
				if (parameters == null || parameters.Length == 0)
					return Execute();

				Record record = parameters.Length == 1 ? parameters[0] as Record : null;
				if (record != null)
				{
					Check(NativeMethods.MsiViewExecute(Handle, record.Handle));
					return this;
				}

				using (record = Record.FromValues(parameters))
				{
					Check(NativeMethods.MsiViewExecute(Handle, record.Handle));
				}
				return this;
			}

			public View Execute()
			{
				Check(NativeMethods.MsiViewExecute(Handle, 0));
				return this;
			}

			/// <summary>
			/// The next record of the result, or null after the last.
			/// </summary>
			public Record Fetch()
			{
				uint record;
				Error error = NativeMethods.MsiViewFetch(Handle, out record);
				if (Error.NoMoreItems == error)
					return null;
				Check(error);
				return new Record(record);
			}

			public string[] GetColumnNames()
			{
				return GetColumnInfo(ColumnInfo.Names);
			}

			public string[] GetColumnTypes()
			{
				return GetColumnInfo(ColumnInfo.Types);
			}

			private string[] GetColumnInfo(ColumnInfo info)
			{
				uint handle;
				Check(NativeMethods.MsiViewGetColumnInfo(Handle, info, out handle));
				using (Record record = new Record(handle))
				{
					string[] columns = new string[record.FieldCount];
					for (int i = 0; i < columns.Length; ++i)
						columns[i] = record.GetString(i + 1);
					return columns;
				}
			}

			public void Modify(ModifyMode modifyMode, Record record)
			{
				Check(NativeMethods.MsiViewModify(Handle, modifyMode, record.Handle));
			}

			public IEnumerator<IRecord> GetEnumerator()
			{
				for (Record record = Fetch(); record != null; record = Fetch())
					yield return record;
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			protected override void Dispose(bool disposing)
			{
				if (Handle != 0)
					NativeMethods.MsiViewClose(Handle);
				base.Dispose(disposing);
			}
		}
	}
}
