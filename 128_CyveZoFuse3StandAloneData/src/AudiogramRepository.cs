/*
 * Stores and loads audiograms in a standalone SQL database through an injected data context. Each
 * audiogram is split into a header row, its curve rows and each curve's point rows. Writes go from
 * the top down (audiogram, then curves, then points), and deletes go from the bottom up so
 * children are removed before their parent. Reads run one query for audiogram rows, then one curve
 * query per audiogram and one point query per curve, with the readers nested. UpdateAudiogram is
 * the one method that runs inside a transaction; it matches curves by (CurveType, EarSide) and
 * points by Frequency to decide what to update, insert or delete.
 */
using DRANOZA.Patients.StandAlone.SQL;
using CyveZo.Fuse2.IStandAloneDataProvider;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.StandAloneData
{
    internal class AudiogramRepository: IAudiogramRepository
    {
        /// <summary>
        /// Every query and command in this class runs through this context, including the
        /// transaction that UpdateAudiogram begins and ends.
        /// </summary>
        IStandaloneSQLDataContext _DataContext;
        public AudiogramRepository(IStandaloneSQLDataContext dataContext)
        {
            _DataContext = dataContext;
        }

        /// <summary>
        /// Inserts the header stamped with creationDate and gets back its new ID. Curves are
        /// inserted only when that ID is positive. For each curve, its points are written only when
        /// the curve insert also returned a positive ID. The header ID is returned as received, so
        /// a non-positive result means no curves were written.
        /// </summary>
        public async Task<long> CreateAudiogram(Audiogram audiogram, DateTime creationDate)
        {
            var q1 = Query.CreateAudiogram(creationDate);
            var audiogramId = await _DataContext.ExecuteSQLCommandAndReturnId(q1.Text, q1.Parameters, CommandType.Text);
            if (audiogramId > 0)
            {
                foreach (var curve in audiogram.Curves)
                {
                    // The parent ID is passed as a string, and the ear side is passed both inside
                    // the curve and as a separate argument.
                    var q2 = Query.AddAudiogramCurve(audiogramId.ToString(), curve, curve.EarSide);
                    var curveId = await _DataContext.ExecuteSQLCommandAndReturnId(q2.Text, q2.Parameters, CommandType.Text);
                    if (curveId > 0)
                    {
                        // All points of the curve go into one command rather than one command per
                        // point.
                        var q3 = Query.AddAudiogramCurvePoints(curveId, curve);
                        await _DataContext.ExecuteSQLCommand(q3.Text, q3.Parameters, CommandType.Text);
                    }
                }
            }

            return audiogramId;
        }

        /// <summary>
        /// Reads the audiogram's curves and, for each one, deletes its points before the curve row
        /// itself. The delete commands run while the curve reader is still open. Returns true only
        /// when the final header delete reports at least one affected row.
        /// </summary>
        public async Task<bool> DeleteAudiogram(long audiogramId)
        {
            var q1 = Query.LoadAudiogramCurves(audiogramId);
            await using (var curveReader = (CommandWrappingDataReader)await _DataContext.ExecuteSQLQuery(q1.Text, q1.Parameters, CommandType.Text))
            {
                while (curveReader.Read())
                {
                    int curveId = Convert.ToInt32(curveReader.ValueOf("ID"));
                    var q2 = Query.DeleteAudiogramCurvePoints(curveId);
                    await _DataContext.ExecuteSQLCommand(q2.Text, q2.Parameters, CommandType.Text);

                    var q3 = Query.DeleteAudiogramCurve(curveId);
                    await _DataContext.ExecuteSQLCommand(q3.Text, q3.Parameters, CommandType.Text);
                }

                // The header is deleted last, after every curve row has been read and removed, so
                // no child rows point at a missing audiogram during the loop.
                var q4 = Query.DeleteAudiogram(audiogramId);
                var result = await _DataContext.ExecuteSQLCommand(q4.Text, q4.Parameters, CommandType.Text);
                return (result > 0);
            }
        }

        /// <summary>
        /// Looks up by session ID rather than audiogram ID. Returns the first audiogram the query
        /// yields, or null when there are none.
        /// </summary>
        public async Task<Audiogram> GetAudiogram(long sessionId)
        {
            var q = Query.LoadAudiogramBySessionID(sessionId);
            await using (var reader = (CommandWrappingDataReader)await _DataContext.ExecuteSQLQuery(q.Text, q.Parameters, CommandType.Text))
            {
                return await ReadAudiogramAsync(reader);
            }
        }

        /// <summary>
        /// Uses the same patient query as GetHostAudiograms but with 1 instead of 0 as the second
        /// argument. Only the first row it returns is kept, or null when it returns none.
        /// </summary>
        public async Task<Audiogram> GetLatestAudiogram(long patientId)
        {
            var q = Query.LoadAudiogramsByPatientID(patientId, 1);
            await using (var reader = (CommandWrappingDataReader)await _DataContext.ExecuteSQLQuery(q.Text, q.Parameters, CommandType.Text))
            {
                return await ReadAudiogramAsync(reader);
            }
        }

        /// <summary>
        /// Reconciles the stored audiogram with the incoming one inside a single transaction. The
        /// steps are: load the existing curves, preload all of their points in one query, then
        /// update, insert or delete points for each incoming curve. After that, curves that are
        /// absent from the payload are deleted, and finally the header is touched with
        /// modificationDate. Any exception rolls back and yields false instead of propagating.
        /// </summary>
        public async Task<bool> UpdateAudiogram(Audiogram audiogram, DateTime modificationDate)
        {
            bool result = false;

            try
            {
                await _DataContext.BeginTransaction();
                var q1 = Query.LoadCurveIndexForAudiogram(audiogram.ID);
                await using (var rCurves = (CommandWrappingDataReader)await _DataContext.ExecuteSQLQuery(q1.Text, q1.Parameters, CommandType.Text))
                {
                    // Build dictionary of existing curves by natural key
                    var existingCurves = new Dictionary<(int CurveType, int EarSide), long>();

                    // Collect all curve IDs for the audiogram
                    var curveIds = new List<long>();
                    // If two rows share a (CurveType, EarSide) pair, the dictionary keeps the last
                    // ID read, while curveIds keeps both.
                    while (rCurves.Read())
                    {
                        long cid = Convert.ToInt64(rCurves.ValueOf("ID"));
                        int ct = Convert.ToInt32(rCurves.ValueOf("CurveType"));
                        int es = Convert.ToInt32(rCurves.ValueOf("EarSide"));

                        existingCurves[(ct, es)] = cid;
                        curveIds.Add(cid);
                    }

                    // Preload all curve points for these curves
                    // Structure: curveId -> { frequency -> (pointId, frequency) }
                    var existingPointsByCurve = new Dictionary<long, Dictionary<int, (long PointId, int Frequency)>>();

                    // The points query is skipped when there are no curves, so it is never built
                    // from an empty ID list.
                    if (curveIds.Count > 0)
                    {
                        var cq = Query.LoadCurvePointsForCurves(curveIds);
                        await using (var rpoints = (CommandWrappingDataReader)await _DataContext.ExecuteSQLQuery(cq.Text, cq.Parameters, CommandType.Text))
                        {
                            while (rpoints.Read())
                            {
                                long cid = Convert.ToInt64(rpoints.ValueOf("CurveID"));
                                long pid = Convert.ToInt64(rpoints.ValueOf("ID"));
                                int freq = Convert.ToInt32(rpoints.ValueOf("Frequency"));

                                if (!existingPointsByCurve.TryGetValue(cid, out var pointsDict))
                                {
                                    pointsDict = new Dictionary<int, (long PointId, int Frequency)>();
                                    existingPointsByCurve[cid] = pointsDict;
                                }

                                // Points are keyed by frequency, so if a curve has two rows with
                                // the same frequency, the last one read is kept.
                                pointsDict[freq] = (pid, freq);
                            }
                        }
                    }

                    // Track curves we navigate to in incoming data
                    var touchedCurveIds = new HashSet<long>();

                    // A null Curves collection counts as empty: no curve gets touched, so the
                    // cleanup loop below deletes every existing curve and its points.
                    foreach (var inCurve in audiogram.Curves ?? Enumerable.Empty<Curve>())
                    {
                        long curveId;

                        var key = (inCurve.CurveType, inCurve.EarSide);
                        // Curves are matched on their natural key, not on ID. Two incoming curves
                        // with the same key both resolve to the same stored curve.
                        if (existingCurves.TryGetValue(key, out var existingCurveId))
                        {
                            curveId = existingCurveId;
                            touchedCurveIds.Add(curveId);
                        }
                        else
                        {
                            var q2 = Query.AddAudiogramCurve(audiogram.ID.ToString(), inCurve, inCurve.EarSide);

                            // A newly inserted curve has no entry in existingPointsByCurve, so
                            // dbPoints is empty. All of its points are then inserted, and the
                            // delete step is skipped.
                            curveId = await _DataContext.ExecuteSQLCommandAndReturnId(q2.Text, q2.Parameters, CommandType.Text);

                            // Throwing here sends control to the catch below, which rolls back
                            // everything written so far.
                            if (curveId <= 0)
                                throw new InvalidOperationException("Failed to insert curve.");
                            touchedCurveIds.Add(curveId);
                        }

                        // Compare points by "Frequency" (dictionary key) rather than loading points separately
                        // Retrieve points map for this curve (may be empty)
                        var dbPoints = existingPointsByCurve.TryGetValue(curveId, out var pointsMap) 
                            ? pointsMap 
                            : new Dictionary<int, (long PointId, int Frequency)>();

                        // Upsert each incoming point by Frequency
                        var incomingFreqs = new HashSet<int>(inCurve.CurvePoints?.Select(p => p.Frequency) ?? Enumerable.Empty<int>());
                        // When CurvePoints is null, incomingFreqs is empty, so any stored points
                        // reach the delete step with an empty frequency set.
                        if (inCurve.CurvePoints != null)
                        {
                            foreach (var p in inCurve.CurvePoints)
                            {
                                // Example: the stored points are at 500 and 1000 and the incoming
                                // points are at 1000 and 2000. The point at 1000 is updated
                                // through its stored point ID, 2000 is inserted, and the delete
                                // step then receives {1000, 2000}, which leaves 500 to be removed.
                                if (dbPoints.TryGetValue(p.Frequency, out var existingPointInfo))
                                {
                                    var uq = Query.UpdateCurvePoint(existingPointInfo.PointId, p);
                                    await _DataContext.ExecuteSQLCommand(uq.Text, uq.Parameters, CommandType.Text);
                                }
                                else
                                {
                                    var iq = Query.AddSingleCurvePoint(curveId, p);
                                    await _DataContext.ExecuteSQLCommand(iq.Text, iq.Parameters, CommandType.Text);
                                }
                            }
                        }

                        // Delete DB points missing from incoming (by frequency)
                        if (dbPoints.Count > 0)
                        {
                            var incomingFreqsSet = incomingFreqs;
                            // The delete query is built from the full incoming frequency set, and
                            // it runs only when the builder returns something other than null.
                            var dq = Query.DeleteCurvePointsNotInFrequencies(curveId, incomingFreqsSet);
                            if (dq != null)
                                await _DataContext.ExecuteSQLCommand(dq.Text, dq.Parameters, CommandType.Text);
                        }
                    }

                    // Delete curves that existed in DB but were not navigated to in the payload.
                    foreach (var kvp in existingCurves)
                    {
                        // Only curves found in the initial read are candidates. A curve inserted
                        // during this update is in touchedCurveIds but not in existingCurves, so
                        // it is never considered here.
                        var curveId = kvp.Value;
                        // curveId was discovered in the DB read loop above
                        if (!touchedCurveIds.Contains(curveId))
                        {
                            // Remove points first
                            var qPts = Query.DeleteCurvePointsByCurveId(curveId);
                            // The points are removed before their curve row, in the same
                            // child-first order that DeleteAudiogram uses.
                            await _DataContext.ExecuteSQLCommand(qPts.Text, qPts.Parameters, CommandType.Text);

                            var qCur = Query.DeleteCurveById(curveId);
                            await _DataContext.ExecuteSQLCommand(qCur.Text, qCur.Parameters, CommandType.Text);
                        }
                    }

                    // The header's modification date is updated whenever this point is reached,
                    // even if no curve or point changed.
                    var q4 = Query.TouchAudiogram(audiogram.ID.ToString(), modificationDate);
                    await _DataContext.ExecuteSQLCommand(q4.Text, q4.Parameters, CommandType.Text);

                    // The commit happens only after every step above has succeeded, and result
                    // becomes true only after the commit call returns.
                    await _DataContext.EndTransaction(true);
                    result = true;
                }
            }
            catch (Exception)
            {
                // This also runs when BeginTransaction itself throws. The exception is swallowed,
                // so callers see only false, without the cause.
                await _DataContext.EndTransaction(false);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Returns every audiogram the patient query yields when given 0 as its second argument, or
        /// an empty list when it yields none.
        /// </summary>
        public async Task<List<Audiogram>> GetHostAudiograms(long patientId)
        {
            var q = Query.LoadAudiogramsByPatientID(patientId, 0);
            await using (var reader = (CommandWrappingDataReader)await _DataContext.ExecuteSQLQuery(q.Text, q.Parameters, CommandType.Text))
            {
                return await ReadAudiogramsAsync(reader);
            }
        }

        /// <summary>
        /// Reads a single audiogram from the provided <see cref="IDataReader"/>.
        /// </summary>
        /// <remarks>This method extracts an <see cref="Audiogram"/> object from the first row of the data
        /// reader. Ensure that the data reader is positioned correctly before calling this method.</remarks>
        /// <param name="reader">The <see cref="IDataReader"/> containing the audiogram data to read. Must not be <see langword="null"/>.</param>
        /// <returns>An <see cref="Audiogram"/> instance populated with the data from the first row of the data reader, or <see
        /// langword="null"/> if the data reader is empty.</returns>
        private async Task<Audiogram> ReadAudiogramAsync(IDataReader reader)
        {
            // Every row in the reader, along with all of its curves and points, is read before
            // only the first audiogram is kept.
            var results = await ReadAudiogramsAsync(reader);
            return results.Count > 0 ? results[0] : null;
        }
        /// <summary>
        /// Reads audiogram data from the specified <see cref="IDataReader"/> and returns a list of <see
        /// cref="Audiogram"/> objects.
        /// </summary>
        /// <remarks>This method processes the provided data reader to extract audiogram information,
        /// including curves and curve points. The caller is responsible for managing the lifecycle of the data
        /// reader.</remarks>
        /// <param name="reader">The <see cref="IDataReader"/> instance containing the audiogram data to be read. The data reader must be
        /// positioned at the beginning of the data set.</param>
        /// <returns>A list of <see cref="Audiogram"/> objects populated with data from the data reader. If no data is
        /// available, the list will be empty.</returns>
        private async Task<List<Audiogram>> ReadAudiogramsAsync(IDataReader reader)
        {
            List<Audiogram> audiograms = new List<Audiogram>();

            // For each audiogram row, a curve query runs, and for each curve a point query runs,
            // while the outer readers stay open. This relies on the data context accepting new
            // queries while another reader is still open.
            while (reader.Read())
            {
                var audiogram = new Audiogram
                {
                    ID = Convert.ToInt64(reader.ValueOf("ID")),
                    CreateDate = Convert.ToDateTime(reader.ValueOf("CreateDate"))
                };

                var q1 = Query.LoadAudiogramCurves(audiogram.ID);
                await using (var curveReader = (CommandWrappingDataReader)await _DataContext.ExecuteSQLQuery(q1.Text, q1.Parameters, CommandType.Text))
                {
                    // Curves is replaced with a new collection for every audiogram, so an
                    // audiogram with no curve rows ends up with an empty collection rather than
                    // null.
                    audiogram.Curves = new System.Collections.ObjectModel.ObservableCollection<Curve>();
                    while (curveReader.Read())
                    {
                        Curve curve = new Curve
                        {
                            ID = Convert.ToInt64(curveReader.ValueOf("ID")),
                            CurveType = Convert.ToInt32(curveReader.ValueOf("CurveType")),
                            EarSide = Convert.ToInt32(curveReader.ValueOf("EarSide"))
                        };

                        var q2 = Query.LoadAudiogramCurvePoints(curve.ID.ToString());
                        await using (var reader2 = (CommandWrappingDataReader)await _DataContext.ExecuteSQLQuery(q2.Text, q2.Parameters, CommandType.Text))
                        {
                            while (reader2.Read())
                            {
                                CurvePoint curvePoint = new CurvePoint
                                {
                                    ID = Convert.ToInt64(reader2.ValueOf("ID")),
                                    CurveID = Convert.ToInt64(reader2.ValueOf("CurveID")),
                                    HearingLevel = Convert.ToDouble(reader2.ValueOf("HearingLevel")),
                                    Frequency = Convert.ToInt32(reader2.ValueOf("Frequency")),
                                    Mask = Convert.ToInt32(reader2.ValueOf("Mask")),
                                    NoResponse = Convert.ToBoolean(reader2.ValueOf("NoResponse")),
                                    MaskedPoint = Convert.ToBoolean(reader2.ValueOf("MaskedPoint"))
                                };
                                // The point is added to curve.CurvePoints, which is not created
                                // here, so this code relies on the Curve type initialising that
                                // collection itself.
                                curve.CurvePoints.Add(curvePoint);
                            }
                            // A curve is added to the audiogram only after all of its points have
                            // been read.
                            audiogram.Curves.Add(curve);
                        }
                    }
                    // An audiogram is added whether or not any curves were found for it.
                    audiograms.Add(audiogram);
                }
            }

            return audiograms;
        }
    }
}
