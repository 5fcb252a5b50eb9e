/*
 * Stores and loads patients, sessions, fitting items and audiograms through one injected SQL data
 * context, and moves whole patients in and out as XML. Each operation builds a Query, runs its
 * text and parameters through the context, and maps reader rows into Patient, Session,
 * StandAloneFittingItem or audiogram objects. Audiograms are read as a chain: an audiogram id,
 * then its curves, then each curve's points, with nested queries run while the outer reader is
 * still open. Multi-step writes such as CreateAudiograms, DeletePatient, DeleteAudiograms and
 * ImportPatients wrap their commands between BeginTransaction and EndTransaction(true). Import
 * re-creates rows under new database ids by recording each new id on the deserialized object, so
 * audiograms must be imported before their curves and sessions.
 */
using DRANOZA.Business.Packages.Common;
using DRANOZA.Patients.Interfaces;
using DRANOZA.Patients.Interfaces.Data;
using DRANOZA.Patients.StandAlone.SQL;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace DRANOZA.Patients.StandAlone
{
    /// <summary>
    /// Keeps no state beyond the injected data context. Every query, command and transaction in
    /// this class runs on that one context, so a transaction opened by one method also covers the
    /// nested helper calls it makes.
    /// </summary>
    internal class PatientManager : IPatientManager
    {
        /// <summary>
        /// Owned by this manager: Dispose disposes it, so the manager must not outlive the
        /// context's intended use.
        /// </summary>
        private readonly IPatientSQLDataContext _SQLDataContext;

        public PatientManager(IPatientSQLDataContext sqlDataContext)
        {
            this._SQLDataContext = sqlDataContext;
        }
        /// <summary>
        /// Reads the first column of the first row as a 64-bit count. An empty result set yields 0
        /// rather than throwing.
        /// </summary>
        public async Task<long> CountPatients()
        {
            await using (var reader = (CommandWrappingDataReader)await _SQLDataContext.ExecuteSQLQuery(Query.CountPatients().Text, null, CommandType.Text))
            {
                return await reader.ReadAsync() ? reader.GetInt64(0) : 0L;
            }
        }
        public async Task<IEnumerable<IPatient>> GetPatients(int startIndex = 0, int count = int.MaxValue, PatientsSortOrder sortOrder = PatientsSortOrder.LastVisitDescending)
        {
            List<IPatient> patients = new List<IPatient>();

            // With the default count of int.MaxValue, the unpaged query is used and startIndex is
            // ignored. Any other count asks Query for a range built from count and startIndex; for
            // example, startIndex 20 and count 10 requests the window starting at 20.
            var query = count == int.MaxValue ? Query.GetAllPatients(sortOrder) : Query.GetPatientsRange(count, startIndex, sortOrder);

            await using (var reader = (CommandWrappingDataReader)await _SQLDataContext.ExecuteSQLQuery(query.Text, query.Parameters, CommandType.Text))
            {
                while (await reader.ReadAsync())
                {
                    // One Patient is built per row, in the order the query returns them, which is
                    // where sortOrder takes effect.
                    patients.Add(new Patient(reader));
                }
                return patients;
            }
        }

        /// <summary>
        /// Load existing patients based on search criteria
        /// </summary>
        /// <param name="searchTerm"></param>
        /// <returns></returns>
        public async Task<IEnumerable<IPatient>> GetPatients(string searchTerm)
        {
            List<IPatient> patients = new List<IPatient>();

            // The search term goes to Query.GetPatients unchanged; this method adds no filtering
            // of its own.
            var query = Query.GetPatients(searchTerm);

            await using (var reader = (CommandWrappingDataReader)await _SQLDataContext.ExecuteSQLQuery(query.Text, query.Parameters, CommandType.Text))
            {
                while (await reader.ReadAsync())
                {
                    patients.Add(new Patient(reader));
                }
                return patients;
            }
        }

        /// <summary>
        /// Loads all sessions for particular patient id
        /// </summary>
        /// <param name="patientId"></param>
        /// <param name="includeFittingInfo">flag to fetch sessions with fitting related info or not</param>
        /// <returns></returns>
        public async Task<IEnumerable<Session>> LoadSessions(string patientId, bool includeFittingInfo = true, bool isRemoveDuplicates = true)
        {
            List<Session> sessions = new List<Session>();

            var query = Query.LoadSessions(patientId);

            await using (var sessionReader = (CommandWrappingDataReader)await _SQLDataContext.ExecuteSQLQuery(query.Text, query.Parameters, CommandType.Text))
            {
                while (await sessionReader.ReadAsync())
                {
                    // Sessions are added in reader order, before any fitting work for that
                    // session, so the list keeps every session even if fitting loading is skipped.
                    Session session = new Session(sessionReader);
                    sessions.Add(session);

                    // With isRemoveDuplicates, duplicate fitting items of each session are marked
                    // by a separate command while the session reader is still open. Any exception
                    // from that command is caught and dropped, so the session still loads.
                    if (isRemoveDuplicates)
                    {
                        Query duplicateQuery = Query.MarkDuplicateFittingItems(session.Id);

                        try
                        {
                            await _SQLDataContext.ExecuteSQLCommand(duplicateQuery.Text, duplicateQuery.Parameters, CommandType.Text);
                        }
                        catch { }
                    }

                    // Chooses the loading query that excludes marked duplicates when
                    // isRemoveDuplicates is set, and otherwise the query that returns every
                    // fitting item.
                    Query storageQuery = isRemoveDuplicates ? Query.LoadFittingItemsExcludeDuplicate(session.Id) : Query.LoadFittingItems(session.Id);

                    // With includeFittingInfo false, FittingItems keeps whatever the Session
                    // constructor gave it. Duplicates are still marked above when
                    // isRemoveDuplicates is true.
                    if (includeFittingInfo)
                    {
                        List<StandAloneFittingItem> fittingItems = new List<StandAloneFittingItem>();

                        await using (var fittingReader = (CommandWrappingDataReader)await _SQLDataContext.ExecuteSQLQuery(storageQuery.Text, storageQuery.Parameters, CommandType.Text))
                        {
                            while (await fittingReader.ReadAsync())
                            {
                                fittingItems.Add(new StandAloneFittingItem(fittingReader));
                            }
                            // The whole list is assigned after the loop, so a session with no
                            // fitting rows gets an empty list rather than keeping its previous
                            // value.
                            session.FittingItems = fittingItems;
                        }
                    }
                }
                return sessions;
            }
        }

        public async Task<Audiograms> LoadLatestAudiograms(string patientId)
        {
            // Uses the patient's latest session. When there is none, an empty session id is
            // passed, which makes LoadAudiograms return null.
            var session = await GetLatestSession(patientId);
            return await LoadAudiograms(patientId, session?.Id ?? string.Empty);
        }

        /// <summary>
        /// Returns null for a null or empty sessionId. Otherwise it always returns both a left and
        /// a right Audiogram, whose curves hold no point when no audiogram id row is found.
        /// </summary>
        public async Task<Audiograms> LoadAudiograms(string patientId, string sessionId)
        {
            // Stays null for a null or empty sessionId, and no query is run in that case.
            Audiograms audiograms = null;

            if (!string.IsNullOrEmpty(sessionId))
            {
                audiograms = new Audiograms();
                Audiogram leftAudiogram = new Audiogram(EarSide.Left);
                Audiogram rightAudiogram = new Audiogram(EarSide.Right);
                // Both sides are added before any curve is read, so AddAudiogramCurves can index
                // audiograms by EarSide for either ear.
                audiograms.Add(leftAudiogram.Side, leftAudiogram);
                audiograms.Add(rightAudiogram.Side, rightAudiogram);
                var query = Query.LoadAudiogramIds(patientId, sessionId);
                await using (var audiogramIdsReader = (CommandWrappingDataReader)await _SQLDataContext.ExecuteSQLQuery(query.Text, query.Parameters, CommandType.Text))
                {
                    //NOTE: Ideally, we expect only one sessionId for any particular patient. We are not getting 100% data as per the standard database schema used by created audiograms, which came from applets as well
                    //At the same time, we cannot avoid it as applets were using it and we cannot break it
                    if (await audiogramIdsReader.ReadAsync())
                    {
                        // Only the first audiogram id row is used; further rows for the same
                        // patient and session are not read.
                        string audiogramId = audiogramIdsReader.ValueOf("AudiogramID")?.ToString();
                        var query1 = Query.LoadAudiogram(audiogramId);
                        await using (var audiogramReader = (CommandWrappingDataReader)await _SQLDataContext.ExecuteSQLQuery(query1.Text, query1.Parameters, CommandType.Text))
                        {
                            if (await audiogramReader.ReadAsync())
                            {
                                // The creation date is taken from the audiogram row and set on the
                                // left audiogram. A null CreateDate becomes a null string, which
                                // Convert.ToDateTime turns into DateTime.MinValue.
                                leftAudiogram.CreationDate = Convert.ToDateTime(audiogramReader.ValueOf("CreateDate")?.ToString());
                            }
                            // This call sits outside the ReadAsync check on the audiogram row, so
                            // curves are loaded even when that row is not found.
                            await AddAudiogramCurves(audiograms, audiogramId);
                        }
                    }
                }
            }
            return audiograms;
        }
        /// <summary>
        /// Turns each curve row into a new AudiogramCurve, fills it with points and stores it in
        /// the slot for its type on the audiogram for its ear side. A later row of the same type
        /// and side replaces an earlier one. A curve type not listed in the switch still has its
        /// points loaded but is not stored.
        /// </summary>
        private async Task AddAudiogramCurves(Audiograms audiograms, string audiogramId)
        {
            var query = Query.LoadAudiogramCurves(audiogramId);
            await using (var curveReader = (CommandWrappingDataReader)await _SQLDataContext.ExecuteSQLQuery(query.Text, query.Parameters, CommandType.Text))
            {
                while (await curveReader.ReadAsync())
                {
                    // CurveType and EarSide are stored as integers and cast directly to the enums,
                    // so their numeric values must match the enum members.
                    AudiogramCurveType curveType = (AudiogramCurveType)Convert.ToInt32(curveReader.ValueOf("CurveType"));
                    AudiogramCurve audiogramCurve = new AudiogramCurve(curveType);
                    EarSide earSide = (EarSide)Convert.ToInt32(curveReader.ValueOf("EarSide"));
                    Audiogram audiogram = audiograms[earSide];
                    // Points are loaded while curveReader still sits on this row, because
                    // AddPoints reads the curve's ID column from that reader.
                    await AddPoints(curveReader, audiogramCurve);
                    switch (curveType)
                    {
                        case AudiogramCurveType.AirConduction:
                            audiogram.AirConduction = audiogramCurve;
                            break;
                        case AudiogramCurveType.BoneConduction:
                            audiogram.BoneConduction = audiogramCurve;
                            break;
                        case AudiogramCurveType.MostComfortable:
                            audiogram.MostComfortable = audiogramCurve;
                            break;
                        case AudiogramCurveType.UCL:
                            audiogram.UnComfortableLevel = audiogramCurve;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the curve id from the current row of curveReader, so it must be called before that
        /// reader advances. Each point row is converted and appended to the curve in reader order.
        /// </summary>
        private async Task AddPoints(IDataReader curveReader, AudiogramCurve audiogramCurve)
        {
            var query = Query.LoadAudiogramCurvePoints(curveReader.ValueOf("ID")?.ToString());
            await using (var pointsReader = (CommandWrappingDataReader)await _SQLDataContext.ExecuteSQLQuery(query.Text, query.Parameters, CommandType.Text))
            {
                while (await pointsReader.ReadAsync())
                {
                    AudiogramPoint audiogramPoint = new AudiogramPoint();
                    // Frequency and HearingLevel are narrowed to short, so a stored value outside
                    // -32768 to 32767 throws OverflowException. HearingLevel fills Intensity and
                    // Mask fills MaskingIntensity.
                    audiogramPoint.Frequency = Convert.ToInt16(pointsReader.ValueOf("Frequency"));
                    audiogramPoint.Intensity = Convert.ToInt16(pointsReader.ValueOf("HearingLevel"));
                    audiogramPoint.IsMasked = Convert.ToBoolean(pointsReader.ValueOf("MaskedPoint"));
                    audiogramPoint.IsNoResponse = Convert.ToBoolean(pointsReader.ValueOf("NoResponse"));
                    audiogramPoint.MaskingIntensity = Convert.ToDouble(pointsReader.ValueOf("Mask"));
                    audiogramCurve.AddPoint(audiogramPoint);
                }
            }
        }


        /// <summary>
        /// Load details for a particular patient based on patient id
        /// </summary>
        /// <param name="patientId"></param>
        /// <returns></returns>
        public async Task<IPatient> GetPatient(string patientId)
        {
            // Only the first matching row is used; null is returned when no row matches.
            var query = Query.GetPatient(patientId);
            await using (var reader = (CommandWrappingDataReader)await _SQLDataContext.ExecuteSQLQuery(query.Text, query.Parameters, CommandType.Text))
            {
                if (await reader.ReadAsync())
                {
                    return new Patient(reader);
                }
                return null;
            }
        }

        /// <summary>
        /// Creates new patient, generates new Guid, reads newly inserted id generated by database and fills it in returned PatientInfo object
        /// </summary>
        /// <param name="patient"></param>
        /// <returns></returns>
        public async Task<string> AddNewPatient(IPatient patient)
        {
            // A Guid is generated only when the patient has none, and it is written onto the
            // passed object, so the caller sees it after the call.
            patient.Guid ??= Guid.NewGuid();
            var query = Query.AddPatient(patient);
            // The id returned by the insert is converted to a string, so callers and ImportPatient
            // handle patient ids as strings.
            var currentId = await _SQLDataContext.ExecuteSQLCommandAndReturnId(query.Text, query.Parameters, CommandType.Text);
            return currentId.ToString();
        }

        /// <summary>
        /// Updates existing patient in the database
        /// </summary>
        /// <param name="patient"></param>
        /// <returns></returns>
        public Task UpdatePatient(IPatient patient)
        {
            // Returns the command task without awaiting it, so errors surface where the caller
            // awaits.
            var query = Query.UpdatePatient(patient);
            return _SQLDataContext.ExecuteSQLCommand(query.Text, query.Parameters, CommandType.Text);
        }

        /// <summary>
        /// Add one or more audiograms and also attaches a newly added session to it
        /// </summary>
        /// <param name="audiograms"></param>
        /// <param name="patientId"></param>
        /// <returns></returns>
        public async Task CreateAudiograms(IEnumerable<Audiogram> audiograms, string patientId)
        {
            // Writes nothing and opens no transaction unless at least one audiogram carries data
            // by IsNoDataAudiogram. An empty sequence therefore does nothing.
            if (audiograms.Any(x => !x.IsNoDataAudiogram()))
            {
                await _SQLDataContext.BeginTransaction();
                var audiogramQuery = Query.AddAudiogram();
                // One audiogram row is created for the whole call. Its id is shared by the curves
                // of every audiogram passed in, including audiograms with no data.
                var sessionAudiogramId = (await _SQLDataContext.ExecuteSQLCommandAndReturnId(audiogramQuery.Text, audiogramQuery.Parameters, CommandType.Text)).ToString();
                foreach (var audiogram in audiograms)
                {
                    // Each audiogram's curves are stored under the shared audiogram id together
                    // with that audiogram's Side, which is how left and right are told apart on
                    // load.
                    await CreateAudiogramCurves(audiogram, sessionAudiogramId);
                }
                //NOTE: Create Session in a separate function and associate fitting data if any to it
                //NOTE: Many queries break non atomic nature of bulk operations as expected from SQLStorageClient.ImportStorageSet
                //NOTE: This also breaks existing pattern of Create (Session)
                Session latestSession = await GetLatestSession(patientId, true);

                // Holds the id of the session that will take the new audiogram. This is the latest
                // session's id, and it is replaced below when a new session is created. The "0" is
                // never used, because a null session always leads to CreateSession.
                string audiogramId = latestSession?.Id ?? "0";
                // A new session is created when the patient has none or when the latest one
                // already holds fitting items. For example, if latest session 12 has two fitting
                // items, a new session is created and linked to the new audiogram id; if session
                // 12 has none, it is reused.
                if (latestSession == null || latestSession.FittingItems.Any())
                {
                    audiogramId = (await CreateSession(patientId, sessionAudiogramId)).ToString();
                }

                // When the latest session had fitting items, the newest item of each DataType is
                // copied into the new session. Otherwise the session, whether reused or just
                // created, is pointed at the new audiogram by UpdateSession.
                if (latestSession != null && latestSession.FittingItems.Any())
                {
                    // Note: Tranfer dataheader/data to the latest created session
                    // This is done so that the client's incremental changes are not lost
                    // The last created session in db is not same as latest session in client, so need to transfer the initial/older fitting data

                    var fittings = latestSession.FittingItems
                    .GroupBy(x => x.DataType)
                    .Select(x => x.OrderByDescending(y => y.CreateDate).First());

                    // One local timestamp is shared by every copied item, so the copies all carry
                    // the same CreateDate.
                    var createDate = DateTime.Now;
                    foreach (var fitting in fittings)
                    {
                        fitting.CreateDate = createDate;
                        // Changes the loaded items in place so they are inserted under the new
                        // session id. fittings is a deferred query, so AddFittingItems evaluates
                        // the per-type choice again over the updated dates.
                        fitting.SessionId = int.Parse(audiogramId); // New Session/Audiogram id
                    }

                    var insertFittingsQuery = Query.AddFittingItems(fittings);
                    await _SQLDataContext.ExecuteSQLCommand(insertFittingsQuery.Text, insertFittingsQuery.Parameters, CommandType.Text);
                }
                else
                {
                    // Arguments are the new audiogram id first and the session id second, matching
                    // UpdateSession's parameter order.
                    await UpdateSession(sessionAudiogramId, audiogramId);
                }

                // Ends the transaction with true only after the audiogram, its curves and the
                // session changes above have all been issued.
                await _SQLDataContext.EndTransaction(true);
            }
        }
        /// <summary>
        /// Links an existing session to an audiogram id; the audiogram id comes first.
        /// </summary>
        private Task UpdateSession(string audiogramId, string sessionId)
        {
            var query = Query.UpdateSession(audiogramId, sessionId);
            return _SQLDataContext.ExecuteSQLCommand(query.Text, query.Parameters, CommandType.Text);
        }
        /// <summary>
        /// Inserts a session tied to the given audiogram id and returns the id of the new session.
        /// </summary>
        private Task<int> CreateSession(string patientId, string audiogramId)
        {
            var query = Query.AddSession(patientId, audiogramId);
            return _SQLDataContext.ExecuteSQLCommandAndReturnId(query.Text, query.Parameters, CommandType.Text);
        }
        /// <summary>
        /// Used by import to keep the session's original creation and modification dates instead of
        /// the ones the plain overload would give it.
        /// </summary>
        private Task<int> CreateSession(string patientId, string audiogramId, DateTime createDate, DateTime lastModifiedDate)
        {
            var query = Query.AddSession(patientId, audiogramId, createDate, lastModifiedDate);
            return _SQLDataContext.ExecuteSQLCommandAndReturnId(query.Text, query.Parameters, CommandType.Text);
        }
        /// <summary>
        /// Tries the four curve slots in a fixed order. A null slot, or a curve left with no points
        /// after NaN removal, writes no curve row.
        /// </summary>
        private async Task CreateAudiogramCurves(Audiogram audiogram, string audiogramId)
        {
            List<IAudiogramCurve> audiogramCurves = new List<IAudiogramCurve>() { audiogram.AirConduction, audiogram.BoneConduction, audiogram.MostComfortable, audiogram.UnComfortableLevel };
            foreach (IAudiogramCurve curve in audiogramCurves)
            {
                if (curve != null)
                {
                    // NOTE: 'NaN' curve points may be present in the curve data.
                    // Remove the 'NaN' curve points before storing the curve.
                    var nanPoints = curve.CurvePoints?.Where(x => double.IsNaN(x.Intensity)).ToList();
                    if (nanPoints == null)
                    {
                        nanPoints = new List<IPoint>();
                    }
                    // NaN points are gathered into a separate list first, so CurvePoints is not
                    // changed while it is being enumerated. For example, intensities 10, NaN, 20
                    // leave 10 and 20. The caller's curve object itself is changed.
                    nanPoints.ForEach(x =>
                    {
                        curve.CurvePoints?.Remove(x);
                    });

                    // Only curves that still have points get a curve row; the id returned for that
                    // row links the points inserted next.
                    if (curve.CurvePoints?.Any() == true)
                    {
                        var query = Query.AddAudiogramCurve(audiogramId, curve, audiogram.Side);
                        int curveId = await _SQLDataContext.ExecuteSQLCommandAndReturnId(query.Text, query.Parameters, CommandType.Text);
                        await CreateAudiogramCurvePoints(curve, curveId);
                    }
                }
            }
        }

        /// <summary>
        /// All points of the curve are inserted by a single command under the given curve id.
        /// </summary>
        private Task CreateAudiogramCurvePoints(IAudiogramCurve curve, int curveId)
        {
            var query = Query.AddAudiogramCurvePoints(curveId, curve);
            return _SQLDataContext.ExecuteSQLCommand(query.Text, query.Parameters, CommandType.Text);
        }

        /// <summary>
        /// returns latest inserted session ID for the patient and null if session is not found
        /// </summary>
        /// <param name="patientId"></param>
        /// <returns></returns>
        public async Task<Session> GetLatestSession(string patientId, bool includeFittingInfo = false)
        {
            // The session reader is opened outside the try block, but it is disposed in the
            // finally block below.
            var query = Query.GetLatestSession(patientId);
            var reader = (CommandWrappingDataReader)await _SQLDataContext.ExecuteSQLQuery(query.Text, query.Parameters, CommandType.Text);
            Session session = null;
            CommandWrappingDataReader fittingReader = null;
            try
            {
                if (await reader.ReadAsync())
                {
                    session = new Session(reader);
                    var storageQuery = Query.LoadFittingItems(session.Id);
                    // When includeFittingInfo is set, fitting items are loaded with the query that
                    // does not exclude marked duplicates, so CreateAudiograms sees every stored
                    // item.
                    if (includeFittingInfo)
                    {
                        List<StandAloneFittingItem> fittingItems = new List<StandAloneFittingItem>();
                        fittingReader = (CommandWrappingDataReader)await _SQLDataContext.ExecuteSQLQuery(storageQuery.Text, storageQuery.Parameters, CommandType.Text);
                        while (await fittingReader.ReadAsync())
                        {
                            fittingItems.Add(new StandAloneFittingItem(fittingReader));
                        }
                        session.FittingItems = fittingItems;
                    }
                }
            }
            finally
            {
                // Readers are disposed here only when the context reports no open transaction.
                // Inside a transaction, as when CreateAudiograms calls this method, this method
                // does not dispose them.
                if (!_SQLDataContext.IsInTransaction)
                {
                    await (reader?.DisposeAsync() ?? ValueTask.CompletedTask);
                    await (fittingReader?.DisposeAsync() ?? ValueTask.CompletedTask);
                }
            }
            // Null when the patient has no session row.
            return session;
        }

        /// <summary>
        /// Removes all sessions (and fitting data in those sessions) and all audiograms associated to the patient
        /// </summary>
        /// <param name="patientId"></param>
        /// <returns></returns>
        public async Task DeletePatient(string patientId)
        {
            var loadQuery = Query.LoadSessions(patientId);
            await using (var sessionsReader = (CommandWrappingDataReader)await _SQLDataContext.ExecuteSQLQuery(loadQuery.Text, loadQuery.Parameters, CommandType.Text))
            {
                List<string> audiogramIds = new List<string>();
                // The transaction begins after the sessions query has run, and deletions are
                // issued row by row while that reader is still open.
                await _SQLDataContext.BeginTransaction();
                while (await sessionsReader.ReadAsync())
                {
                    // For each session, its audiogram id is kept for later, then its fitting
                    // storage and the session row are deleted, with children removed before their
                    // parent row.
                    int sessionId = Convert.ToInt32(sessionsReader.ValueOf("ID"));
                    // A null AudiogramID is added as a null entry, and that entry is passed on to
                    // DeleteAudiogramsInternal with the rest.
                    audiogramIds.Add(sessionsReader.ValueOf("AudiogramID")?.ToString());
                    var fittingQuery = Query.DeleteFittingStorages(sessionId);
                    await _SQLDataContext.ExecuteSQLCommand(fittingQuery.Text, fittingQuery.Parameters, CommandType.Text);
                    var sessionQuery = Query.DeleteSession(sessionId.ToString());
                    await _SQLDataContext.ExecuteSQLCommand(sessionQuery.Text, sessionQuery.Parameters, CommandType.Text);
                }
                // Audiograms are deleted after all sessions and before the patient row, so no
                // remaining row refers to a deleted one.
                await DeleteAudiogramsInternal(audiogramIds);
                var patientquery = Query.DeletePatient(patientId);
                await _SQLDataContext.ExecuteSQLCommand(patientquery.Text, patientquery.Parameters, CommandType.Text);
                await _SQLDataContext.EndTransaction(true);
            }
        }

        /// <summary>
        /// Removes audiograms by list of audiogram ids
        /// </summary>
        /// <param name="audiogramIds"></param>
        /// <returns></returns>
        public async Task DeleteAudiograms(IEnumerable<string> audiogramIds)
        {
            // Public entry point that wraps the shared deletion in its own transaction. The
            // transaction is begun and ended even when the id list is empty.
            await _SQLDataContext.BeginTransaction();
            await DeleteAudiogramsInternal(audiogramIds);
            await _SQLDataContext.EndTransaction(true);
        }

        private async Task DeleteAudiogramsInternal(IEnumerable<string> audiogramIds)
        {
            // A null or empty id list issues no command.
            if (audiogramIds == null || audiogramIds.Any() == false)
            {
                return;
            }
            // For each audiogram, each curve's points are deleted before the curve itself, while
            // the curve reader stays open.
            foreach (var audiogramId in audiogramIds)
            {
                var curveQuery = Query.LoadAudiogramCurves(audiogramId);
                await using (var curveReader = (CommandWrappingDataReader)await _SQLDataContext.ExecuteSQLQuery(curveQuery.Text, curveQuery.Parameters, CommandType.Text))
                {
                    while (await curveReader.ReadAsync())
                    {
                        int curveId = Convert.ToInt32(curveReader.ValueOf("ID"));
                        var pointsQuery = Query.DeleteAudiogramCurvePoints(curveId);
                        await _SQLDataContext.ExecuteSQLCommand(pointsQuery.Text, pointsQuery.Parameters, CommandType.Text);
                        var curvesQuery = Query.DeleteAudiogramCurve(curveId);
                        await _SQLDataContext.ExecuteSQLCommand(curvesQuery.Text, curvesQuery.Parameters, CommandType.Text);
                    }
                }
            }
            // Once every curve is gone, all audiogram rows are removed together by one command.
            var audiogramQuery = Query.DeleteAudiograms(audiogramIds);
            await _SQLDataContext.ExecuteSQLCommand(audiogramQuery.Text, audiogramQuery.Parameters, CommandType.Text);
        }

        /// <summary>
        /// Deletes session with all it's fitting data
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        public Task DeleteSession(string sessionId)
        {
            // Runs one command from Query.DeleteSession and opens no transaction.
            var query = Query.DeleteSession(sessionId);
            return _SQLDataContext.ExecuteSQLCommand(query.Text, query.Parameters, CommandType.Text);
        }

        /// <summary>
        /// Imports patient data from a given stream as new patients
        /// </summary>
        /// <param name="fileStream"></param>
        /// <returns></returns>
        public async Task<int> ImportPatients(Stream fileStream)
        {
            int patientCount = 0;

            XmlSerializer importSerializer = new XmlSerializer(typeof(StandAloneXmlPatientData));
            using (StreamReader reader = new StreamReader(fileStream))
            {
                // Reads the whole stream into a string before deserializing. Disposing the
                // StreamReader also disposes the passed stream.
                string text = await reader.ReadToEndAsync();
                using (var stringReader = new StringReader(text))
                {
                    // Writes nothing and returns 0 unless the XML deserializes to
                    // StandAloneXmlPatientData with at least one patient.
                    if (importSerializer.Deserialize(stringReader) is StandAloneXmlPatientData patientData && patientData.TPatients?.Count > 0)
                    {
                        // The returned count is the number of patients in the file, taken before
                        // any of them is written.
                        patientCount = patientData.TPatients?.Count ?? 0;
                        await _SQLDataContext.BeginTransaction();
                        // For each patient, the order is patient, then audiograms, then curves,
                        // then sessions. Curves and sessions look up the NewId that
                        // ImportAudiograms records, and fitting storages are imported with their
                        // session.
                        foreach (var tPatient in patientData.TPatients)
                        {
                            // The file's patient ID is kept as a string and matched against
                            // TSession.PatientID formatted the same way; for example, ID 7 becomes
                            // "7".
                            string oldPatientId = $"{tPatient.ID}";
                            string newPatientId = await ImportPatient(tPatient);
                            await ImportAudiograms(patientData, oldPatientId);
                            await ImportCurves(patientData, oldPatientId);
                            await ImportSessions(patientData, oldPatientId, newPatientId);
                        }
                        await _SQLDataContext.EndTransaction(true);
                    }
                }
            }
            return patientCount;
        }

        /// <summary>
        /// Returns each audiogram's id and parsed creation date. A null CreateDate turns into a
        /// null string, and DateTime.Parse throws ArgumentNullException on it.
        /// </summary>
        private async Task<IEnumerable<(string audiogramId, DateTime createDate)>> GetAllAudiogramInfo(string patientId)
        {
            var query = Query.GetAllAudiograms(patientId);
            await using (var reader = (CommandWrappingDataReader)await _SQLDataContext.ExecuteSQLQuery(query.Text, query.Parameters, CommandType.Text))
            {
                List<(string audiogramId, DateTime createDate)> audiograms = new List<(string audiogramId, DateTime createDate)>();
                while (await reader.ReadAsync())
                {
                    audiograms.Add((reader.ValueOf("ID")?.ToString(), DateTime.Parse(reader.ValueOf("CreateDate")?.ToString())));
                }
                return audiograms;
            }
        }

        /// <summary>
        /// Returns an empty string when tPatient is null or its conversion yields null. Otherwise
        /// it returns the id assigned by AddNewPatient, which also gives the patient a Guid if it
        /// has none.
        /// </summary>
        private async Task<string> ImportPatient(TPatient tPatient)
        {
            string newPatientId = string.Empty;
            var addPatient = tPatient?.ToPatient();
            if (addPatient != null)
            {
                var id = await AddNewPatient(addPatient);
                newPatientId = id;
            }
            return newPatientId;
        }

        private async Task ImportSessions(StandAloneXmlPatientData patientData, string oldPatientId, string newPatientId)
        {
            if (patientData.TSessions != null)
            {
                var sessions = patientData.TSessions.Where(x => $"{x.PatientID}" == oldPatientId).ToList();
                foreach (var tSession in sessions)
                {
                    // Resolves the audiogram's new database id from the NewId that
                    // ImportAudiograms set. The result is 0 when there are no audiograms or none
                    // matches the session's AudiogramID.
                    int audiogramId = patientData.TAudiograms?.FirstOrDefault(x => x.ID == tSession.AudiogramID)?.NewId ?? 0;
                    int sessionId = await CreateSession(newPatientId, $"{audiogramId}", tSession.CreateDate, tSession.LastModifiedDate);
                    // The new session id is recorded on the XML object, and fitting storages are
                    // then re-linked from the old session ID to this new one.
                    tSession.NewId = sessionId;
                    await ImportFittingStorages(patientData, oldPatientId, tSession.ID, tSession.NewId);
                }
            }
        }

        private async Task ImportAudiograms(StandAloneXmlPatientData patientData, string patientId)
        {
            if (patientData.TAudiograms != null)
            {
                // Only audiograms referenced by at least one session of this patient are imported.
                // If TSessions is null, none qualify.
                var sessions = patientData.TSessions?.Where(x => $"{x.PatientID}" == patientId).ToList();
                var patientAudiograms = patientData.TAudiograms.Where(x => sessions?.Any(y => y.AudiogramID == x.ID) == true).ToList();
                foreach (var tAudiogram in patientAudiograms)
                {
                    var addAudiogram = Query.AddAudiogram(tAudiogram.CreateDate);
                    // The new id is stored on the XML audiogram object, which is how ImportCurves
                    // and ImportSessions later translate old audiogram ids.
                    int audiogramId = await _SQLDataContext.ExecuteSQLCommandAndReturnId(addAudiogram.Text, addAudiogram.Parameters, CommandType.Text);
                    tAudiogram.NewId = audiogramId;
                }
            }
        }

        private async Task ImportCurves(StandAloneXmlPatientData patientData, string patientId)
        {
            if (patientData.TAudiograms != null && patientData.TCurves != null)
            {
                var sessions = patientData.TSessions?.Where(x => $"{x.PatientID}" == patientId).ToList();
                // Uses the same selection of audiograms as ImportAudiograms, so every curve chosen
                // here has an audiogram that was just given a NewId.
                var patientAudiograms = patientData.TAudiograms.Where(x => sessions?.Any(y => y.AudiogramID == x.ID) == true).ToList();
                var patientCurves = patientData.TCurves.Where(curve => patientAudiograms.Any(aud => aud.ID == curve.AudiogramID));
                foreach (var tCurve in patientCurves)
                {
                    int audiogramId = patientAudiograms.FirstOrDefault(x => x.ID == tCurve.AudiogramID)?.NewId ?? 0;
                    var addCurve = Query.AddAudiogramCurve($"{audiogramId}", tCurve.CurveType, tCurve.EarSide);
                    int curveId = await _SQLDataContext.ExecuteSQLCommandAndReturnId(addCurve.Text, addCurve.Parameters, CommandType.Text);
                    // Points are matched by the old curve ID from the file and are written under
                    // the newly returned curve id.
                    var points = patientData.TCurvePoints?.Where(x => x.CurveID == tCurve.ID).Select(x => x.ToCurvePoint());
                    if (points?.Any() == true)
                    {
                        // The points are wrapped in a temporary AudiogramCurve so the same points
                        // insert query as CreateAudiogramCurvePoints can be reused.
                        var query = Query.AddAudiogramCurvePoints(curveId, new AudiogramCurve { CurvePoints = new System.Collections.ObjectModel.ObservableCollection<IPoint>(points) });
                        await _SQLDataContext.ExecuteSQLCommand(query.Text, query.Parameters, CommandType.Text);
                    }
                }
            }
        }

        private async Task ImportFittingStorages(StandAloneXmlPatientData patientData, string patientId, int oldSessionId, int newSessionId)
        {
            // Selects fitting rows by the old session ID and inserts them under the new session id
            // in one command. When none match, no command is run.
            var tFittings = patientData.TFittingStorages?.Where(x => x.SessionID == oldSessionId).ToList();
            if (tFittings?.Any() == true)
            {
                var addFittings = Query.AddFittingStorage(tFittings, newSessionId);
                await _SQLDataContext.ExecuteSQLCommand(addFittings.Text, addFittings.Parameters, CommandType.Text);
            }
        }

        /// <summary>
        /// Export all data belonging to the given patients to a stream
        /// </summary>
        /// <param name="patientIds"></param>
        /// <returns></returns>
        public async Task<Stream> ExportPatients(IEnumerable<string> patientIds)
        {
            StandAloneXmlPatientData patientData = new StandAloneXmlPatientData();
            // Starts the fitting storage list empty; all other lists of patientData are filled
            // through the Add and AddRange calls below.
            patientData.TFittingStorages = new List<TFittingStorage>();
            foreach (var patientId in patientIds)
            {
                var patient = await GetPatient(patientId) as Patient;
                patientData.TPatients.Add(patient.ToTPatient());
                // Audiogram ids are parsed to int to match the numeric IDs that curves and
                // sessions refer to in the file.
                var patientAudiograms = (await GetAllAudiogramInfo(patientId)).Select(x => new TAudiogram { ID = int.Parse(x.audiogramId), CreateDate = x.createDate }).ToList();
                patientData.TAudiograms.AddRange(patientAudiograms);
                // Loads sessions with fitting info but without duplicate removal, so export issues
                // no marking commands and reads every stored fitting item.
                var patientSessions = (await LoadSessions(patientId, true, false)).Select(x => x.ToTSession()).ToList();
                patientData.TSessions.AddRange(patientSessions);
                List<TCurve> patientCurves = new List<TCurve>();
                foreach (var tAudiogram in patientAudiograms)
                {
                    // Curves are gathered per audiogram, and their points are read afterwards, one
                    // curve at a time.
                    patientCurves.AddRange(await GetTCurves(tAudiogram.ID));
                }
                patientData.TCurves.AddRange(patientCurves);
                foreach (var tCurve in patientCurves)
                {
                    patientData.TCurvePoints.AddRange(await GetTCurvePoints(tCurve.ID));
                }
                foreach (var session in patientSessions)
                {
                    // For each exported session, the patient's sessions are loaded again and the
                    // one whose Id equals the session ID as text supplies the fitting items.
                    var infos = (await LoadSessions(patientId, true, false)).Where(x => x.Id == $"{session.ID}").SelectMany(x => x.FittingItems);

                    patientData.TFittingStorages.AddRange(infos.Select(f => new TFittingStorage()
                    {
                        ID = f.Id,
                        CreateDate = f.CreateDate,
                        SessionID = session.ID,
                        DisplayString = f.Display,
                        StorageType = (int)f.DataType,
                        FittingStorageValue = Convert.ToBase64String(f.Data ?? Array.Empty<byte>())
                    }));
                }
            }
            XmlSerializer exportSerializer = new XmlSerializer(typeof(StandAloneXmlPatientData));
            MemoryStream stream = new MemoryStream();
            // Async must be enabled on the writer settings, because XmlWriter rejects FlushAsync
            // on a writer created without it.
            var xmlSettings = new XmlWriterSettings { Async = true };
            using (var writer = XmlWriter.Create(stream, xmlSettings))
            {
                exportSerializer.Serialize(writer, patientData);
                await writer.FlushAsync().ConfigureAwait(false);
            }
            // The returned MemoryStream is left open and rewound to the start, so the caller can
            // read it at once and must dispose it.
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Reads one curve's points into export records. HearingLevel and Mask are kept as int
        /// here, while AddPoints narrows HearingLevel to short.
        /// </summary>
        private async Task<IEnumerable<TCurvePoint>> GetTCurvePoints(int curveId)
        {
            List<TCurvePoint> points = new List<TCurvePoint>();
            var query = Query.LoadAudiogramCurvePoints($"{curveId}");
            await using (var pointReader = (CommandWrappingDataReader)await _SQLDataContext.ExecuteSQLQuery(query.Text, query.Parameters, CommandType.Text))
            {
                while (await pointReader.ReadAsync())
                {
                    points.Add(new TCurvePoint
                    {
                        ID = Convert.ToInt32(pointReader.ValueOf("ID")),
                        CurveID = curveId,
                        Frequency = Convert.ToInt16(pointReader.ValueOf("Frequency")),
                        HearingLevel = Convert.ToInt32(pointReader.ValueOf("HearingLevel")),
                        Mask = Convert.ToInt32(pointReader.ValueOf("Mask")),
                        MaskedPoint = Convert.ToBoolean(pointReader.ValueOf("MaskedPoint")),
                        NoResponse = Convert.ToBoolean(pointReader.ValueOf("NoResponse")),
                    });
                }
                return points;
            }
        }

        /// <summary>
        /// Maps each curve row of one audiogram into an export record that carries the database
        /// curve ID, which GetTCurvePoints and import later match points against.
        /// </summary>
        private async Task<List<TCurve>> GetTCurves(int audiogramId)
        {
            List<TCurve> curves = new List<TCurve>();
            var query = Query.LoadAudiogramCurves($"{audiogramId}");
            await using (var curveReader = (CommandWrappingDataReader)await _SQLDataContext.ExecuteSQLQuery(query.Text, query.Parameters, CommandType.Text))
            {
                while (await curveReader.ReadAsync())
                {
                    int id = Convert.ToInt32(curveReader.ValueOf("ID"));
                    int curveType = Convert.ToInt32(curveReader.ValueOf("CurveType"));
                    int earSide = Convert.ToInt32(curveReader.ValueOf("EarSide"));

                    curves.Add(new TCurve()
                    {
                        ID = id,
                        AudiogramID = audiogramId,
                        CurveType = curveType,
                        EarSide = earSide
                    });
                }
                return curves;
            }
        }

        /// <summary>
        /// Deletes all given fitting items through a single command, with no transaction opened
        /// here.
        /// </summary>
        public Task DeleteFittingItems(IEnumerable<FittingItem> fittingItems)
        {
            var query = Query.DeleteFittingItems(fittingItems);
            return _SQLDataContext.ExecuteSQLCommand(query.Text, query.Parameters, CommandType.Text);
        }

        /// <summary>
        /// Disposes the shared data context, so no other method of this manager can be used
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            _SQLDataContext.Dispose();
        }
    }
}
