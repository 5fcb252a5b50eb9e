/*
 * Declares contracts for records: every record exposes an ID, a dirty flag and a deletion event,
 * and data items add a creation date plus Save, Delete and Reload.
 */
using System;

namespace CyveZo.Fuse.StandaloneDomain
{
	#region Interfaces

	public interface IStandaloneRecord
	{
		event EventHandler OnDeleted;
		int ID { get; }
		bool IsDirty { get; }
	}

	public interface IStandAloneDataItem : IStandaloneRecord
	{
		DateTime? CreateDate { get; set; }

		void Save();
		void Delete();
		void Reload();
	}

	public interface ISAHostObject : IStandaloneRecord
	{
		int StorageType { get; set; }
	}

	/// <summary>
	/// It repeats CreateDate but gets no Save, Delete or Reload.
	/// </summary>
	public interface ISASessionItem : IStandaloneRecord
	{
		int SessionID { get; }
		DateTime? CreateDate { get; set; }
	}

	public interface ISAAudiogramItem : IStandaloneRecord
	{
		int AudiogramID { get; set; }
	}

	public interface ISACurveItem : IStandaloneRecord
	{
		int CurveID { get; set; }
	}

	/// <summary>
	/// Only patient items get the persistence methods.
	/// </summary>
	public interface ISAPatientItem : IStandAloneDataItem
	{
		int PatientID { get; }
	}

	#endregion
}
