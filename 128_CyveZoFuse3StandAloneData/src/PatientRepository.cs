/*
 * Stores and loads patient records through an injected SQL data context. Each public method gets
 * its SQL text and parameters from Query, runs them on the context, and maps the rows into
 * Patient, SimplePatient or Session objects. Every reader is released in a finally block, even
 * when mapping throws. GetPatients runs one extra session query per patient row while the outer
 * reader is still open. Recent-patient lookup, export and import are not supported and throw
 * NotSupportedException.
 */
using System;
using System.Linq;
using CyveZo.Fuse2.IStandAloneDataProvider;

namespace CyveZo.Fuse3.StandAloneData;

internal class PatientRepository: CyveZo.Fuse2.IStandAloneDataProvider.IPatientRepository
{
    /// <summary>
    /// Injected once and never replaced; the repository keeps no other state, so each call goes
    /// straight to the database.
    /// </summary>
    private CyveZo.Fuse2.IStandAloneDataProvider.IStandaloneSQLDataContext _DataContext;

    public PatientRepository(CyveZo.Fuse2.IStandAloneDataProvider.IStandaloneSQLDataContext dataContext)
    {
        _DataContext = dataContext;
    }

    /// <summary>
    /// creationDate is passed to Query separately rather than read from the patient, and the id
    /// returned is whatever the context's insert call yields.
    /// </summary>
    public async System.Threading.Tasks.Task<long> CreatePatient(CyveZo.Fuse2.IStandAloneDataProvider.Patient patient, System.DateTime creationDate)
    {
        var q = Query.CreatePatient(patient, creationDate);
        var newPatientID = await _DataContext.ExecuteSQLCommandAndReturnId(q.Text, q.Parameters, System.Data.CommandType.Text);
        return newPatientID;
    }

    public async System.Threading.Tasks.Task<bool> DeletePatient(long patientId)
    {
        var q = Query.DeletePatient(patientId);
        var rowsDeleted = await _DataContext.ExecuteSQLCommand(q.Text, q.Parameters, System.Data.CommandType.Text);
        // A missing id gives 0 rows and so returns false instead of throwing; any positive count
        // counts as success.
        return rowsDeleted > 0;
    }

    public async System.Threading.Tasks.Task<CyveZo.Fuse2.IStandAloneDataProvider.Patient> GetPatient(long patientId)
    {
        var query = Query.GetPatient(patientId);
        // The cast with "as" gives the finally block a reader it can dispose asynchronously. Only
        // the first row is read, so if several rows match, the first one wins.
        var reader = await _DataContext.ExecuteSQLQuery(query.Text, query.Parameters, System.Data.CommandType.Text) as DRANOZA.Patients.StandAlone.SQL.CommandWrappingDataReader;
        try
        {
            // An empty result gives null, not an exception.
            return reader.Read() ? GetPatientFromReader(reader) : null;
        }
        finally
        {
            if (reader != null)
            {
                await reader.DisposeAsync();
            }
        }
    }

    public async System.Threading.Tasks.Task<CyveZo.Fuse2.IStandAloneDataProvider.Patient> GetPatientFromGuid(System.Guid patientGuid)
    {
        // Same flow as GetPatient, but the lookup key is the patient GUID instead of the numeric
        // id.
        var query = Query.GetPatientFromGuid(patientGuid);
        var reader = await _DataContext.ExecuteSQLQuery(query.Text, query.Parameters, System.Data.CommandType.Text) as DRANOZA.Patients.StandAlone.SQL.CommandWrappingDataReader;
        try
        {
            return reader.Read() ? GetPatientFromReader(reader) : null;
        }
        finally
        {
            if (reader != null)
            {
                await reader.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// Nullable dates become null when ValueOf returns null. Picture and Guid are tested for DBNull
    /// by ordinal instead, and a null Guid column maps to Guid.Empty. ParseMedicalHistory is called
    /// only after every property, MedicalHistory included, has been assigned.
    /// </summary>
    private CyveZo.Fuse2.IStandAloneDataProvider.Patient GetPatientFromReader(System.Data.IDataReader reader)
    {
        var patient = new CyveZo.Fuse2.IStandAloneDataProvider.Patient
        {
            ID = Convert.ToInt64(reader.ValueOf("ID")),
            PatientNumber = reader.ValueOf("PatientNumber")?.ToString(),
            CreateDate = reader.ValueOf("CreateDate") == null ? null : Convert.ToDateTime(reader.ValueOf("CreateDate")),
            FirstName = reader.ValueOf("FirstName")?.ToString(),
            LastName = reader.ValueOf("LastName")?.ToString(),
            MiddleName = reader.ValueOf("MiddleName")?.ToString(),
            Gender = Convert.ToInt16(reader.ValueOf("Gender")),
            BirthDate = reader.ValueOf("BirthDate") == null ? null : Convert.ToDateTime(reader.ValueOf("BirthDate")),
            Address1 = reader.ValueOf("Address1")?.ToString(),
            Address2 = reader.ValueOf("Address2")?.ToString(),
            Address3 = reader.ValueOf("Address3")?.ToString(),
            Province = reader.ValueOf("Province")?.ToString(),
            PostalCode = reader.ValueOf("PostalCode")?.ToString(),
            City = reader.ValueOf("City")?.ToString(),
            PhoneCell = reader.ValueOf("PhoneCell")?.ToString(),
            PhoneHome = reader.ValueOf("PhoneHome")?.ToString(),
            PhoneWork = reader.ValueOf("PhoneWork")?.ToString(),
            MedicalHistory = reader.ValueOf("MedicalHistory")?.ToString(),
            InsuranceCompany = reader.ValueOf("InsuranceCompany")?.ToString(),
            InsuranceNumber = reader.ValueOf("InsuranceNumber")?.ToString(),
            Audiologist = reader.ValueOf("Audiologist")?.ToString(),
            Picture = reader.IsDBNull(reader.GetOrdinal("Picture")) ? null : reader["Picture"] as byte[],
            Email = reader.ValueOf("Email")?.ToString(),
            Guid = reader.IsDBNull(reader.GetOrdinal("Guid")) ? Guid.Empty : reader.GetGuid(reader.GetOrdinal("Guid")),
            NextVisitDate = reader.ValueOf("NextVisitDate") == null ? null : Convert.ToDateTime(reader.ValueOf("NextVisitDate")),
            LastVisitDate = reader.ValueOf("LastModifiedDate") == null ? null : Convert.ToDateTime(reader.ValueOf("LastModifiedDate"))
        };
        patient.ParseMedicalHistory();
        return patient;
    }


    public async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<CyveZo.Fuse2.IStandAloneDataProvider.SimplePatient>> GetPatients()
    {
        var query = Query.GetPatients();

        var patients = new System.Collections.Generic.List<CyveZo.Fuse2.IStandAloneDataProvider.SimplePatient>();

        var reader = await _DataContext.ExecuteSQLQuery(query.Text, query.Parameters, System.Data.CommandType.Text) as DRANOZA.Patients.StandAlone.SQL.CommandWrappingDataReader;
        try
        {
            while (reader.Read())
            {
                // One session query runs for each patient row, so N patients cost N+1 queries; for
                // example, 3 patients run 4 queries.
                var lastSessionQuery = Query.GetLatestSession(Convert.ToInt64(reader.ValueOf("ID")));
                CyveZo.Fuse2.IStandAloneDataProvider.Session lastSession = null;
                DRANOZA.Patients.StandAlone.SQL.CommandWrappingDataReader sessionReader = null;
                try
                {
                    sessionReader = await _DataContext.ExecuteSQLQuery(lastSessionQuery.Text, lastSessionQuery.Parameters, System.Data.CommandType.Text) as DRANOZA.Patients.StandAlone.SQL.CommandWrappingDataReader;
                    // Only the first row of the session result is used; a patient with no sessions
                    // keeps lastSession null.
                    lastSession = sessionReader.Read() ? CreateSessionFromReader(sessionReader) : null;
                }
                finally
                {
                    // Each session reader is disposed before the next patient row is read, so at
                    // most one nested reader is open at a time.
                    if (sessionReader != null)
                        await sessionReader.DisposeAsync();
                }

                // With no session, SessionDate falls back to DateTime.MinValue. IsSelected always
                // starts false.
                patients.Add(new CyveZo.Fuse2.IStandAloneDataProvider.SimplePatient
                {
                    ID = Convert.ToInt64(reader.ValueOf("ID")),
                    FirstName = reader.ValueOf("FirstName")?.ToString(),
                    LastName = reader.ValueOf("LastName")?.ToString(),
                    DateOfBirth = Convert.ToDateTime(reader.ValueOf("BirthDate")),
                    CreateDate = Convert.ToDateTime(reader.ValueOf("CreateDate")),
                    SessionDate = lastSession?.LastModifiedDate ?? System.DateTime.MinValue,
                    Picture = reader.ValueOf("Picture") as byte[],
                    IsSelected = false
                });
            }

            // Sorting happens in memory after every row is read. OrderBy is stable, so equal last
            // names keep database order, and null last names sort first. ToList builds the result
            // before the finally block disposes the reader.
            return patients.OrderBy(p => p.LastName).ToList();
        }
        finally
        {
            if (reader != null)
            {
                await reader.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// The method is not async, so the exception is thrown at call time rather than surfacing as a
    /// faulted task on await.
    /// </summary>
    public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<CyveZo.Fuse2.IStandAloneDataProvider.SimplePatient>> GetRecentPatients(int numberOfPatients)
    {
        throw new System.NotSupportedException();
    }

    public async System.Threading.Tasks.Task<bool> UpdatePatient(CyveZo.Fuse2.IStandAloneDataProvider.Patient patient)
    {
        var q = Query.UpdatePatient(patient);
        var rowsAffected = await _DataContext.ExecuteSQLCommand(q.Text, q.Parameters, System.Data.CommandType.Text);
        // Like DeletePatient, a patient whose id matches no row yields false rather than an error.
        return rowsAffected > 0;
    }

    /// <summary>
    /// Throws synchronously at call time, as GetRecentPatients does.
    /// </summary>
    public System.Threading.Tasks.Task<System.Xml.Linq.XElement> Export(long[] patientIds)
    {
        throw new System.NotSupportedException();
    }

    /// <summary>
    /// Throws synchronously; no XML is read.
    /// </summary>
    public System.Threading.Tasks.Task<bool> Import(System.Xml.Linq.XElement element)
    {
        throw new System.NotSupportedException();
    }

    /// <summary>
    /// Maps a session row. Its LastModifiedDate is what GetPatients
    /// uses as the session date.
    /// </summary>
    private static CyveZo.Fuse2.IStandAloneDataProvider.Session CreateSessionFromReader(System.Data.IDataReader reader)
    {
        // The (long?) cast gives both branches of the conditional the same nullable type, so a
        // missing audiogram stays null instead of becoming 0.
        var session = new CyveZo.Fuse2.IStandAloneDataProvider.Session
        {
            ID = Convert.ToInt64(reader.ValueOf("ID")),
            PatientID = Convert.ToInt64(reader.ValueOf("PatientID")),
            CreateDate = Convert.ToDateTime(reader.ValueOf("CreateDate")),
            LastModifiedDate = Convert.ToDateTime(reader.ValueOf("LastModifiedDate")),
            Name = reader.ValueOf("Name")?.ToString(),
            NotesSubject = reader.ValueOf("NotesSubject")?.ToString(),
            Notes = reader.ValueOf("Notes")?.ToString(),
            AudiogramID = reader.ValueOf("AudiogramID") == null ? (long?)null : Convert.ToInt64(reader.ValueOf("AudiogramID")),
        };
        return session;
    }
}
