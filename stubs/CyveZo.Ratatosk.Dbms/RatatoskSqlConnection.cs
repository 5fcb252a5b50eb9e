// Stand-in for the connection class of the configuration database (SQL Server), which cannot run here.
// It is an empty store: it has no tables, and a command sent to it fails with RatatoskSqlException,
// so the configuration code runs and reports that the data is not there.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using CyveZo.Ratatosk.Dbms;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// A connection to the configuration database.
    /// </summary>
    public sealed class RatatoskSqlConnection : IDisposable
    {
        private static readonly ConcurrentDictionary<string, DataTable> Tables = new ConcurrentDictionary<string, DataTable>(StringComparer.OrdinalIgnoreCase);

        private RatatoskSqlConnection()
        {
        }

        /// <summary>
        /// Makes the builders of connection strings.
        /// </summary>
        public static DbmsConnectionController DbmsConnectionController { get; } = new DbmsConnectionController();

        /// <summary>
        /// The schemas of the tables in the database, by table name.
        /// </summary>
        public static IReadOnlyDictionary<string, DataTable> TableCache => Tables;

        public static RatatoskSqlConnection Create()
        {
            return new RatatoskSqlConnection();
        }

        public static bool TableExists(string tableName)
        {
            return Tables.ContainsKey(tableName);
        }

        public DataRow CreateEmptyRow(string tableName)
        {
            DataTable table;
            if (!Tables.TryGetValue(tableName, out table))
            {
                throw new RatatoskSqlException("Table '" + tableName + "' does not exist.");
            }

            return table.Clone().NewRow();
        }

        public string DefaultOrderBy()
        {
            return string.Empty;
        }

        public RatatoskSqlCommand CreateCommand(string commandText)
        {
            return new RatatoskSqlCommand(commandText);
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A command on the configuration database.
    /// </summary>
    public sealed class RatatoskSqlCommand : IDisposable
    {
        internal RatatoskSqlCommand(string commandText)
        {
            CommandText = commandText;
        }

        public string CommandText { get; private set; }

        public IDataReader ExecuteReader()
        {
            throw NoDatabase();
        }

        public IDataReader ExecuteReader(CommandBehavior behavior)
        {
            throw NoDatabase();
        }

        public object ExecuteScalar()
        {
            throw NoDatabase();
        }

        public int ExecuteNonQuery()
        {
            throw NoDatabase();
        }

        public void Dispose()
        {
        }

        private RatatoskSqlException NoDatabase()
        {
            return new RatatoskSqlException("No configuration database is available for: " + CommandText);
        }
    }

    /// <summary>
    /// A failure of the configuration database.
    /// </summary>
    [Serializable]
    public class RatatoskSqlException : Exception
    {
        public RatatoskSqlException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The kinds of database server the configuration can be kept in.
    /// </summary>
    public enum SqlServerType
    {
        Unknown = 0,
        NA = Unknown,
        Server,
        Sqlite,
        MsSqlite,
    }
}

namespace CyveZo.Ratatosk.Dbms
{
    /// <summary>
    /// Builds the connection string of one kind of database server from the configuration settings.
    /// </summary>
    public interface IDbmsConnectionStringBuilder
    {
        string BuildConnectionString(RatatoskSettings settings);
    }

    /// <summary>
    /// Makes the connection string builder of a kind of database server.
    /// </summary>
    public sealed class DbmsConnectionController
    {
        public IDbmsConnectionStringBuilder CreateDbmsConnectionStringBuilder(SqlServerType serverType, int? dbmsVersion)
        {
            return new FileConnectionStringBuilder();
        }

        private sealed class FileConnectionStringBuilder : IDbmsConnectionStringBuilder
        {
            public string BuildConnectionString(RatatoskSettings settings)
            {
                return "Data Source=" + settings["AttachDBFilename"];
            }
        }
    }
}
