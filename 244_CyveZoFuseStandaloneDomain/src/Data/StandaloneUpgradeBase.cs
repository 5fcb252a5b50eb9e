/*
 * The base of a chain of database upgrade steps: each step implements PerformUpgrade and can link
 * to a following step through Next, to which it may hand the connection when its own starting
 * version doesn't match. The protected helpers read and write the MetaData version, probe
 * INFORMATION_SCHEMA for tables and columns, run DDL or other non-query statements, and copy the
 * database file to a dated backup. Each connection helper opens the connection if needed and
 * leaves it open. Apart from argument checks, helpers report exceptions to the shared handler and
 * return false or null instead of throwing.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Text;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.StandaloneDomain.Data
{
    public abstract class StandaloneUpgradeBase
    {
        /// <summary>
        /// The following step in the chain; null ends it.
        /// </summary>
        private StandaloneUpgradeBase _Next;

        /// <summary>
        /// Called by the manager on the first step. A step whose starting version doesn't match can
        /// call Next.PerformUpgrade with the same connection.
        /// </summary>
        internal abstract bool PerformUpgrade(IDbConnection connection);

        public StandaloneUpgradeBase Next
        {
            get { return (_Next); }
            set { _Next = value; }
        }

        #region Protected Functions

        /// <summary>
        /// Get the database version from the database via ms sql ce.
        /// </summary>
        /// <param name="connection">The DbConnecection to read the version from.</param>
        /// <returns>The Version instance containing the database version.</returns>
        protected virtual System.Version GetDatabaseVersion(IDbConnection connection)
        {
            if (connection == null)
            {
                throw new System.ArgumentNullException("You must provide a connection.");
            }

            // Stays null when MetaData has no rows or when the query or the parse fails.
            System.Version version = null;
            var queryString = "SELECT Version FROM MetaData;";

            try
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                using (var command = connection.CreateCommand())
                {
                    command.CommandText = queryString;
                    var dbReader = command.ExecuteReader();

                    try
                    {
                        if (dbReader != null && (dbReader.Read()))
                        {
                            version = new System.Version(dbReader.GetString(0));
                        }
                    }
                    finally
                    {
                        dbReader.Close();
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return version;
        }

        /// <summary>
        /// Set the database version in the database via ms sql ce.
        /// </summary>
        /// <param name="connection">The DbConnecection to write the version to.</param>
        /// <param name="version">The Version instance containing the version to be set.</param>
        protected virtual bool SetDatabaseVersion(IDbConnection connection, Version version)
        {
            if (connection == null)
            {
                throw new System.ArgumentNullException("You must provide a connection.");
            }

            if (null == version)
            {
                throw new System.ArgumentNullException("You must provide a Version.");
            }

            var success = false;

            var queryString = string.Format("UPDATE MetaData SET Version = '{0}';", version.ToString());

            try
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                using (var command = connection.CreateCommand())
                {
                    command.CommandText = queryString;
                    command.ExecuteNonQuery();
                }

                // Reached only if the statement ran without throwing. The number of rows changed
                // isn't checked, so an empty MetaData table still counts as success.
                success = true;
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return success;
        }

        /// <summary>
        /// Counts rows of INFORMATION_SCHEMA.COLUMNS for the table name, so the result is true when
        /// at least one column of that table is listed there. Errors yield false.
        /// </summary>
        protected bool TableExists(IDbConnection connection, string tableName)
        {
            if (connection == null)
            {
                throw new System.ArgumentNullException("You must provide a connection.");
            }

            if (string.IsNullOrEmpty(tableName))
            {
                throw new System.ArgumentNullException("You must provide a connection.");
            }

            var exists = false;
            try
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                var queryBuilder = new StringBuilder();
                queryBuilder.Append("SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS ");
                // The name goes in as a parameter rather than being spliced into the SQL.
                queryBuilder.Append("WHERE TABLE_NAME = @tableName;");
                var queryString = queryBuilder.ToString();

                var count = 0;
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = queryString;
                    var tableParameter = command.CreateParameter();
                    tableParameter.ParameterName = "@tableName";
                    tableParameter.Value = tableName;
                    command.Parameters.Add(tableParameter);
                    var dbReader = command.ExecuteReader();

                    try
                    {
                        if (dbReader != null && (dbReader.Read()))
                        {
                            count = dbReader.GetInt32(0);
                        }
                    }
                    finally
                    {
                        dbReader.Close();
                    }
                }

                exists = count != 0;
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return exists;
        }

        /// <summary>
        /// Runs the same count query narrowed by column name, returning true when the pair is
        /// found. A failed query also returns false, so it looks the same as a missing column to
        /// callers.
        /// </summary>
        protected bool ColumnExists(IDbConnection connection, string tableName, string columnName)
        {
            if (connection == null)
            {
                throw new System.ArgumentNullException("You must provide a connection.");
            }

            if (string.IsNullOrEmpty(tableName))
            {
                throw new System.ArgumentNullException("You must provide a connection.");
            }

            if (string.IsNullOrEmpty(columnName))
            {
                throw new System.ArgumentNullException("You must provide a connection.");
            }

            var exists = false;
            try
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                var queryBuilder = new StringBuilder();
                queryBuilder.Append("SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS ");
                queryBuilder.Append("WHERE TABLE_NAME = @tableName AND COLUMN_NAME = @columnName;");
                var queryString = queryBuilder.ToString();

                var count = 0;
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = queryString;
                    var tableParameter = command.CreateParameter();
                    tableParameter.ParameterName = "@tableName";
                    tableParameter.Value = tableName;
                    command.Parameters.Add(tableParameter);
                    var columnParameter = command.CreateParameter();
                    columnParameter.ParameterName = "@columnName";
                    columnParameter.Value = columnName;
                    command.Parameters.Add(columnParameter);
                    var dbReader = command.ExecuteReader();

                    try
                    {
                        if (dbReader != null && (dbReader.Read()))
                        {
                            count = dbReader.GetInt32(0);
                        }
                    }
                    finally
                    {
                        dbReader.Close();
                    }
                }

                exists = count != 0;
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return exists;
        }

        /// <summary>
        /// Splices the three arguments into DDL exactly as given. For example, ("TCurvePoint",
        /// "NoResponse", "bit not null DEFAULT 0") gives "ALTER TABLE TCurvePoint ADD NoResponse
        /// bit not null DEFAULT 0".
        /// </summary>
        protected bool AddColumn(IDbConnection connection, string tableName, string columnName, string columnType)
        {
            var queryString = string.Format("ALTER TABLE {0} ADD {1} {2}", tableName, columnName, columnType);
            return RunNonQuery(connection, queryString);
        }

        /// <summary>
        /// Runs one statement and returns true if it completes without an exception. Affected-row
        /// counts are ignored, so an UPDATE or DELETE that matches nothing still returns true.
        /// </summary>
        protected bool RunNonQuery(IDbConnection connection, string queryString)
        {
            if (connection == null)
            {
                throw new System.ArgumentNullException("You must provide a connection.");
            }

            var success = false;

            try
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                using (var command = connection.CreateCommand())
                {
                    command.CommandText = queryString;
                    command.ExecuteNonQuery();
                }

                success = true;
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return success;
        }

        /// <summary>
        /// Copies the database file next to itself under a name built from the version and today's
        /// date. It returns false when the path doesn't exist or doesn't end in .sdf, which makes
        /// the callers here stop before changing anything.
        /// </summary>
        protected bool BackupDatabase(string DatabasePath, string VersionInfo)
        {
            var success = false;

            try
            {
                if (System.IO.File.Exists(DatabasePath) && DatabasePath.EndsWith(LocalConstants.DataFileExtension))
                {
                    var newName = DatabasePath.Remove(DatabasePath.LastIndexOf(LocalConstants.DataFileExtension));
                    newName += LocalConstants.DataFileBackupString + VersionInfo + System.DateTime.Today.ToString("_yyyy_MMM_dd") + LocalConstants.DataFileExtension;

                    // A backup of the same version made earlier the same day is replaced, so only
                    // the latest copy for that day is kept.
                    if (System.IO.File.Exists(newName))
                    {
                        System.IO.File.Delete(newName);
                    }

                    if (!System.IO.File.Exists(newName))
                    {
                        System.IO.File.Copy(DatabasePath, newName, true);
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
        #endregion


        private class LocalConstants
        {
            public const string DataFileExtension = ".sdf";
            public const string DataFileBackupString = "_bk_";
        }
    }

}
