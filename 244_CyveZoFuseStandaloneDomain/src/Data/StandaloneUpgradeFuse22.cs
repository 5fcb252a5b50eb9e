using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.StandaloneDomain.Properties;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.StandaloneDomain.Data
{
    internal class StandaloneUpgradeFuse22 : StandaloneUpgradeBase
    {
        private Settings _Settings = Settings.Default;

        /// <summary>
        /// Table, column and type names used to build the SQL below. Both ID constants name the ID
        /// column, and MeasuredFrequencyColumn and CurvePointFrequencyColumnName hold the same
        /// name.
        /// </summary>
        private class LocalConstants
        {
            public const string TCurvePointTable = "TCurvePoint";
            public const string NoResponseColumn = "NoResponse";
            public const string TAudiogramTable = "TAudiogram";
            public const string TCurveTable = "TCurve";

            public const string NoResponseColType = "bit not null DEFAULT 0";
            public const string IsMaskedColType = "bit not null DEFAULT 0";
            public const string IsMaskedColumn = "MaskedPoint";
            public const string CurvePointFrequencyColumnName = "Frequency";
            public const string CurvePointHearingLevelColumnName = "HearingLevel";
            public const string CurvePointMaskColumnName = "Mask";
            public const string MeasuredFrequencyColumn = "Frequency";

            public const string AudiogramIdColumnName = "ID";
            public const string CurvePointIdColumnName = "ID";
        }

        internal override bool PerformUpgrade(IDbConnection connection)
        {
            var success = false;
            try
            {
                if (connection == null)
                {
                    throw new System.ArgumentNullException("You must provide a connection in order to perform upgrades.");
                }

                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                // A null version, from an empty MetaData table or a failed read, fails the check
                // below, so the upgrade runs and the backup is named with 1.0.0.0.
                var fromVersion = new System.Version(1, 0, 0, 0);
                var version = GetDatabaseVersion(connection);

                // Only do the upgrade if we need to.
                if (version != null && !version.Equals(fromVersion))
                {
                    // It is possible that this upgrade has already been done, but not the version 1.1 one,
                    // in which case we should check with the next one to do the right thing.
                    // Otherwise we are done here.
                    if (Next != null)
                    {
                        return (Next.PerformUpgrade(connection));
                    }

                    return false;
                }

                // Need to backup the database before we perform an upgrade.
                if (!BackupDatabase(connection.Database, (version ?? fromVersion).ToString()))
                {
                    return false;
                }

                // Steps run in order, and each runs only if the one before succeeded. MaskedPoint
                // is added before MergeMaskedCurves, whose updates set that column.
                success = AddNoResponseColumn(connection);
                if (success)
                {
                    success = AddIsMaskedColumn(connection);
                    if (success)
                    {
                        success = MergeMaskedCurves(connection);
                    }
                }

                if (success)
                {
                    var expectedDatabaseVersion = new System.Version(_Settings.RequiredVersion);
                    if (SetDatabaseVersion(connection, expectedDatabaseVersion))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return false;
            }
        }

        #region ALTER DataBase functions

        /// <summary>
        /// Skips the ALTER when the column already exists, so a rerun after a partial upgrade still
        /// succeeds. The NOT NULL DEFAULT 0 type fills existing rows with 0.
        /// </summary>
        internal bool AddNoResponseColumn(IDbConnection connection)
        {
            if (ColumnExists(connection, LocalConstants.TCurvePointTable, LocalConstants.NoResponseColumn))
            {
                return true;
            }

            return AddColumn(connection, LocalConstants.TCurvePointTable, LocalConstants.NoResponseColumn, LocalConstants.NoResponseColType);
        }

        internal bool AddIsMaskedColumn(IDbConnection connection)
        {
            if (ColumnExists(connection, LocalConstants.TCurvePointTable, LocalConstants.IsMaskedColumn))
            {
                return true;
            }

            return AddColumn(connection, LocalConstants.TCurvePointTable, LocalConstants.IsMaskedColumn, LocalConstants.IsMaskedColType);
        }
        #endregion  //ALTER DataBase functions

        #region Convert Masked Curves functions

        /// <summary>
        /// Reads every audiogram ID and runs four conversions for each: aided and air-conduction
        /// curves on each ear. The loop ends early once any conversion fails, leaving the result
        /// false. With no audiograms it returns true.
        /// </summary>
        internal bool MergeMaskedCurves(IDbConnection connection)
        {
            var success = false;
            IDataReader reader = null;

            try
            {
                if (connection == null)
                {
                    throw new System.ArgumentNullException("You must provide a connection in order to perform upgrades.");
                }

                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                var sql_AUDIOGRAMS = string.Format("select {0} from {1}", LocalConstants.AudiogramIdColumnName, LocalConstants.TAudiogramTable);

                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql_AUDIOGRAMS;
                    // This reader stays open while ConvertMaskedCurve runs its own commands on the
                    // same connection.
                    reader = command.ExecuteReader();
                    success = true;

                    // Iterate through the audiograms 
                    while (reader != null && (reader.Read() == true && success == true))
                    {
                        // Convert "Aided Mask right" into "Aided right"
                        success = ConvertMaskedCurve(connection, (int)reader["ID"], EarSide.RIGHT_EAR, CurveTypes.AidedThreshold, CurveTypes.AidedMasked);
                        // Convert "Aided Mask left"  into "Aided left"
                        if (success)
                        {
                            success = ConvertMaskedCurve(connection, (int)reader["ID"], EarSide.LEFT_EAR, CurveTypes.AidedThreshold, CurveTypes.AidedMasked);
                        }

                        // Convert "Unaided Mask right" into "Unaided right"
                        if (success)
                        {
                            success = ConvertMaskedCurve(connection, (int)reader["ID"], EarSide.RIGHT_EAR, CurveTypes.AirConduction, CurveTypes.AirConduction_Masked);
                        }

                        // Convert "Unaided Mask left"  into "Unaided left"
                        if (success)
                        {
                            success = ConvertMaskedCurve(connection, (int)reader["ID"], EarSide.LEFT_EAR, CurveTypes.AirConduction, CurveTypes.AirConduction_Masked);
                        }
                    }

                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                success = false;
            }
            finally
            {
                // Closing again in finally covers the path where an exception skipped the close
                // above.
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return success;
        }

        /// <summary>
        /// Looks up the masked curve of SourceType for this audiogram and ear; when there is none,
        /// nothing changes and it returns true. If no curve of DestinationType exists, the masked
        /// curve is kept, its points are flagged as masked and its type is changed. Otherwise its
        /// points are merged into that curve and the masked curve is deleted.
        /// </summary>
        internal bool ConvertMaskedCurve(IDbConnection connection, int AudiogramId, EarSide Side, CurveTypes     DestinationType, CurveTypes SourceType)
        {
            var success = false;

            try
            {
                if (connection == null)
                {
                    throw new System.ArgumentNullException("You must provide a connection in order to perform upgrades.");
                }

                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                var sql_selectMaskedCurve = string.Format("SELECT ID FROM {0} where AudiogramID = {1} and EarSide = {2} and CurveType = {3}",
                                                          LocalConstants.TCurveTable, AudiogramId, (int)Side, (int)SourceType);

                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql_selectMaskedCurve;
                    // ExecuteScalar returns the first matching ID, or null when no curve matches,
                    // so each call handles at most one masked curve per audiogram, ear and type.
                    var p_maskedCurveId = command.ExecuteScalar();

                    if (p_maskedCurveId != null)
                    {
                        // CurveType to check for
                        var sql_selectNonMaskedCurve = string.Format("SELECT ID FROM {0} where AudiogramID = {1} and EarSide = {2} and CurveType = {3}",
                                                                     LocalConstants.TCurveTable, AudiogramId, (int)Side, (int)DestinationType);

                        using (var command2 = connection.CreateCommand())
                        {
                            command2.CommandText = sql_selectNonMaskedCurve;
                            var p_nonMaskedCurveId = command2.ExecuteScalar();

                            // There doesn't exist a pure threshold curve for this earSide
                            if (p_nonMaskedCurveId == null)
                            {
                                // Mark all masked points in curve 
                                success = SetMaskedPoints(connection, (int)p_maskedCurveId);

                                // Change the curve type from masked to threshold
                                if (success)
                                {
                                    success = SetCurveType(connection, (int)p_maskedCurveId, DestinationType);
                                }
                            }
                            else
                            {
                                // There exists a curve with curveType threshold, so merge points from mask curve into threshold curve
                                success = ConvertMaskedCurvePoints(connection, (int)p_nonMaskedCurveId, (int)p_maskedCurveId);

                                // and then delete the curve
                                if (success)
                                {
                                    // Runs only after the merge succeeded, when each source point
                                    // has been either deleted or moved to the destination curve.
                                    success = DeleteCurve(connection, (int)p_maskedCurveId);
                                }
                            }
                        }
                    }
                    else
                    {
                        success = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Flags every point of the curve as masked. A curve with no points still returns true.
        /// </summary>
        internal bool SetMaskedPoints(IDbConnection connection, int CurveId)
        {
            var queryString = string.Format("Update {0} set {1} = 1 where CurveID = {2}", LocalConstants.TCurvePointTable, LocalConstants.IsMaskedColumn, CurveId);
            return RunNonQuery(connection, queryString);
        }

        internal bool SetCurveType(IDbConnection connection, int CurveId, CurveTypes CurveType)
        {
            var queryString = string.Format("Update {0} set CurveType = {1} where ID = {2}", LocalConstants.TCurveTable, (int)CurveType, CurveId);
            return RunNonQuery(connection, queryString);
        }

        /// <summary>
        /// Merges the points of curveIdSource into curveIdDestination by frequency. A destination
        /// point at the same frequency takes the source point's hearing level and mask and is
        /// flagged masked, and the source point is deleted. Otherwise the source point itself is
        /// moved over and flagged. Example: source points at 500 and 1000 with a destination
        /// holding only 500 overwrite the destination's 500 point, delete the source 500 point, and
        /// reassign the source 1000 point.
        /// </summary>
        internal bool ConvertMaskedCurvePoints(IDbConnection connection, int curveIdDestination, int curveIdSource)
        {
            if (connection == null)
            {
                return false;
            }

            var success = false;

            // The curve points
            IDataReader reader = null;

            try
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                // Selects every column of the source curve's points. The casts below need ID,
                // Frequency, Mask and HearingLevel to be int columns.
                var sql_CURVEPOINTS = string.Format("select * from {1} where CurveId = {2}", LocalConstants.CurvePointIdColumnName,
                                                    LocalConstants.TCurvePointTable, curveIdSource);

                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql_CURVEPOINTS;
                    reader = command.ExecuteReader();
                    success = true;

                    // Iterate through the curve points
                    while (reader != null && (reader.Read() == true && success == true))
                    {
                        // The ID is kept so the point can be deleted or moved after the lookup.
                        var maskedCurvePointId = (int)reader[LocalConstants.CurvePointIdColumnName];  // Use to delete the masked curve point
                        var Frequency = (int)reader[LocalConstants.MeasuredFrequencyColumn];
                        var Mask = (int)reader[LocalConstants.CurvePointMaskColumnName];
                        var HearingLevel = (int)reader[LocalConstants.CurvePointHearingLevelColumnName];

                        // Is there point at that frequency in the destination curve that needs updating?
                        var destinationPointId = GetDestinationPointId(connection, curveIdDestination, Frequency);

                        // GetDestinationPointId returns 0 both for no match and for an error, so
                        // either case moves the source point instead of updating.
                        if (destinationPointId > 0)
                        {
                            success = UpdatePoint(connection, destinationPointId, HearingLevel, Mask);

                            // If point updated, then delete the source point
                            if (success)
                            {
                                success = DeletePoint(connection, maskedCurvePointId);
                            }
                        }
                        else
                        {
                            // Register the source point into the destination curve 
                            success = MovePoint(connection, curveIdDestination, maskedCurvePointId);
                        }
                    }

                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                success = false;
            }
            finally
            {
                reader.Close();
            }

            return success;
        }

        /// <summary>
        /// Returns the ID of the first point on curveId at exactly that frequency, or 0 when there
        /// is none or the query fails.
        /// </summary>
        internal int GetDestinationPointId(IDbConnection connection, int curveId, int Frequency)
        {
            var PointId = 0;

            try
            {
                if (connection == null)
                {
                    throw new System.ArgumentNullException("You must provide a connection in order to perform upgrades.");
                }

                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                var queryString = string.Format("select {0} from {1} where CurveId = {2} and Frequency = {3}",
                                                        LocalConstants.CurvePointIdColumnName, LocalConstants.TCurvePointTable, curveId, Frequency);

                using (var command = connection.CreateCommand())
                {
                    command.CommandText = queryString;
                    var reader = command.ExecuteScalar();

                    if (reader != null)
                    {
                        PointId = (int)reader;
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                PointId = 0;
            }

            return PointId;
        }

        /// <summary>
        /// Placeholders are numbered out of argument order: {1} is the point ID, {2} the hearing
        /// level, {3} the mask and {4} the MaskedPoint column.
        /// </summary>
        internal bool UpdatePoint(IDbConnection connection, int PointId, int HearingLevel, int Mask)
        {
            var queryString = string.Format("Update {0} set HearingLevel = {2}, Mask = {3}, {4} = 1  where ID = {1}", LocalConstants.TCurvePointTable, PointId, HearingLevel, Mask,
                                    LocalConstants.IsMaskedColumn);
            return RunNonQuery(connection, queryString);
        }

        internal bool DeletePoint(IDbConnection connection, int PointId)
        {
            var queryString = string.Format("Delete from {0} where ID = {1}", LocalConstants.TCurvePointTable, PointId);
            return RunNonQuery(connection, queryString);
        }

        /// <summary>
        /// Reassigns the point to curveId and flags it masked, keeping its ID and measured values.
        /// </summary>
        internal bool MovePoint(IDbConnection connection, int curveId, int pointId)
        {
            var queryString = string.Format("Update {0} set CurveID = {1}, {3} = 1 where ID = {2}", LocalConstants.TCurvePointTable, curveId, pointId,
                                    LocalConstants.IsMaskedColumn);
            return RunNonQuery(connection, queryString);
        }

        /// <summary>
        /// Deletes only the TCurve row. ConvertMaskedCurve calls this only after
        /// ConvertMaskedCurvePoints has succeeded for the curve.
        /// </summary>
        internal bool DeleteCurve(IDbConnection connection, int CurveId)
        {
            var queryString = string.Format("Delete from {0} where ID = {1}", LocalConstants.TCurveTable, CurveId);
            return RunNonQuery(connection, queryString);
        }

        #endregion
    }
}
