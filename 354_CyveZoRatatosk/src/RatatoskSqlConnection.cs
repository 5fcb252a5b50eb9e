// The connection of the configuration database: SQL Server (Microsoft.Data.SqlClient) or a SQLite file
// (Microsoft.Data.Sqlite), as SqlDataPopulator's server type says; the connection string is the one the
// configuration sets, or "Data Source=" + AttachDBFilename of the CyveZo.Ratatosk.Configuration settings.
// The table schemas come from that database's own schema; declared column types are read as the CLR types
// the SQL Server types stand for. Without a database, a command fails with RatatoskSqlException.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using CyveZo.Ratatosk.Dbms;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// A connection to the configuration database.
    /// </summary>
    public sealed class RatatoskSqlConnection : IDisposable
    {
        private const string SettingsName = "CyveZo.Ratatosk.Configuration";
        private static readonly object SchemaLock = new object();
        private static string connectionString;
        private static ConcurrentDictionary<string, DataTable> tables;
        private readonly DbConnection connection;

        private RatatoskSqlConnection(DbConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Makes the builders of connection strings.
        /// </summary>
        public static DbmsConnectionController DbmsConnectionController { get; } = new DbmsConnectionController();

        /// <summary>
        /// The database the connections open; setting it reloads the table schemas.
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                if (string.IsNullOrEmpty(connectionString))
                {
                    var file = RatatoskConfiguration.TryGetSetting<string>(SettingsName, "AttachDBFilename", null);
                    connectionString = string.IsNullOrEmpty(file) ? null : "Data Source=" + file;
                }

                return connectionString;
            }

            set
            {
                lock (SchemaLock)
                {
                    connectionString = value;
                    tables = null;
                }
            }
        }

        /// <summary>
        /// The schemas of the tables in the database, by table name.
        /// </summary>
        public static IReadOnlyDictionary<string, DataTable> TableCache => Tables;

        private static ConcurrentDictionary<string, DataTable> Tables
        {
            get
            {
                lock (SchemaLock)
                {
                    return tables ?? (tables = ReadSchema());
                }
            }
        }

        public static RatatoskSqlConnection Create()
        {
            if (string.IsNullOrEmpty(ConnectionString))
            {
                return new RatatoskSqlConnection(null);
            }

            var db = Open();
            try
            {
                db.Open();
            }
            catch (DbException e)
            {
                db.Dispose();
                throw new RatatoskSqlException("The configuration database cannot be opened: " + e.Message, e);
            }

            return new RatatoskSqlConnection(db);
        }

        public static bool TableExists(string tableName)
        {
            return Tables.ContainsKey(tableName);
        }

        public DataRow CreateEmptyRow(string tableName)
        {
            DataTable table;
            if (!Tables.TryGetValue(tableName, out table) && !Tables.TryGetValue(Prefix + tableName, out table))
            {
                throw new RatatoskSqlException("Table '" + tableName + "' does not exist.");
            }

            return table.Clone().NewRow();
        }

        /// <summary>
        /// The order of a SELECT without one: a SQLite table's rows in the order they were written (its row id);
        /// SQL Server's in the order of the table's clustered key, which it gives without an ORDER BY.
        /// </summary>
        public string DefaultOrderBy()
        {
            return IsServer ? string.Empty : " ORDER BY rowid";
        }

        public RatatoskSqlCommand CreateCommand(string commandText)
        {
            return new RatatoskSqlCommand(connection, commandText);
        }

        public void Close()
        {
            connection?.Close();
        }

        public void Dispose()
        {
            connection?.Dispose();
        }

        /// <summary>
        /// The CLR type of a declared column type, as SQL Server reads it (uniqueidentifier, bit, int, nvarchar ...).
        /// </summary>
        internal static Type ClrType(string declaredType)
        {
            var name = (declaredType ?? string.Empty).Split('(')[0].Trim().ToLowerInvariant();
            switch (name)
            {
                case "uniqueidentifier": return typeof(Guid);
                case "bit": return typeof(bool);
                case "tinyint": return typeof(byte);
                case "smallint": return typeof(short);
                case "int":
                case "integer": return typeof(int);
                case "bigint": return typeof(long);
                case "float":
                case "real": return typeof(double);
                case "decimal":
                case "numeric":
                case "money": return typeof(decimal);
                case "datetime":
                case "datetime2":
                case "date": return typeof(DateTime);
                case "varbinary":
                case "binary":
                case "image":
                case "blob": return typeof(byte[]);
                case "": return typeof(object);
                default: return typeof(string);
            }
        }

        private static string Prefix => RatatoskConfiguration.TryGetSetting(SettingsName, "TablePrefix", "Ratatosk");

        private static bool IsServer => SqlDataPopulator.SqlServerType == SqlServerType.Server;

        private static DbConnection Open() => IsServer ? new SqlConnection(ConnectionString) : new SqliteConnection(ConnectionString);

        private static ConcurrentDictionary<string, DataTable> ReadSchema()
        {
            var schema = new ConcurrentDictionary<string, DataTable>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(ConnectionString))
            {
                return schema;
            }

            using (var db = Open())
            {
                db.Open();
                using (var command = db.CreateCommand())
                {
                    command.CommandText = IsServer
                        ? "SELECT TABLE_NAME, COLUMN_NAME, DATA_TYPE FROM INFORMATION_SCHEMA.COLUMNS ORDER BY TABLE_NAME, ORDINAL_POSITION"
                        : "SELECT m.name, p.name, p.type FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type IN ('table', 'view') AND m.name NOT LIKE 'sqlite_%' ORDER BY m.name, p.cid";
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var table = schema.GetOrAdd(reader.GetString(0), name => new DataTable(name));
                            table.Columns.Add(reader.GetString(1), ClrType(reader.GetString(2)));
                        }
                    }
                }
            }

            return schema;
        }
    }

    /// <summary>
    /// A command on the configuration database.
    /// </summary>
    public sealed class RatatoskSqlCommand : IDisposable
    {
        private readonly DbConnection connection;

        internal RatatoskSqlCommand(DbConnection connection, string commandText)
        {
            this.connection = connection;
            CommandText = commandText;
        }

        private string CommandText { get; }

        public IDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        /// <summary>
        /// Runs the query and reads its rows, each value as the CLR type of its column's declared type.
        /// </summary>
        public IDataReader ExecuteReader(CommandBehavior behavior)
        {
            return Run(command =>
            {
                var result = new DataTable();
                using (var reader = command.ExecuteReader())
                {
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        result.Columns.Add(reader.GetName(i), RatatoskSqlConnection.ClrType(reader.GetDataTypeName(i)));
                    }

                    while (reader.Read())
                    {
                        var values = new object[reader.FieldCount];
                        for (var i = 0; i < values.Length; i++)
                        {
                            values[i] = Read(reader, i, result.Columns[i].DataType);
                        }

                        result.Rows.Add(values);
                    }
                }

                return (IDataReader)result.CreateDataReader();
            });
        }

        /// <summary>
        /// The first value of the result; a count, which has no declared type, is the int SQL Server gives.
        /// </summary>
        public object ExecuteScalar()
        {
            using (var reader = ExecuteReader())
            {
                if (!reader.Read())
                {
                    return null;
                }

                var value = reader.GetValue(0);
                return value is long && reader.GetDataTypeName(0) == typeof(object).Name
                    ? Convert.ToInt32(value, CultureInfo.InvariantCulture)
                    : value == DBNull.Value ? null : value;
            }
        }

        public int ExecuteNonQuery()
        {
            var changed = Run(command => command.ExecuteNonQuery());
            var verb = CommandText.TrimStart().Split(' ')[0].ToUpperInvariant();
            if (verb == "CREATE" || verb == "DROP" || verb == "ALTER")
            {
                RatatoskSqlConnection.ConnectionString = RatatoskSqlConnection.ConnectionString;
            }

            return changed;
        }

        public void Dispose()
        {
        }

        private static object Read(DbDataReader reader, int ordinal, Type type)
        {
            if (reader.IsDBNull(ordinal))
            {
                return DBNull.Value;
            }

            if (type == typeof(Guid))
            {
                return reader.GetGuid(ordinal);
            }

            if (type == typeof(DateTime))
            {
                return reader.GetDateTime(ordinal);
            }

            var value = reader.GetValue(ordinal);
            return type == typeof(object) || type == typeof(byte[]) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private T Run<T>(Func<DbCommand, T> run)
        {
            if (connection == null)
            {
                throw new RatatoskSqlException("No configuration database is available for: " + CommandText);
            }

            try
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = CommandText;
                    return run(command);
                }
            }
            catch (DbException e)
            {
                throw new RatatoskSqlException(e.Message + " in: " + CommandText, e);
            }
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

        public RatatoskSqlException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The kinds of database server the configuration can be kept in.
    /// </summary>
    public enum SqlServerType
    {
        Unknown = 0,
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
        /// <summary>
        /// A SQLite file (either provider's file name) by its name; SQL Server by its DataSource setting, or the
        /// LocalDB instance of its version (11: SQL Server 2012's v11.0, later: MSSQLLocalDB).
        /// </summary>
        public IDbmsConnectionStringBuilder CreateDbmsConnectionStringBuilder(SqlServerType serverType, int? dbmsVersion)
        {
            switch (serverType)
            {
                case SqlServerType.Sqlite:
                case SqlServerType.MsSqlite:
                    return new FileConnectionStringBuilder();
                case SqlServerType.Server:
                    return new ServerConnectionStringBuilder(dbmsVersion == 11 ? @"(localdb)\v11.0" : @"(localdb)\MSSQLLocalDB");
                default:
                    throw new ArgumentOutOfRangeException(nameof(serverType), serverType, "No database server of this type.");
            }
        }

        private sealed class FileConnectionStringBuilder : IDbmsConnectionStringBuilder
        {
            public string BuildConnectionString(RatatoskSettings settings)
            {
                return "Data Source=" + settings["AttachDBFilename"];
            }
        }

        private sealed class ServerConnectionStringBuilder : IDbmsConnectionStringBuilder
        {
            private readonly string localDb;

            public ServerConnectionStringBuilder(string localDb)
            {
                this.localDb = localDb;
            }

            public string BuildConnectionString(RatatoskSettings settings)
            {
                var builder = new SqlConnectionStringBuilder
                {
                    DataSource = settings.Existance("DataSource") ? settings["DataSource"] : localDb,
                    IntegratedSecurity = true,
                };
                if (settings.Existance("InitialCatalog"))
                {
                    builder.InitialCatalog = settings["InitialCatalog"];
                }
                if (settings.Existance("AttachDBFilename"))
                {
                    builder.AttachDBFilename = settings["AttachDBFilename"];
                }
                return builder.ConnectionString;
            }
        }
    }
}
