using System.Data;
using System.Data.SqlServerCe;
using CyveZo.Fuse.StandaloneDomain.Properties;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.StandaloneDomain.Data
{
    internal class SAUpgradeTo1_2 : StandaloneUpgradeBase
    {
        /// <summary>
        /// Supplies RequiredVersion, the version written once all steps succeed.
        /// </summary>
        private Settings _Settings = Settings.Default;

        internal override bool PerformUpgrade(IDbConnection inConnection)
        {
            var success = false;
            try
            {
                if (inConnection == null)
                {
                    throw new System.ArgumentNullException("You must provide a connection in order to perform upgrades.");
                }

                // The backup, DDL and SqlCeCommand helpers below need a SQL Server Compact
                // connection specifically.
                var connection = inConnection as SqlCeConnection;

                if (connection == null)
                {
                    throw new System.ArgumentNullException("Invalid Connection; expecting SqlCeConnection");
                }

                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                var fromVersion = new System.Version(1, 1, 0, 0);
                var version = GetDatabaseVersion(connection);

                // Only do the upgrade if we need to.
                if (version != null && !version.Equals(fromVersion))
                {
                    // It is possible that an earlier upgrade has already been done, but not this one,
                    // in which case we should check with the next one to do the right thing.
                    // Otherwise we are done here.
                    if (Next != null)
                    {
                        return (Next.PerformUpgrade(connection));
                    }

                    return false;
                }

                // Need to backup the database before we perform an upgrade.
                if (!BackupDatabase(connection.Database, version.ToString()))
                {
                    return false;
                }

                // This must run before DropTAudiogramSessionID, because the pairs are read through
                // TAudiogram.SessionID, which that step removes.
                DataTable dtAudiogram = PreviousData(connection);
                if (dtAudiogram == null)
                {
                    return false;
                }

                // The first pair's audiogram becomes the default that fills the new NOT NULL
                // column for every existing session, and -1 is used when there are no pairs.
                int audiogramId = dtAudiogram.Rows.Count > 0 ? int.Parse(dtAudiogram.Rows[0]["AudiogramID"].ToString()) : -1;

                success = AddAGColumnToTSession(connection, audiogramId);

                if (!success)
                {
                    return success;
                }

                // Replaces that default with each patient's own audiogram, going by the pairs read
                // earlier.
                success = PopulateAGs(connection, dtAudiogram);

                if (!success)
                {
                    return success;
                }

                success = DropTAudiogramSessionID(connection);

                if (!success)
                {
                    return success;
                }

                if (success)
                {
                    var expectedDatabaseVersion = new System.Version(_Settings.RequiredVersion);
                    // The context is reset only if the version write succeeds, but the method
                    // returns true either way.
                    if (SetDatabaseVersion(connection, expectedDatabaseVersion))
                    {
                        SADataContext.ReSetInstance();
                    }

                    return true;
                }

                return false;
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return false;
            }
        }

        #region Private helper functions.

        /// <summary>
        /// Returns each distinct combination of patient, audiogram and session joined through
        /// TAudiogram.SessionID, or null if loading into the table fails. Rows come back in
        /// whatever order the database returns them.
        /// </summary>
        private DataTable PreviousData(SqlCeConnection connection)
        {
            var dt = new DataTable();
            const string querystring = "SELECT DISTINCT PatientID, A.ID as AudiogramID, A.SessionID FROM TSession as S, TAudiogram as A " +
                                       " WHERE S.ID = A.SessionID";

            using (var command = new SqlCeCommand(querystring, connection))
            {
                // The reader is closed in finally whether or not Load succeeds.
                var reader = command.ExecuteReader();
                try
                {
                    dt.Load(reader);
                }
                catch (System.Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                    return null;
                }
                finally
                {
                    reader.Close();
                }
            }

            return dt;
        }

        /// <summary>
        /// Adds AudiogramID to TSession as NOT NULL with a default so existing rows receive
        /// defaultValue, then links it to TAudiogram.ID with a foreign key. The column has to exist
        /// before the constraint can name it.
        /// </summary>
        private bool AddAGColumnToTSession(SqlCeConnection connection, int defaultValue)
        {
            var outval = true;
            // add column first
            var queryString = "ALTER TABLE TSession ADD AudiogramID int NOT NULL " +
                              " DEFAULT(" + defaultValue.ToString() + ")";

            try
            {
                using (var command = new SqlCeCommand(queryString, connection))
                {
                    command.ExecuteNonQuery();
                }


                // then foreign  key
                queryString = "ALTER TABLE TSession ADD CONSTRAINT " +
                              "FK_TSession_TAudiogram " +
                              " FOREIGN KEY (AudiogramID) " +
                              "REFERENCES TAudiogram (ID)";
                using (var command = new SqlCeCommand(queryString, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return false;
            }

            return outval;
        }

        /// <summary>
        /// Sets AudiogramID on every session of each row's patient. A patient with several rows is
        /// updated once per row, so the last row read wins: rows (patient 7, audiogram 3) then (7,
        /// 5) leave all of patient 7's sessions at 5. An empty table leaves the defaults in place
        /// and returns true.
        /// </summary>
        private bool PopulateAGs(SqlCeConnection connection, DataTable dtAGperPatient)
        {
            var outval = true;
            if (dtAGperPatient.Rows.Count > 0)
            {
                foreach (DataRow row in dtAGperPatient.Rows)
                {
                    var patientId = int.Parse(row["PatientID"].ToString());
                    var agId = int.Parse(row["AudiogramID"].ToString());
                    var queryString =
                        " UPDATE TSession " +
                        " SET AudiogramID=" + agId.ToString() +
                        " WHERE " +
                        " PatientID =" + patientId.ToString();
                    using (var command = new SqlCeCommand(queryString, connection))
                    {
                        try
                        {
                            command.ExecuteNonQuery();
                        }
                        catch (System.Exception ex)
                        {
                            ExceptionHandler.HandleException(ex);
                            return false;
                        }
                    }
                }
            }

            return outval;
        }

        /// <summary>
        /// Drops the foreign key before the column it is defined on. A failure in either statement
        /// is reported and returns false, and the column drop doesn't run if the constraint drop
        /// failed.
        /// </summary>
        private bool DropTAudiogramSessionID(SqlCeConnection connection)
        {
            var outval = true;
            var queryString = "ALTER TABLE TAudiogram DROP CONSTRAINT FK_TAudiogram_TSession";

            // first drop foreign key
            using (var command = new SqlCeCommand(queryString, connection))
            {
                try
                {
                    command.ExecuteNonQuery();
                }
                catch (System.Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                    return false;
                }
            }

            // then drop column
            queryString = "ALTER TABLE TAudiogram DROP COLUMN SessionID";
            using (var command = new SqlCeCommand(queryString, connection))
            {
                try
                {
                    command.ExecuteNonQuery();
                }
                catch (System.Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                    return false;
                }
            }

            return outval;
        }

        #endregion //Private helper functions
    }
}
