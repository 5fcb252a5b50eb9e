/*
 * Session and fitting-item models built directly from an IDataReader row. Column values are read
 * by name through the SQL ValueOf helper, so the reader must be positioned on a row that has every
 * named column. Sessions hold their fitting items as a list that starts empty.
 */
using System.Data;
using System.Globalization;
using DRANOZA.Patients.Interfaces;
using DRANOZA.Patients.Interfaces.Data;
using SqlExtensions = DRANOZA.Patients.StandAlone.SQL.Extensions;

namespace DRANOZA.Patients.StandAlone;

public class Session
{
    public Session()
    {
    }

    /// <summary>
    /// A NULL ID, PatientId, NotesSubject or Notes becomes a null string, through ValueOf returning
    /// null.
    /// </summary>
    public Session(IDataReader reader)
    {
        Id = SqlExtensions.ValueOf(reader, "ID")?.ToString();
        PatientId = SqlExtensions.ValueOf(reader, "PatientId")?.ToString();
        CreateDate = Extensions.ToUniversalDateTime(SqlExtensions.ValueOf(reader, "CreateDate"));
        LastModifiedDate = Extensions.ToUniversalDateTime(SqlExtensions.ValueOf(reader, "LastModifiedDate"));
        NotesSubject = SqlExtensions.ValueOf(reader, "NotesSubject")?.ToString();
        Notes = SqlExtensions.ValueOf(reader, "Notes")?.ToString();
        // Convert.ToInt32(null) returns 0, so a NULL AudiogramId becomes 0 rather than throwing.
        AudiogramId = Convert.ToInt32(SqlExtensions.ValueOf(reader, "AudiogramId"));
    }

    public string Id { get; set; }
    public int AudiogramId { get; set; }
    public string PatientId { get; set; }
    public DateTime CreateDate { get; set; }
    public DateTime LastModifiedDate { get; set; }
    public string NotesSubject { get; set; }
    public string Notes { get; set; }
    public IEnumerable<StandAloneFittingItem> FittingItems { get; set; } = new List<StandAloneFittingItem>();
}

/// <summary>
/// One stored fitting record read from a row; it fills the inherited FittingItem properties.
/// </summary>
public class StandAloneFittingItem : FittingItem
{
    public StandAloneFittingItem(IDataReader reader)
    {
        Id = Convert.ToInt32(SqlExtensions.ValueOf(reader, "ID"));
        SessionId = Convert.ToInt32(SqlExtensions.ValueOf(reader, "SessionId"));
        // A NULL CreateDate becomes DateTime.MinValue, because Convert.ToDateTime(null) returns
        // it.
        CreateDate = Convert.ToDateTime(SqlExtensions.ValueOf(reader, "CreateDate"), CultureInfo.InvariantCulture);
        Display = SqlExtensions.ValueOf(reader, "DisplayString")?.ToString();
        // The raw column is read directly; a non-null value that is not a byte array, such as
        // text, also ends up null through the as cast.
        Data = reader.IsDBNull(reader.GetOrdinal("FittingStorageValue"))
            ? null
            : reader["FittingStorageValue"] as byte[];
        // StorageType is cast to DataType without a range check, so unknown integers pass through
        // as undefined enum values.
        DataType = (DataType)Convert.ToInt32(SqlExtensions.ValueOf(reader, "StorageType"));
    }
}
