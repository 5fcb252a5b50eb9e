// Stand-in for SQL Server Compact's ADO.NET provider (System.Data.SqlServerCe), whose engine runs only on Windows:
// the connection opens the database file its "Data Source" names as a SQLite database (Microsoft.Data.Sqlite) and
// hands each command's SQL to it as given; other connection-string keys (Persist Security Info, ...) are SQL CE's
// own and are dropped. As with SQL CE, a missing database file is an error, not a new database.
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        private string connectionString;

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        internal SqliteConnection Inner { get; private set; }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value;
                Inner = new SqliteConnection(ToSqlite(value));
            }
        }

        /// <summary>The SQLite connection string for a SQL CE one: its data source only, an existing file opened for reading and writing.</summary>
        internal static string ToSqlite(string sqlCe)
        {
            var source = new DbConnectionStringBuilder { ConnectionString = sqlCe ?? string.Empty };
            object file;
            source.TryGetValue("Data Source", out file);
            return new SqliteConnectionStringBuilder { DataSource = file as string ?? string.Empty, Mode = SqliteOpenMode.ReadWrite, Pooling = false }.ToString();
        }

        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }
        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
        public override void Close() { Inner.Close(); }

        public override void Open()
        {
            try
            {
                Inner.Open();
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e.Message, e);
            }
        }

        public new SqlCeTransaction BeginTransaction() { return new SqlCeTransaction(this, Inner.BeginTransaction()); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return new SqlCeTransaction(this, Inner.BeginTransaction(isolationLevel)); }
        public new SqlCeCommand CreateCommand() { return new SqlCeCommand(null, this); }
        protected override DbCommand CreateDbCommand() { return CreateCommand(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection connection;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        internal SqliteTransaction Inner { get; private set; }
        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
        protected override DbConnection DbConnection { get { return connection; } }
        public override void Commit() { Inner.Commit(); }
        public override void Rollback() { Inner.Rollback(); }
    }

    public sealed class SqlCeCommand : DbCommand
    {
        private readonly SqliteCommand inner = new SqliteCommand();
        private SqlCeConnection connection;
        private SqlCeTransaction transaction;

        public SqlCeCommand() { }

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public override string CommandText { get { return inner.CommandText; } set { inner.CommandText = value; } }
        public override int CommandTimeout { get { return inner.CommandTimeout; } set { inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return inner.CommandType; } set { inner.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return inner.UpdatedRowSource; } set { inner.UpdatedRowSource = value; } }

        public new SqlCeConnection Connection
        {
            get { return connection; }
            set { connection = value; inner.Connection = value == null ? null : value.Inner; }
        }

        protected override DbConnection DbConnection { get { return Connection; } set { Connection = (SqlCeConnection)value; } }
        protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }

        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set { transaction = (SqlCeTransaction)value; inner.Transaction = transaction == null ? null : transaction.Inner; }
        }

        public override void Cancel() { inner.Cancel(); }
        protected override DbParameter CreateDbParameter() { return inner.CreateParameter(); }
        public override void Prepare() { inner.Prepare(); }

        /// <summary>A SQLite command runs in the connection's open transaction only when given it: the connection's current one is taken.</summary>
        private void Enlist()
        {
            if (inner.Transaction == null && connection != null)
                inner.Transaction = SqlCeTransactions.Current(connection);
        }

        public override int ExecuteNonQuery() { Enlist(); return Run(() => inner.ExecuteNonQuery()); }
        public override object ExecuteScalar() { Enlist(); return Run(() => inner.ExecuteScalar()); }
        public new SqlCeDataReader ExecuteReader() { Enlist(); return new SqlCeDataReader(Run(() => inner.ExecuteReader())); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { Enlist(); return new SqlCeDataReader(Run(() => inner.ExecuteReader(behavior))); }

        private static T Run<T>(Func<T> command)
        {
            try
            {
                return command();
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e.Message, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>The transaction a SQLite connection has open (SQL CE enlists a connection's commands in it).</summary>
    internal static class SqlCeTransactions
    {
        private static readonly System.Reflection.PropertyInfo TransactionProperty =
            typeof(SqliteConnection).GetProperty("Transaction", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);

        internal static SqliteTransaction Current(SqlCeConnection connection)
        {
            return TransactionProperty == null ? null : TransactionProperty.GetValue(connection.Inner) as SqliteTransaction;
        }
    }

    public sealed class SqlCeException : DbException
    {
        public SqlCeException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>The database file's engine: a shrink compacts the SQLite file.</summary>
    public sealed class SqlCeEngine : IDisposable
    {
        private readonly string connectionString;

        public SqlCeEngine(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public void Shrink()
        {
            using (var connection = new SqlCeConnection(connectionString))
            {
                connection.Open();
                using (var command = new SqlCeCommand("VACUUM;", connection))
                    command.ExecuteNonQuery();
            }
        }

        public void Dispose() { }
    }
}
