// Stand-in for the connection class of the configuration database (SQL Server), which cannot run here.
// It hands each command on to a SQLite database (Microsoft.Data.Sqlite): the one the connection string
// names (set by the configuration, or "Data Source=" + AttachDBFilename of the CyveZo.Ratatosk.Configuration
// settings). The table schemas come from that database's own schema; declared column types are read as the
// CLR types the SQL Server types stand for. Without a database, a command fails with RatatoskSqlException.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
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
        private readonly SqliteConnection connection;

        private RatatoskSqlConnection(SqliteConnection connection)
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

            var sqlite = new SqliteConnection(ConnectionString);
            try
            {
                sqlite.Open();
            }
            catch (SqliteException e)
            {
                sqlite.Dispose();
                throw new RatatoskSqlException("The configuration database cannot be opened: " + e.Message, e);
            }

            return new RatatoskSqlConnection(sqlite);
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

        public string DefaultOrderBy()
        {
            return string.Empty;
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

        private static ConcurrentDictionary<string, DataTable> ReadSchema()
        {
            var schema = new ConcurrentDictionary<string, DataTable>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(ConnectionString))
            {
                return schema;
            }

            using (var sqlite = new SqliteConnection(ConnectionString))
            {
                sqlite.Open();
                var names = new List<string>();
                using (var command = new SqliteCommand("SELECT name FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite_%'", sqlite))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        names.Add(reader.GetString(0));
                    }
                }

                foreach (var name in names)
                {
                    var table = new DataTable(name);
                    using (var command = new SqliteCommand("SELECT name, type FROM pragma_table_info($table)", sqlite))
                    {
                        command.Parameters.AddWithValue("$table", name);
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                table.Columns.Add(reader.GetString(0), ClrType(reader.GetString(1)));
                            }
                        }
                    }

                    schema[name] = table;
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
        private readonly SqliteConnection connection;

        internal RatatoskSqlCommand(SqliteConnection connection, string commandText)
        {
            this.connection = connection;
            CommandText = commandText;
        }

        public string CommandText { get; private set; }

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

        private static object Read(SqliteDataReader reader, int ordinal, Type type)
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

        private T Run<T>(Func<SqliteCommand, T> run)
        {
            if (connection == null)
            {
                throw new RatatoskSqlException("No configuration database is available for: " + CommandText);
            }

            try
            {
                using (var command = new SqliteCommand(CommandText, connection))
                {
                    return run(command);
                }
            }
            catch (SqliteException e)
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
