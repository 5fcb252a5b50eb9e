/*
 * Builds parameterized SQLite statements for a local store of patients, sessions, fitting
 * storages, audiograms, curves and curve points. Each static factory creates a new Query, puts SQL
 * with named placeholders into Text, and pairs each placeholder with a value passed through
 * DBValue in Parameters. Nothing is run here, and no state is kept between calls. Multi-row
 * inserts and IN lists build numbered placeholder names in a loop, so one statement can carry any
 * number of values. Callers that delete in cascades must keep the order:
 * DeleteCurvePointsByAudiogramId finds points through TCurve, so it has to run before
 * DeleteCurvesByAudiogramId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IStandAloneDataProvider = CyveZo.Fuse2.IStandAloneDataProvider;
using System.Runtime.InteropServices;
using System.Text;

namespace CyveZo.Fuse3.StandAloneData
{
    /// <summary>
    /// Representes a standalone SQLlite Query
    /// </summary>
    internal class Query
    {
        /// <summary>
        /// Text of the query
        /// </summary>
        public string Text { get; set; } = string.Empty;

        /// <summary>
        /// Parameters used in the query.
        /// </summary>
        public IEnumerable<(string parameterName, object? parameterValue)> Parameters { get; set; }

        /// <summary>
        /// Query to create a new Audiogram
        /// </summary>
        /// <param name="creationDate">The new audiogram creation date.</param>
        /// <returns></returns>
        public static Query CreateAudiogram(DateTime creationDate)
        {
            Query query = new Query();
            // Only CreateDate is written. No ID column appears in the statement, so this query
            // does not choose the new row's ID.
            query.Text = @"INSERT INTO TAudiogram (CreateDate) VALUES (@CreateDate);";
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@CreateDate", creationDate.DBValue())
            };

            return query;
        }

        /// <summary>
        /// Query to add a curve to the TCurve table for an audiogram.
        /// </summary>
        /// <param name="audiogramId">The ID of the audiogram.</param>
        /// <param name="curve">The curve to add.</param>
        /// <param name="side">The side of the curve.</param>
        /// <returns>Query.</returns>
        public static Query AddAudiogramCurve(string audiogramId, IStandAloneDataProvider.Curve curve, int side)
        {
            Query query = new Query();
            // The side and curve type are stored exactly as given. Nothing here checks their
            // range, and no points are written. The points go in through a separate
            // AddAudiogramCurvePoints query that uses the new curve's ID.
            query.Text =
                @"INSERT INTO TCurve(AudiogramID, CurveType, EarSide)
                    VALUES(@AudiogramID, @CurveType, @EarSide)";
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@AudiogramID", audiogramId.DBValue()),
                ("@CurveType", curve.CurveType.DBValue()),
                ("@EarSide", side.DBValue())
            };

            return query;
        }

        /// <summary>
        /// Builds one INSERT that writes every point of the curve as its own VALUES row. This takes
        /// a single round trip instead of one statement per point.
        /// </summary>
        public static Query AddAudiogramCurvePoints(int curveId, IStandAloneDataProvider.Curve curve)
        {
            // sqlValues collects the row tuples and sqlParams collects their values. Both are
            // filled in the same loop, so the placeholder names and the bound names always match.
            StringBuilder sqlValues = new StringBuilder();
            var sqlParams = new List<(string parameterName, object? parameterValue)>();
            for (int i = 0; i < curve.CurvePoints.Count; ++i)
            {
                // The index suffix makes each point's placeholder names unique within the command.
                // For example, with two points the text becomes "(@CurveID, @HearingLevel0,
                // ...),(@CurveID, @HearingLevel1, ...)".
                sqlValues.Append($"(@CurveID, @HearingLevel{i}, @Frequency{i}, @Mask{i}, @NoResponse{i}, @MaskedPoint{i})");
                sqlParams.Add(($"@HearingLevel{i}", curve.CurvePoints[i].HearingLevel.DBValue()));
                sqlParams.Add(($"@Frequency{i}", curve.CurvePoints[i].Frequency.DBValue()));
                sqlParams.Add(($"@Mask{i}", curve.CurvePoints[i].Mask.DBValue()));
                sqlParams.Add(($"@NoResponse{i}", curve.CurvePoints[i].NoResponse.DBValue()));
                sqlParams.Add(($"@MaskedPoint{i}", curve.CurvePoints[i].MaskedPoint.DBValue()));

                // A comma is added only between tuples, never after the last one. For example,
                // three points give "(...),(...),(...)".
                if (i < curve.CurvePoints.Count - 1)
                {
                    sqlValues.Append(",");
                }
            }
            // @CurveID appears in every row tuple but is bound only once, outside the loop. Two
            // points therefore give 5 × 2 + 1 = 11 parameters.
            sqlParams.Add(("@CurveID", curveId.DBValue()));

            Query query = new Query();
            // The VALUES list is spliced into the text as placeholders only. Point data reaches
            // the database through the parameters, not through string concatenation.
            query.Text =
                $@"INSERT INTO TCurvePoint(CurveID, HearingLevel, Frequency, Mask, NoResponse, MaskedPoint)
                    VALUES{sqlValues}";
            query.Parameters = sqlParams;

            return query;
        }


        /// <summary>
        /// Query to delete the points for one curve in the TCurve table for an audiogram.
        /// </summary>
        /// <param name="curveId">The ID of the points.</param>
        /// <returns>Query.</returns>
        public static Query DeleteAudiogramCurvePoints(int curveId)
        {
            // DeleteAudiogramCurve removes only the TCurve row, so this statement is what clears
            // the curve's points. Its WHERE clause is the same as in DeleteCurvePointsByCurveId.
            Query query = new Query();
            query.Text = @"DELETE FROM TCurvePoint WHERE CurveID = @CurveID";
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@CurveID", curveId.DBValue())
            };

            return query;
        }

        /// <summary>
        /// Query to delete one curve in the TCurve table for an audiogram.
        /// </summary>
        /// <param name="curveId">The ID of the curve to be deleted.</param>
        /// <returns>Query.</returns>
        public static Query DeleteAudiogramCurve(int curveId)
        {
            Query query = new Query();
            // This matches on the TCurve primary key ID. It does not match on AudiogramID, so
            // exactly the one curve is targeted.
            query.Text = @"DELETE FROM TCurve WHERE ID = @CurveID";
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@CurveID", curveId.DBValue())
            };

            return query;
        }

        /// <summary>
        /// Removes only the TAudiogram row. That audiogram's curves and points are removed by
        /// DeleteCurvePointsByAudiogramId and DeleteCurvesByAudiogramId, not by this statement.
        /// </summary>
        public static Query DeleteAudiogram(long audiogramId)
        {
            Query query = new Query();
            query.Text = @"DELETE FROM TAudiogram WHERE ID = @ID";
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@ID", audiogramId.DBValue())
            };

            return query;
        }

        /// <summary>
        /// The inner join returns a row only when the session's AudiogramID matches an existing
        /// audiogram. A session with no audiogram, or one whose audiogram is gone, gives an empty
        /// result.
        /// </summary>
        public static Query LoadAudiogramBySessionID(long sessionID)
        {
            Query query = new Query();
            query.Text =
                @"SELECT A.ID, A.CreateDate
                 FROM TSession S 
                 JOIN TAudiogram A on A.ID = S.AudiogramID 
                 WHERE S.ID = @sessionID";
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@sessionID", sessionID.DBValue())
            };

            return query;
        }

        /// <summary>
        /// Returns the patient's audiograms, newest session first. A limit of zero or less means no
        /// LIMIT clause, so every match is returned.
        /// </summary>
        public static Query LoadAudiogramsByPatientID(long patientID, int limit = 0)
        {
            Query query = new Query();
            // The LIMIT clause is added only when limit > 0. For example, limit 5 adds "LIMIT
            // @limit", and limit 0 adds nothing.
            query.Text =
                $@"SELECT A.*
                  FROM TSession AS S
                  JOIN TAudiogram AS A ON A.ID = S.AudiogramID
                  WHERE S.PatientID = @patientID
                  ORDER BY S.LastModifiedDate DESC
                  {(limit > 0 ? "LIMIT @limit" : string.Empty)}";
            // This tests the same limit > 0 condition as the text, so @limit is bound only when
            // the text contains it.
            query.Parameters = limit > 0
                ? new List<(string parameterName, object? parameterValue)>
                {
                    ("@patientID", patientID.DBValue()),
                    ("@limit", limit.DBValue())
                }
                : new List<(string parameterName, object? parameterValue)> { ("@patientID", patientID.DBValue()) };

            return query;
        }

        /// <summary>
        /// Returns every curve row of one audiogram with its type and side. The points are read
        /// separately for each curve ID.
        /// </summary>
        public static Query LoadAudiogramCurves(long audiogramId)
        {
            Query query = new Query();
            query.Text =
                @"SELECT ID, AudiogramID, CurveType, EarSide
                     FROM TCurve
                     WHERE AudiogramID = @AudiogramID";
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@AudiogramID", audiogramId.DBValue())
            };

            return query;
        }

        /// <summary>
        /// There is no ORDER BY, so the order of the returned points is whatever SQLite yields.
        /// </summary>
        public static Query LoadAudiogramCurvePoints(string curveId)
        {
            Query query = new Query();
            query.Text =
                @"SELECT ID, CurveID, HearingLevel, Frequency, Mask, NoResponse, MaskedPoint
                     FROM TCurvePoint
                     WHERE CurveID = @CurveID";
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@CurveID", curveId.DBValue())
            };

            return query;
        }

        /// <summary>
        /// Lists only the identifying columns of each curve (ID, type and side). This is enough to
        /// match stored curves against incoming ones without loading their points.
        /// </summary>
        public static Query LoadCurveIndexForAudiogram(long audiogramId)
        {
            Query query = new Query();
            query.Text = @"SELECT ID, CurveType, EarSide FROM TCurve WHERE AudiogramID = @AudiogramID;";
            query.Parameters = new[] { ("@AudiogramID", audiogramId.DBValue()) };
            return query;
        }

        /// <summary>
        /// Returns only point IDs, sorted by ascending ID, so repeated calls list a curve's points
        /// in the same order.
        /// </summary>
        public static Query LoadCurvePointsByCurveId(long curveId)
        {
            Query query = new Query();
            query.Text = @"SELECT ID FROM TCurvePoint WHERE CurveID = @CurveID ORDER BY ID ASC;";
            query.Parameters = new[] { ("@CurveID", curveId.DBValue()) };
            return query;
        }

        /// <summary>
        /// Fetches points for several curves in one statement by building an IN list with one
        /// numbered placeholder per curve ID.
        /// </summary>
        public static Query LoadCurvePointsForCurves(IReadOnlyList<long> curveIds)
        {
            var parameters = new List<(string parameterName, object? parameterValue)>();
            var paramNames = new List<string>();
            // An empty list would produce "IN ()", which is not valid SQLite. Binding @c0 to -1
            // keeps the syntax valid, and the query then matches only points whose CurveID is -1.
            if (curveIds.Count == 0)
            {
                paramNames.Add("@c0");
                parameters.Add(("@c0", (-1).DBValue()));
            }
            else
            {
                // Each ID gets its own name. For example, IDs [7, 9] give "IN (@c0,@c1)" with @c0
                // = 7 and @c1 = 9.
                for (int i = 0; i < curveIds.Count; i++)
                {
                    string name = $"@c{i}";
                    paramNames.Add(name);
                    parameters.Add((name, curveIds[i].DBValue()));
                }
            }

            var query = new Query();
            // Only the generated placeholder names are joined into the SQL. The IDs themselves
            // travel as parameters.
            query.Text = "SELECT ID, CurveID, Frequency FROM TCurvePoint WHERE CurveID IN (" + string.Join(",", paramNames) + ");";
            query.Parameters = parameters.ToArray();
            return query;
        }

        /// <summary>
        /// Overwrites all five value columns of one point, selected by its ID. CurveID is not in
        /// the SET list, so the point stays on its curve.
        /// </summary>
        public static Query UpdateCurvePoint(long pointId, IStandAloneDataProvider.CurvePoint pt)
        {
            var query = new Query();
            query.Text = @"UPDATE TCurvePoint
                 SET HearingLevel=@HearingLevel, Frequency=@Frequency, Mask=@Mask, NoResponse=@NoResponse, MaskedPoint=@MaskedPoint
                 WHERE ID=@ID;";
            query.Parameters = new[]
            {
                ("@HearingLevel", pt.HearingLevel.DBValue()),
                ("@Frequency", pt.Frequency.DBValue()),
                ("@Mask", pt.Mask.DBValue()),
                ("@NoResponse", pt.NoResponse.DBValue()),
                ("@MaskedPoint", pt.MaskedPoint.DBValue()),
                ("@ID", pointId.DBValue())
            };
            return query;
        }

        /// <summary>
        /// Inserts one point for a curve. This is the single-row form of AddAudiogramCurvePoints,
        /// with unsuffixed placeholder names.
        /// </summary>
        public static Query AddSingleCurvePoint(long curveId, IStandAloneDataProvider.CurvePoint pt)
        {
            var query = new Query();
            query.Text = @"INSERT INTO TCurvePoint (CurveID, HearingLevel, Frequency, Mask, NoResponse, MaskedPoint)
                 VALUES (@CurveID, @HearingLevel, @Frequency, @Mask, @NoResponse, @MaskedPoint);";
            query.Parameters = new[]
            {
                ("@CurveID", curveId.DBValue()),
                ("@HearingLevel", pt.HearingLevel.DBValue()),
                ("@Frequency", pt.Frequency.DBValue()),
                ("@Mask", pt.Mask.DBValue()),
                ("@NoResponse", pt.NoResponse.DBValue()),
                ("@MaskedPoint", pt.MaskedPoint.DBValue())
            };
            return query;
        }

        public static Query DeleteCurvePointById(long pointId)
        {
            var query = new Query();
            query.Text = @"DELETE FROM TCurvePoint WHERE ID = @ID;";
            query.Parameters = new[] { ("@ID", pointId.DBValue()) };
            return query;
        }

        /// <summary>
        /// Same effect as DeleteAudiogramCurvePoints, but it takes a long ID instead of an int.
        /// </summary>
        public static Query DeleteCurvePointsByCurveId(long curveId)
        {
            var query = new Query();
            query.Text = @"DELETE FROM TCurvePoint WHERE CurveID = @CurveID;";
            query.Parameters = new[] { ("@CurveID", curveId.DBValue()) };
            return query;
        }

        /// <summary>
        /// Removes only the curve row. Its points need DeleteCurvePointsByCurveId or
        /// DeleteCurvePointsNotInFrequencies.
        /// </summary>
        public static Query DeleteCurveById(long curveId)
        {
            var query = new Query();
            query.Text = @"DELETE FROM TCurve WHERE ID = @CurveID;";
            query.Parameters = new[] { ("@CurveID", curveId.DBValue()) };
            return query;
        }

        /// <summary>
        /// Keeps only the points of one curve whose Frequency is in keepFrequencies and deletes the
        /// rest. This lets a curve be trimmed to a new frequency set before its remaining points
        /// are updated.
        /// </summary>
        public static Query DeleteCurvePointsNotInFrequencies(long curveId, IReadOnlyCollection<int> keepFrequencies)
        {
            // A null or empty keep set means nothing is kept, so every point of the curve is
            // deleted. This also avoids building an empty "NOT IN ()".
            if (keepFrequencies == null || keepFrequencies.Count == 0)
            {
                return new Query { Text = @"DELETE FROM TCurvePoint WHERE CurveID = @CurveID;", Parameters = new[] { ("@CurveID", curveId.DBValue()) } };
            }

            var parameters = new List<(string parameterName, object? parameterValue)> { ("@CurveID", curveId.DBValue()) };
            var placeholders = new List<string>();
            int i = 0;
            // Placeholders are numbered in the collection's iteration order. For example, {250,
            // 1000} gives @f0 = 250 and @f1 = 1000, next to @CurveID.
            foreach (var f in keepFrequencies)
            {
                string pName = $"@f{i++}";
                placeholders.Add(pName);
                parameters.Add((pName, f.DBValue()));
            }

            var query = new Query();
            // For the example above, the text ends in "NOT IN (@f0,@f1)". Any point of the curve
            // at another frequency is deleted.
            query.Text = @"DELETE FROM TCurvePoint WHERE CurveID = @CurveID AND Frequency NOT IN (" + string.Join(",", placeholders) + ");";
            query.Parameters = parameters.ToArray();
            return query;
        }

        /// <summary>
        /// The subquery finds the curves through TCurve.AudiogramID. If DeleteCurvesByAudiogramId
        /// has already run, it finds no curves and no points are removed, so this must come first.
        /// </summary>
        public static Query DeleteCurvePointsByAudiogramId(string audiogramId)
        {
            var query = new Query();
            query.Text = @"DELETE FROM TCurvePoint WHERE CurveID IN (SELECT ID FROM TCurve WHERE AudiogramID = @AudiogramID);";
            query.Parameters = new[] { ("@AudiogramID", audiogramId.DBValue()) };
            return query;
        }

        /// <summary>
        /// Removes every curve row of the audiogram. Their points must already be gone through
        /// DeleteCurvePointsByAudiogramId, which depends on these rows to find them.
        /// </summary>
        public static Query DeleteCurvesByAudiogramId(string audiogramId)
        {
            var query = new Query();
            query.Text = @"DELETE FROM TCurve WHERE AudiogramID = @AudiogramID;";
            query.Parameters = new[] { ("@AudiogramID", audiogramId.DBValue()) };
            return query;
        }

        /// <summary>
        /// Writes the given date into CreateDate, replacing the stored creation date of the
        /// audiogram.
        /// </summary>
        public static Query TouchAudiogram(string audiogramId, DateTime date)
        {
            var query = new Query();
            query.Text = @"UPDATE TAudiogram SET CreateDate = @Date WHERE ID = @AudiogramID;";
            query.Parameters = new[] { ("@Date", date.DBValue()), ("@AudiogramID", audiogramId.DBValue()) };
            return query;
        }

        /// <summary>
        /// Query to create a delete the Fitting Storage based on the date of value change and session id.
        /// </summary>
        /// <param name="sessionId">The session ID of the Fitting Storages.</param>
        /// <param name="fittingStorageCreateDate">The create date of the fitting storage value.</param>
        /// <returns></returns>
        public static Query DeleteFittingStorages(long sessionId, DateTime fittingStorageCreateDate)
        {
            // Matches on both session and exact CreateDate. AddFittingStorages stamps every row of
            // one call with the same modificationDate, so passing that date removes the whole
            // batch, plus any other row of the session with the same date.
            Query query = new Query();
            query.Text =
                @"DELETE FROM TFittingStorage WHERE SessionID = @SessionID AND CreateDate = @CreateDate";
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@SessionID", sessionId.DBValue()),
                ("@CreateDate", fittingStorageCreateDate.DBValue())
            };

            return query;
        }

        /// <summary>
        /// Query to delete all Fitting Storages of a session.
        /// </summary>
        /// <param name="sessionId">The session ID of the Fitting Storages.</param>
        /// <returns></returns>
        public static Query DeleteFittingStorages(long sessionId)
        {
            // Removes every fitting storage row of the session, whatever its date.
            Query query = new Query();
            query.Text =
                @"DELETE FROM TFittingStorage WHERE SessionID = @SessionID";
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@SessionID", sessionId.DBValue()),
            };

            return query;
        }

        public static Query DeleteSession(long sessionId)
        {
            // Removes only the TSession row. The session's fitting storages are cleared through
            // DeleteFittingStorages(sessionId).
            Query query = new Query();
            query.Text =
                @"DELETE FROM TSession WHERE ID = @SessionID";
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@SessionID", sessionId.DBValue()),
            };

            return query;
        }

        /// <summary>
        /// Every session read here (GetSession, GetLatestSession, GetLatestValidSession,
        /// GetSessions, LoadPatientSession and LoadPatientSessionByDate) selects the same eight
        /// columns in the same order, so one row reader can map all of them.
        /// </summary>
        public static Query GetSession(long sessionId)
        {
            Query query = new Query();
            query.Text =
                @"SELECT ID, PatientID, CreateDate, LastModifiedDate, Name, NotesSubject, Notes, AudiogramID
                 FROM TSession
                 WHERE ID = @SessionID";
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@SessionID", sessionId.DBValue())
            };

            return query;
        }

        /// <summary>
        /// Sorting by LastModifiedDate descending with LIMIT 1 returns the most recently modified
        /// session of the patient. A patient with no sessions gives an empty result.
        /// </summary>
        public static Query GetLatestSession(long patientId)
        {
            Query query = new Query();
            query.Text =
                @"SELECT ID, PatientID, CreateDate, LastModifiedDate, Name, NotesSubject, Notes, AudiogramID
                     FROM TSession
                     WHERE PatientID = @PatientID
                     ORDER BY LastModifiedDate DESC
                     LIMIT 1";
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@PatientID", patientId.DBValue())
            };

            return query;
        }

        /// <summary>
        /// Works like GetLatestSession but considers only sessions that have at least one fitting
        /// storage row, because of the inner join.
        /// </summary>
        public static Query GetLatestValidSession(long patientId)
        {
            Query query = new Query();
            // A session with three storages appears three times before LIMIT. LIMIT 1 still
            // returns one row, which is the most recently modified qualifying session.
            query.Text =
                @"SELECT S.ID, S.PatientID, S.CreateDate, S.LastModifiedDate, S.Name, S.NotesSubject, S.Notes, S.AudiogramID
                 FROM TSession S
                 JOIN TFittingStorage F ON F.SessionID = S.ID
                 WHERE S.PatientID = @PatientID
                 ORDER BY S.LastModifiedDate DESC
                 LIMIT 1";
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@PatientID", patientId.DBValue())
            };

            return query;
        }

        /// <summary>
        /// Returns all sessions of the patient. There is no ORDER BY, so the order is unspecified.
        /// </summary>
        public static Query GetSessions(long patientId)
        {
            Query query = new Query();
            query.Text =
                @"SELECT ID, PatientID, CreateDate, LastModifiedDate, Name, NotesSubject, Notes, AudiogramID
                 FROM TSession
                 WHERE PatientID = @PatientID";
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@PatientID", patientId.DBValue())
            };

            return query;
        }

        /// <summary>
        /// Uses exact equality on CreateDate, so a date differing by any fraction of a second does
        /// not match. LoadPatientSessionByDate matches a whole day instead.
        /// </summary>
        public static Query LoadPatientSession(long patientId, DateTime date)
        {
            Query query = new Query();
            query.Text =
                @"SELECT ID, PatientID, CreateDate, LastModifiedDate, Name, NotesSubject, Notes, AudiogramID
                 FROM TSession
                 WHERE PatientID = @PatientID AND CreateDate = @CreateDate";
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@PatientID", patientId.DBValue()),
                ("@CreateDate", date.DBValue()),
            };

            return query;
        }

        public static Query LoadPatientSessionByDate(long patientId, DateTime date)
        {
            Query query = new Query();
            // This is a half-open day range, so a session created exactly at the next midnight is
            // not included. Ties are broken by CreateDate and then ID, so the newest session of
            // that day wins.
            query.Text =
                @"SELECT ID, PatientID, CreateDate, LastModifiedDate, Name, NotesSubject, Notes, AudiogramID
                 FROM TSession
                 WHERE PatientID = @PatientID
                   AND CreateDate >= @StartOfDay
                   AND CreateDate < @NextDay
                 ORDER BY CreateDate DESC, ID DESC
                 LIMIT 1";
            // Only the date part is used. For example, an input of 14:30 becomes the range from
            // midnight of that day up to midnight of the next day.
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@PatientID", patientId.DBValue()),
                ("@StartOfDay", date.Date.DBValue()),
                ("@NextDay", date.Date.AddDays(1).DBValue())
            };

            return query;
        }

        /// <summary>
        /// Query to update a session's informations.
        /// </summary>
        /// <param name="session">The session object.</param>
        /// <param name="modificationDate">The last date the session object was modified.
        /// This date should be an UTCDate. This is what will serve to mark the
        /// session as dirty and thus syncing to happen with the Remote database</param>
        /// <returns></returns>
        public static Query UpdateSession(IStandAloneDataProvider.Session session, DateTime modificationDate)
        {
            // Every column except ID is rewritten from the session object. LastModifiedDate comes
            // from modificationDate, not from the session, so each update stamps a new
            // modification time.
            Query query = new Query();
            query.Text =
                @"UPDATE TSession
                 SET PatientID = @PatientID, CreateDate = @CreateDate, LastModifiedDate = @LastModifiedDate, Name = @Name, NotesSubject = @NotesSubject, 
                     Notes = @Notes, AudiogramID = @AudiogramID
                 WHERE ID = @ID";
            // session.ID appears only in the WHERE clause. An ID with no matching row updates
            // nothing.
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@ID", session.ID.DBValue()),
                ("@PatientID", session.PatientID.DBValue()),
                ("@CreateDate", session.CreateDate.DBValue()),
                ("@LastModifiedDate", modificationDate.DBValue()),
                ("@Name", session.Name.DBValue()),
                ("@NotesSubject", session.NotesSubject.DBValue()),
                ("@Notes", session.Notes.DBValue()),
                ("@AudiogramID", session.AudiogramID.DBValue())
            };

            return query;
        }

        /// <summary>
        /// Query to create fitting storage entries for a session.
        /// </summary>
        /// <param name="sessionId">The session ID for the fitting storages.</param>
        /// <param name="fittingStorages">The list of fitting storage to insert.</param>
        /// <param name="modificationDate">The creation date to be used.</param>
        /// <returns></returns>
        public static Query AddFittingStorages(long sessionId, List<IStandAloneDataProvider.FittingStorage> fittingStorages,
            DateTime modificationDate)
        {
            // Inserts all given storages in one statement, one VALUES tuple per storage, with
            // index-suffixed placeholder names.
            StringBuilder sqlValues = new StringBuilder();
            var sqlParams = new List<(string parameterName, object? parameterValue)>();
            for (int i = 0; i < fittingStorages.Count; ++i)
            {
                // Each row gets its own @CreateDate{i} and @SessionID{i}, even though every row
                // binds the same modificationDate and sessionId. Three storages therefore give 15
                // parameters.
                sqlValues.Append($"(@CreateDate{i}, @FittingStorageValue{i}, @DisplayString{i}, @SessionID{i}, @StorageType{i})");
                sqlParams.Add(($"@CreateDate{i}", modificationDate.DBValue()));
                sqlParams.Add(($"@FittingStorageValue{i}", fittingStorages[i].FittingStorageValue.DBValue()));
                sqlParams.Add(($"@DisplayString{i}", fittingStorages[i].DisplayString.DBValue()));
                sqlParams.Add(($"@SessionID{i}", sessionId.DBValue()));
                sqlParams.Add(($"@StorageType{i}", fittingStorages[i].StorageType.DBValue()));

                // Commas are added only between tuples, so the VALUES list never ends with a
                // trailing comma.
                if (i < fittingStorages.Count - 1)
                {
                    sqlValues.Append(",");
                }
            }

            Query query = new Query();
            query.Text =
                $@"INSERT INTO TFittingStorage(CreateDate, FittingStorageValue, DisplayString, SessionID, StorageType)
                    VALUES{sqlValues}";
            query.Parameters = sqlParams;

            return query;
        }

        /// <summary>
        /// Query to create a deepcopy of the fitting storage.
        /// </summary>
        /// <param name="sessionId">The session ID for the fitting storages.</param>
        /// <param name="fittingStorage">The fitting storage to insert.</param>
        /// <param name="modificationDate">The creation date to be used.</param>
        /// <returns></returns>
        public static Query AddFittingStorage(long sessionId, IStandAloneDataProvider.FittingStorage fittingStorage,
            DateTime modificationDate)
        {
            // Inserts one storage row for the given session. DisplayString is cut to the length
            // that GetSanitizedFittingStorageDisplayString allows.
            Query query = new Query();
            query.Text =
                @"INSERT INTO TFittingStorage(CreateDate, DisplayString, FittingStorageValue, SessionID, StorageType)
                  VALUES(@CreateDate, @DisplayString, @FittingStorageValue, @sessionID, @StorageType)";
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@CreateDate", modificationDate.DBValue()),
                ("@FittingStorageValue", fittingStorage.FittingStorageValue.DBValue()),
                ("@DisplayString", GetSanitizedFittingStorageDisplayString(fittingStorage.DisplayString).DBValue()),
                ("@sessionID", sessionId.DBValue()),
                ("@StorageType", fittingStorage.StorageType.DBValue())
            };

            return query;
        }

        /// <summary>
        /// Query to get a list of all fitting stores based on sessionId
        /// </summary>
        /// <param name="sessionId">The sessionId of the fitting stores.</param>
        /// <returns></returns>
        public static Query GetFittingStores(long sessionId)
        {
            // Returns every storage row of the session. There is no ORDER BY, so the order is
            // unspecified.
            Query query = new Query();
            query.Text =
                @"SELECT ID, CreateDate, FittingStorageValue, DisplayString, SessionID, StorageType
                 FROM TFittingStorage
                 WHERE SessionID = @SessionID";
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@SessionID", sessionId.DBValue())
            };

            return query;
        }

        /// <summary>
        /// Create a session
        /// </summary>
        /// <param name="session">The session object</param>
        /// <param name="creationDate">The creation date to be used.</param>
        /// <returns></returns>
        public static Query CreateSession(IStandAloneDataProvider.Session session, DateTime creationDate)
        {
            // session.ID is not used, so the new row's ID is not taken from the object.
            Query query = new Query();
            query.Text =
                @"INSERT INTO TSession(PatientID, CreateDate, LastModifiedDate, Name, NotesSubject, Notes, AudiogramID)
                 VALUES(@PatientID, @CreateDate, @LastModifiedDate, @Name, @NotesSubject, @Notes, @AudiogramID)";
            // CreateDate and LastModifiedDate both get creationDate, so a new session starts with
            // equal creation and modification times.
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@PatientID", session.PatientID.DBValue()),
                ("@CreateDate", creationDate.DBValue()),
                ("@LastModifiedDate", creationDate.DBValue()),
                ("@Name", session.Name.DBValue()),
                ("@NotesSubject", session.NotesSubject.DBValue()),
                ("@Notes", session.Notes.DBValue()),
                ("@AudiogramID", session.AudiogramID.DBValue())
            };

            return query;
        }

        /// <summary>
        /// Returns an empty string for null or empty input, and never returns null.
        /// </summary>
        private static string GetSanitizedFittingStorageDisplayString(string displayString)
        {
            string sanitizedDisplayString = string.Empty;
            if (!string.IsNullOrEmpty(displayString))
            {
                // Cuts the text to at most 50 characters. For example, a 60-character text keeps
                // characters 0 to 49, and a 50-character text is kept whole.
                sanitizedDisplayString = displayString.Length <= 50
                    ? displayString
                    : displayString.Substring(0, 50);
            }

            return sanitizedDisplayString;
        }

        /// <summary>
        /// Create a patient
        /// </summary>
        /// <param name="patient">The patient object</param>
        /// <param name="creationDate">The new patient creation date.</param>
        /// <returns></returns>
        public static Query CreatePatient(IStandAloneDataProvider.Patient patient, DateTime creationDate)
        {
            // Inserts all 24 data columns, and each has a placeholder with the same name. ID is
            // not written.
            Query query = new Query();
            query.Text =
                @"INSERT INTO TPatient(PatientNumber, CreateDate, FirstName, LastName,
                    MiddleName, Gender, BirthDate, Address1, Address2, Address3,
	                Province, PostalCode, City, PhoneHome, PhoneWork, PhoneCell,
	                MedicalHistory, InsuranceCompany, InsuranceNumber, Audiologist,
	                Picture, Email, Guid, NextVisitDate)
                    VALUES(@PatientNumber, @CreateDate, @FirstName, @LastName,  
                    @MiddleName, @Gender, @BirthDate, @Address1, @Address2, @Address3,
                    @Province, @PostalCode, @City, @PhoneHome, @PhoneWork, @PhoneCell,
                    @MedicalHistory, @InsuranceCompany, @InsuranceNumber, @Audiologist,
                    @Picture, @Email, @Guid, @NextVisitDate)";
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@PatientNumber", patient.PatientNumber.DBValue()),
                ("@CreateDate", creationDate.DBValue()),
                ("@FirstName", patient.FirstName.DBValue()),
                ("@LastName", patient.LastName.DBValue()),
                ("@MiddleName", patient.MiddleName.DBValue()),
                ("@Gender", patient.Gender.DBValue()),
                ("@BirthDate", patient.BirthDate.DBValue()),
                ("@Address1", patient.Address1.DBValue()),
                ("@Address2", patient.Address2.DBValue()),
                ("@Address3", patient.Address3.DBValue()),
                ("@Province", patient.Province.DBValue()),
                ("@PostalCode", patient.PostalCode.DBValue()),
                ("@City", patient.City.DBValue()),
                ("@PhoneHome", patient.PhoneHome.DBValue()),
                ("@PhoneWork", patient.PhoneWork.DBValue()),
                ("@PhoneCell", patient.PhoneCell.DBValue()),
                ("@MedicalHistory", patient.MedicalHistory.DBValue()),
                ("@InsuranceCompany", patient.InsuranceCompany.DBValue()),
                ("@InsuranceNumber", patient.InsuranceNumber.DBValue()),
                ("@Audiologist", patient.Audiologist.DBValue()),
                ("@Picture", patient.Picture.DBValue()),
                ("@Email", patient.Email.DBValue()),
                ("@Guid", patient.Guid.DBValue()),
                ("@NextVisitDate", patient.NextVisitDate.DBValue())
            };

            return query;
        }

        /// <summary>
        /// Removes only the TPatient row. The statement does not touch the patient's sessions,
        /// fitting storages or audiograms.
        /// </summary>
        public static Query DeletePatient(long patientId)
        {
            Query query = new Query();
            query.Text =
                @"DELETE FROM TPatient WHERE ID = @PatientID";
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@PatientID", patientId.DBValue())
            };

            return query;
        }

        public static Query GetPatient(long patientId)
        {
            Query query = new Query();
            // The LEFT OUTER JOIN keeps a patient with no sessions, whose LastModifiedDate is then
            // null. A patient with several sessions gives one row per session, in unspecified
            // order. P.ID and P.CreateDate are qualified because TSession has columns with the
            // same names.
            query.Text =
                @"SELECT P.ID, PatientNumber, P.CreateDate, FirstName, LastName,
                    MiddleName, Gender, BirthDate, Address1, Address2, Address3,
	                Province, PostalCode, City, PhoneHome, PhoneWork, PhoneCell,
	                MedicalHistory, InsuranceCompany, InsuranceNumber, Audiologist,
	                Picture, Email, Guid, NextVisitDate, S.LastModifiedDate
                    FROM TPatient P LEFT OUTER JOIN TSession S ON P.ID = S.PatientID
                    WHERE P.ID = @PatientID";
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@PatientID", patientId.DBValue())
            };

            return query;
        }

        /// <summary>
        /// Looks up a patient by the Guid column instead of the numeric ID. It selects the same 25
        /// columns as GetPatients.
        /// </summary>
        public static Query GetPatientFromGuid(Guid patientGuid)
        {
            Query query = new Query();
            query.Text =
                @"SELECT ID, PatientNumber, CreateDate, FirstName, LastName,
                    MiddleName, Gender, BirthDate, Address1, Address2, Address3,
                    Province, PostalCode, City, PhoneHome, PhoneWork, PhoneCell,
                    MedicalHistory, InsuranceCompany, InsuranceNumber, Audiologist,
                    Picture, Email, Guid, NextVisitDate
             FROM TPatient
             WHERE Guid = @Guid";
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@Guid", patientGuid.DBValue())
            };

            return query;
        }

        public static Query GetPatients()
        {
            // The SQL has no placeholders, so Parameters is never assigned and keeps its default
            // of null.
            Query query = new Query();
            query.Text = 
            @"SELECT ID, PatientNumber, CreateDate, FirstName, LastName,
                    MiddleName, Gender, BirthDate, Address1, Address2, Address3,
                    Province, PostalCode, City, PhoneHome, PhoneWork, PhoneCell,
                    MedicalHistory, InsuranceCompany, InsuranceNumber, Audiologist,
                    Picture, Email, Guid, NextVisitDate
             FROM TPatient";

            return query;
        }

        public static Query GetPatientCount()
        {
            // Returns one row with one column, the number of patient rows. Like GetPatients, it
            // leaves Parameters unassigned.
            Query query = new Query();
            query.Text =
                @"SELECT COUNT(*)
             FROM TPatient";

            return query;
        }

        /// <summary>
        /// CreateDate is not changed by an update, so the stored creation date is kept.
        /// </summary>
        public static Query UpdatePatient(IStandAloneDataProvider.Patient patient)
        {
            Query query = new Query();
            query.Text =
                @"UPDATE TPatient SET PatientNumber = @PatientNumber,
                    FirstName = @FirstName, LastName = @LastName,
                    MiddleName =@MiddleName, Gender = @Gender, BirthDate = @BirthDate,
                    Address1 = @Address1, Address2 = @Address2, Address3 = @Address3,
	                Province = @Province, PostalCode = @PostalCode, City = @City, PhoneHome = @PhoneHome,
                    PhoneWork = @PhoneWork, PhoneCell = @PhoneCell,
	                MedicalHistory = @MedicalHistory, InsuranceCompany = @InsuranceCompany,
                    InsuranceNumber = @InsuranceNumber, Audiologist = @Audiologist,
	                Picture = @Picture, Email = @Email, Guid = @Guid, NextVisitDate = @NextVisitDate
                    WHERE ID=@PatientID";
            // The list holds 24 entries: the 23 SET columns plus @PatientID. @PatientID takes
            // patient.ID and is used only to select the row.
            query.Parameters = new List<(string parameterName, object? parameterValue)>
            {
                ("@PatientNumber", patient.PatientNumber.DBValue()),
                ("@FirstName", patient.FirstName.DBValue()),
                ("@LastName", patient.LastName.DBValue()),
                ("@MiddleName", patient.MiddleName.DBValue()),
                ("@Gender", patient.Gender.DBValue()),
                ("@BirthDate", patient.BirthDate.DBValue()),
                ("@Address1", patient.Address1.DBValue()),
                ("@Address2", patient.Address2.DBValue()),
                ("@Address3", patient.Address3.DBValue()),
                ("@Province", patient.Province.DBValue()),
                ("@PostalCode", patient.PostalCode.DBValue()),
                ("@City", patient.City.DBValue()),
                ("@PhoneHome", patient.PhoneHome.DBValue()),
                ("@PhoneWork", patient.PhoneWork.DBValue()),
                ("@PhoneCell", patient.PhoneCell.DBValue()),
                ("@MedicalHistory", patient.MedicalHistory.DBValue()),
                ("@InsuranceCompany", patient.InsuranceCompany.DBValue()),
                ("@InsuranceNumber", patient.InsuranceNumber.DBValue()),
                ("@Audiologist", patient.Audiologist.DBValue()),
                ("@Picture", patient.Picture.DBValue()),
                ("@Email", patient.Email.DBValue()),
                ("@Guid", patient.Guid.DBValue()),
                ("@NextVisitDate", patient.NextVisitDate.DBValue()),
                ("@PatientID", patient.ID.DBValue())
            };

            return query;
        }
    }
}
