/*
 * Reads and writes patient sessions and their fitting storages through the shared SQL data
 * context, with each SQL statement built by Query and run as command text. The write methods sum
 * the rows each statement reports and return true when the total is above zero. Creating or
 * updating a session also inserts those of its fitting storages whose ID is 0. Every read maps
 * rows through CreateSessionFromReader, which runs a second query per session to load its fitting
 * storages, so GetSessions issues one extra query for each row it returns. Deleting a session
 * removes its fitting storages before the session row.
 */
using CyveZo.Fuse2.IStandAloneDataProvider;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using DRANOZA.Patients.StandAlone.SQL;

namespace CyveZo.Fuse3.StandAloneData
{
    internal class SessionRepository : ISessionRepository
    {
        /// <summary>
        /// Set once from the constructor; every query and command in this class goes through this
        /// context.
        /// </summary>
        private IStandaloneSQLDataContext _DataContext;

        public SessionRepository(IStandaloneSQLDataContext dataContext)
        {
            _DataContext = dataContext;
        }

        /// <summary>
        /// Inserts the session row and takes the generated ID, then stamps each new fitting storage
        /// with that ID and the same creationDate. The returned ID is not written back to the
        /// session object.
        /// </summary>
        public async Task<long> CreateSession(Session session, System.DateTime creationDate)
        {
            var cmd = Query.CreateSession(session, creationDate);
            var newSessionId = await _DataContext.ExecuteSQLCommandAndReturnId(cmd.Text, cmd.Parameters, System.Data.CommandType.Text);
            if (session.FittingStorages != null)
            {
                foreach (var fittingStorage in session.FittingStorages)
                {
                    // ID 0 marks a storage that has no row yet, so storages that came from the
                    // database are not inserted again.
                    if (fittingStorage.ID == 0)
                    {
                        cmd = Query.AddFittingStorage(newSessionId, fittingStorage, creationDate);
                        await _DataContext.ExecuteSQLCommand(cmd.Text, cmd.Parameters, System.Data.CommandType.Text);
                    }
                }
            }

            return newSessionId;
        }

        /// <summary>
        /// Removes only the storages of this session whose creation date matches, and returns true
        /// when at least one row was deleted.
        /// </summary>
        public async Task<bool> DeleteFittingStorages(long sessionId, System.DateTime fittingStorageCreateDate)
        {
            var cmd = Query.DeleteFittingStorages(sessionId, fittingStorageCreateDate);
            return await _DataContext.ExecuteSQLCommand(cmd.Text, cmd.Parameters, System.Data.CommandType.Text) > 0;
        }

        /// <summary>
        /// Returns true if either statement removed a row. For example, 2 storage rows and 0
        /// session rows give 2, which is true.
        /// </summary>
        public async Task<bool> DeleteSession(long sessionId)
        {
            // The storages go first, so none is left holding the ID of the removed session.
            var cmd = Query.DeleteFittingStorages(sessionId);
            var result = await _DataContext.ExecuteSQLCommand(cmd.Text, cmd.Parameters, System.Data.CommandType.Text);

            cmd = Query.DeleteSession(sessionId);
            result += await _DataContext.ExecuteSQLCommand(cmd.Text, cmd.Parameters, System.Data.CommandType.Text);

            return result > 0;
        }

        public async Task<Session> GetLatestSession(long patientId)
        {
            var cmd = Query.GetLatestSession(patientId);
            // The cast lets await using dispose the reader asynchronously. It throws
            // InvalidCastException if the context returns any other reader type.
            await using (var reader = (CommandWrappingDataReader)await _DataContext.ExecuteSQLQuery(cmd.Text, cmd.Parameters, System.Data.CommandType.Text))
            {
                // Only the first row is mapped, and null is returned when the query yields no
                // rows.
                if (reader.Read())
                {
                    return await CreateSessionFromReader(reader);
                }
            }
            return null;
        }

        public async Task<Session> GetLatestValidSession(long patientId)
        {
            var cmd = Query.GetLatestValidSession(patientId);
            await using (var reader = (CommandWrappingDataReader)await _DataContext.ExecuteSQLQuery(cmd.Text, cmd.Parameters, System.Data.CommandType.Text))
            {
                if (reader.Read())
                {
                    return await CreateSessionFromReader(reader);
                }
            }
            return null;
        }

        public async Task<Session> GetSession(long sessionId)
        {
            var cmd = Query.GetSession(sessionId);
            await using (var reader = (CommandWrappingDataReader)await _DataContext.ExecuteSQLQuery(cmd.Text, cmd.Parameters, System.Data.CommandType.Text))
            {
                if (reader.Read())
                {
                    return await CreateSessionFromReader(reader);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns an empty list rather than null when the patient has no sessions.
        /// </summary>
        public async Task<IEnumerable<Session>> GetSessions(long patientId)
        {
            var cmd = Query.GetSessions(patientId);
            var sessions = new List<Session>();
            await using (var reader = (CommandWrappingDataReader)await _DataContext.ExecuteSQLQuery(cmd.Text, cmd.Parameters, System.Data.CommandType.Text))
            {
                while (reader.Read())
                {
                    sessions.Add(await CreateSessionFromReader(reader));
                }
            }
            return sessions;
        }

        /// <summary>
        /// Finds the patient's session for the given date and maps only the first matching row. It
        /// returns null when no row matches.
        /// </summary>
        public async Task<Session> LoadPatientSession(long patientId, System.DateTime date)
        {
            var cmd = Query.LoadPatientSessionByDate(patientId, date);
            await using (var reader = (CommandWrappingDataReader)await _DataContext.ExecuteSQLQuery(cmd.Text, cmd.Parameters, System.Data.CommandType.Text))
            {
                if (reader.Read())
                {
                    return await CreateSessionFromReader(reader);
                }
            }
            return null;
        }

        /// <summary>
        /// Maps the current row and then opens a second reader for the fitting storages while the
        /// caller's reader is still open. In GetSessions the connection therefore has two readers
        /// active at once.
        /// </summary>
        private async Task<Session> CreateSessionFromReader(IDataReader reader)
        {
            // AudiogramID and StorageType map a database null to null; the other columns go through
            // Convert, which turns null into 0 or DateTime.MinValue.
            var session = new Session
            {
                ID = System.Convert.ToInt64(reader.ValueOf("ID")),
                PatientID = System.Convert.ToInt64(reader.ValueOf("PatientID")),
                Name = reader.ValueOf("Name")?.ToString(),
                AudiogramID = reader.ValueOf("AudiogramID") == null ? null : System.Convert.ToInt64(reader["AudiogramID"]),
                NotesSubject = reader.ValueOf("NotesSubject")?.ToString(),
                Notes = reader.ValueOf("Notes")?.ToString(),
                CreateDate = System.Convert.ToDateTime(reader.ValueOf("CreateDate")),
                LastModifiedDate = System.Convert.ToDateTime(reader.ValueOf("LastModifiedDate"))
            };
            var query = Query.GetFittingStores(session.ID);
            await using (var storagesReader = (CommandWrappingDataReader)await _DataContext.ExecuteSQLQuery(query.Text, query.Parameters, System.Data.CommandType.Text))
            {
                while (storagesReader.Read())
                {
                    session.FittingStorages.Add(CreateFittingStorageFromReader(storagesReader));
                }
            }
            return session;
        }

        /// <summary>
        /// The value column goes through as byte[], so any non-binary or null value gives a null
        /// FittingStorageValue instead of throwing.
        /// </summary>
        private FittingStorage CreateFittingStorageFromReader(IDataReader reader)
        {
            var fs = new FittingStorage
            {
                ID = System.Convert.ToInt64(reader.ValueOf("ID")),
                SessionID = System.Convert.ToInt64(reader.ValueOf("SessionID")),
                CreateDate = System.Convert.ToDateTime(reader.ValueOf("CreateDate")),
                FittingStorageValue = reader.ValueOf("FittingStorageValue") as byte[],
                DisplayString = reader.ValueOf("DisplayString")?.ToString(),
                StorageType = reader.ValueOf("StorageType") == null ? null : System.Convert.ToInt32(reader.ValueOf("StorageType"))
            };
            return fs;
        }

        /// <summary>
        /// Fitting storages added to an existing session get session.ID and modificationDate as
        /// their creation date. The result is true if the update or any insert affected a row.
        /// </summary>
        public async Task<bool> UpdateSession(Session session, System.DateTime modificationDate)
        {
            var cmd = Query.UpdateSession(session, modificationDate);
            var result = await _DataContext.ExecuteSQLCommand(cmd.Text, cmd.Parameters, System.Data.CommandType.Text);

            if (session.FittingStorages != null)
            {
                foreach (var fittingStorage in session.FittingStorages)
                {
                    if (fittingStorage.ID == 0)
                    {
                        cmd = Query.AddFittingStorage(session.ID, fittingStorage, modificationDate);
                        result += await _DataContext.ExecuteSQLCommand(cmd.Text, cmd.Parameters, System.Data.CommandType.Text);
                    }
                }
            }

            // For example, an update that matches no row plus one inserted storage gives 1, so the
            // result is still true.
            return result > 0;
        }
    }
}
