/*
 * Runs SQLite commands and queries, opening a fresh connection for each call unless a transaction
 * is open, in which case every call reuses the transaction's connection and enlists in it.
 * BeginTransaction opens that connection; EndTransaction commits or rolls back and then disposes
 * both. Every call between them therefore shares one connection and one unit of work. Each
 * connection is opened through OpenDatabase, which serializes opens on a per-instance semaphore,
 * switches to invariant culture and runs overridable hooks before and after the open. Queries hand
 * their command, and outside a transaction their new connection, to the returned reader so these
 * outlive the method.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Data.Sqlite;

namespace DRANOZA.Patients.StandAlone.SQL
{
    public class SQLDataContext : ISQLDataContext
    {
        #region Members

        /// <summary>
        /// Used for every connection this instance creates, both per-call and transactional.
        /// </summary>
        private readonly string _ConnectionString;
        /// <summary>
        /// Null outside a transaction; while set, its Connection is the single connection that all
        /// commands and queries reuse.
        /// </summary>
        private DbTransaction _Transaction;
        /// <summary>
        /// Single-slot gate (initial 1, maximum 1) that lets only one OpenDatabase call per
        /// instance switch cultures and run the open hooks at a time.
        /// </summary>
        public SemaphoreSlim Semaphore { get; private set; }

        #endregion

        #region C'tor

        /// <summary>
        /// Throws ArgumentNullException for a null string; the string is not otherwise checked
        /// until a connection is opened.
        /// </summary>
        public SQLDataContext(string connectionString)
        {
            _ConnectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            Semaphore = new SemaphoreSlim(1, 1);
        }

        #endregion

        #region Transaction

        /// <summary>
        /// Only one transaction exists per instance: if one is already open the call returns
        /// without starting another, so a second Begin does not nest and the next End finishes the
        /// existing one.
        /// </summary>
        public async Task BeginTransaction()
        {
            if (_Transaction == null)
            {
                SqliteConnection connection = null;
                try
                {
                    connection = new SqliteConnection(_ConnectionString);
                    await OpenDatabase(connection).ConfigureAwait(false);
                    // The opened connection is reachable afterwards only through
                    // _Transaction.Connection; no separate field holds it.
                    _Transaction = await connection.BeginTransactionAsync().ConfigureAwait(false);
                }
                catch
                {
                    // On failure the new connection is disposed and _Transaction stays null, so
                    // IsInTransaction remains false.
                    if (connection != null)
                    {
                        await connection.DisposeAsync().ConfigureAwait(false); // This handles both closing and disposing
                    }
                    throw; // Re-throw the exception after cleanup
                }
            }
        }

        /// <summary>
        /// Does nothing when no transaction is open. Failures during commit or rollback are
        /// rethrown after the transaction and its connection are released.
        /// </summary>
        public async Task EndTransaction(bool commit = true)
        {
            if (_Transaction != null)
            {
                // The transaction drops its connection reference once it completes
                DbConnection transactionConnection = _Transaction.Connection;
                try
                {
                    if (commit)
                    {
                        await _Transaction.CommitAsync().ConfigureAwait(false);
                    }
                    else
                    {
                        await _Transaction.RollbackAsync().ConfigureAwait(false);
                    }
                }
                finally
                {
                    // Ensure the transaction is disposed of properly
                    await _Transaction.DisposeAsync().ConfigureAwait(false);

                    if (transactionConnection != null)
                    {
                        await transactionConnection.DisposeAsync().ConfigureAwait(false); // Dispose of the connection used in the transaction
                    }

                    // Cleared in finally, so even after a failed commit the context returns to
                    // non-transaction mode and the next call opens a new connection.
                    _Transaction = null;
                }
            }
        }

        public bool IsInTransaction => _Transaction != null;
        #endregion

        #region SQL Commands

        /// <summary>
        /// Runs a non-query and returns the provider's affected-row count. Inside a transaction it
        /// uses, and leaves open, the transaction's connection; otherwise it creates and disposes
        /// its own. Any failure, including one while opening, surfaces as SQLDataContextException
        /// with the original as inner exception.
        /// </summary>
        public async Task<int> ExecuteSQLCommand(string commandText, IEnumerable<(string, object)> parameters = null, CommandType commandType = CommandType.Text)
        {
            SqliteConnection connection = null;
            bool createdConnection = false;
            int affectedRows = 0;

            try
            {
                connection = _Transaction?.Connection as SqliteConnection;
                if (connection == null)
                {
                    connection = new SqliteConnection(_ConnectionString);
                    createdConnection = true;
                }

                // A transaction's connection is already open, so normally only a newly created
                // connection is opened here.
                if (connection.State != ConnectionState.Open)
                {
                    await OpenDatabase(connection).ConfigureAwait(false);
                }

                var command = connection.CreateCommand();
                try
                {
                    InitializeCommand(command, commandText, parameters, commandType, _Transaction);
                    affectedRows = await command.ExecuteNonQueryAsync().ConfigureAwait(false);
                }
                finally
                {
                    if (command != null)
                    {
                        await command.DisposeAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new SQLDataContextException("An error occurred while executing SQL command", ex);
            }
            finally
            {
                // Dispose connection only if we created it
                if (createdConnection && connection != null)
                {
                    await connection.DisposeAsync().ConfigureAwait(false);
                }
            }

            return affectedRows;
        }

        /// <summary>
        /// Appends SELECT last_insert_rowid() and runs both statements as one command on the same
        /// connection, so the scalar is the rowid produced by the caller's insert; e.g. an insert
        /// that receives rowid 42 returns 42.
        /// </summary>
        public async Task<int> ExecuteSQLCommandAndReturnId(string commandText, IEnumerable<(string, object)> parameters = null, CommandType commandType = CommandType.Text)
        {
            SqliteConnection connection = null;
            bool createdConnection = false;
            int id = 0;

            try
            {
                connection = _Transaction?.Connection as SqliteConnection;
                if (connection == null)
                {
                    connection = new SqliteConnection(_ConnectionString);
                    createdConnection = true;
                }

                if (connection.State != ConnectionState.Open)
                {
                    await OpenDatabase(connection).ConfigureAwait(false);
                }

                var command = connection.CreateCommand();
                try
                {
                    commandText = commandText + ";SELECT last_insert_rowid()";
                    InitializeCommand(command, commandText, parameters, commandType, _Transaction);
                    object result = await command.ExecuteScalarAsync().ConfigureAwait(false);
                    // Convert.ToInt32 turns a null result into 0 and throws OverflowException for
                    // a rowid above int.MaxValue, which is then wrapped like any other failure.
                    id = Convert.ToInt32(result);
                }
                finally
                {
                    if (command != null)
                    {
                        await command.DisposeAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new SQLDataContextException("An error occurred while executing SQL command", ex);
            }
            finally
            {
                // Dispose connection only if we created it
                if (createdConnection && connection != null)
                {
                    await connection.DisposeAsync().ConfigureAwait(false);
                }
            }

            return id;
        }

        /// <summary>
        /// Returns an open reader instead of disposing resources here, so ownership is handed on.
        /// The command always goes to the wrapper. A connection created outside a transaction goes
        /// with it, opened with CommandBehavior.CloseConnection so its closing is tied to the
        /// reader's.
        /// </summary>
        public async Task<IDataReader> ExecuteSQLQuery(string queryText, IEnumerable<(string, object)> parameters = null, CommandType commandType = CommandType.Text)
        {
            SqliteConnection connection = null;
            bool createdConnection = false;
            SqliteCommand command = null;
            DbDataReader innerReader = null;
            IDataReader result = null;

            try
            {
                connection = _Transaction?.Connection as SqliteConnection;
                if (connection == null)
                {
                    connection = new SqliteConnection(_ConnectionString);
                    createdConnection = true;
                }

                if (connection.State != ConnectionState.Open)
                {
                    await OpenDatabase(connection).ConfigureAwait(false);
                }

                command = connection.CreateCommand();
                InitializeCommand(command, queryText, parameters, commandType, _Transaction);

                // Inside a transaction the reader must not close the shared connection, so Default
                // behaviour is used and the connection stays open for later calls and for
                // EndTransaction.
                bool isinTransaction = _Transaction != null;
                // Pass connection ownership to the data reader
                innerReader = await command.ExecuteReaderAsync(isinTransaction ? CommandBehavior.Default : CommandBehavior.CloseConnection).ConfigureAwait(false);

                // True only for a connection this call created outside a transaction:
                // createdConnection true with isinTransaction false gives true and the wrapper
                // receives the connection, while any transactional case gives false and null.
                bool ownsConnectionClose = createdConnection && !isinTransaction;

                result = new CommandWrappingDataReader(innerReader, command,
                    ownsConnectionClose ? connection : null,
                    ownsConnectionClose);

                // Reset our cleanup so the connection won't be disposed
                command = null;
                if (createdConnection)
                {
                    connection = null;
                    createdConnection = false;
                }
            }
            catch (Exception ex)
            {
                throw new SQLDataContextException("An error occurred while executing SQL query", ex);
            }
            finally
            {
                // Only dispose if we didn't transfer ownership
                if (innerReader == null)
                {
                    // Reached when execution failed before a reader existed, e.g. an open or SQL
                    // error; the command and any connection this call created are then disposed
                    // before the wrapped exception propagates.
                    if (command != null)
                    {
                        await command.DisposeAsync().ConfigureAwait(false);
                    }

                    if (createdConnection && connection != null)
                    {
                        await connection.DisposeAsync().ConfigureAwait(false);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Applies a 300-second timeout, enlists the command in the given transaction (null outside
        /// one) and binds each (name, value) pair in order.
        /// </summary>
        private static void InitializeCommand(SqliteCommand command, string commandText, IEnumerable<(string, object)> parameters, CommandType commandType, DbTransaction transaction)
        {
            command.CommandTimeout = 300;
            command.Transaction = transaction as SqliteTransaction;
            command.CommandText = commandText;
            command.CommandType = commandType;

            if (parameters != null)
            {
                foreach (var (name, value) in parameters)
                {
                    // A null value, or a null result of DBValue(), is bound as DBNull.Value, so
                    // ("@id", null) sends SQL NULL.
                    command.Parameters.AddWithValue(name, value?.DBValue() ?? DBNull.Value);
                }
            }
        }

        #endregion

        #region Database Operations

        /// <summary>
        /// Opens under invariant culture so culture-sensitive formatting during open and in the
        /// hooks is independent of the user's locale; the previous culture is restored afterwards.
        /// Errors while opening or in the hooks are rethrown to the caller.
        /// </summary>
        private async Task OpenDatabase(DbConnection connection)
        {
            var cultureBackup = CultureInfo.CurrentCulture;
            var uiCultureBackup = CultureInfo.CurrentUICulture;
            var defaultCultureBackup = CultureInfo.DefaultThreadCurrentCulture;
            var defaultUICultureBackup = CultureInfo.DefaultThreadCurrentUICulture;
            try
            {
                // Only a SqliteConnection is guarded, switched to invariant culture and opened;
                // any other DbConnection passes through unopened, with the cultures restored to
                // their unchanged values.
                if (connection is SqliteConnection sqliteConnection)
                {
                    // Held across the hooks and the open so concurrent opens on this instance do
                    // not interleave their culture switches; the finally releases it under the
                    // same SqliteConnection test.
                    await Semaphore.WaitAsync().ConfigureAwait(false);
                    // The process-wide defaults are read again under the semaphore, so another
                    // open's invariant culture is not taken for the original.
                    defaultCultureBackup = CultureInfo.DefaultThreadCurrentCulture;
                    defaultUICultureBackup = CultureInfo.DefaultThreadCurrentUICulture;
                    SetCulture(CultureInfo.InvariantCulture);
                    // PreOpenAsync runs on the unopened connection and PostOpenAsync on the opened
                    // one, both under the semaphore and invariant culture. If either hook or the
                    // open throws, the cultures are still restored and the semaphore is still
                    // released.
                    await PreOpenAsync(sqliteConnection);
                    await connection.OpenAsync().ConfigureAwait(false);
                    await PostOpenAsync(sqliteConnection);

                }
            }
            finally
            {
                // All four values are put back, including the process-wide defaults, so the
                // invariant setting does not outlast the open.
                CultureInfo.CurrentCulture = cultureBackup;
                CultureInfo.CurrentUICulture = uiCultureBackup;
                CultureInfo.DefaultThreadCurrentCulture = defaultCultureBackup;
                CultureInfo.DefaultThreadCurrentUICulture = defaultUICultureBackup;
                if (connection is SqliteConnection)
                {
                    Semaphore.Release();
                }
            }
        }

        /// <summary>
        /// Sets both the calling thread's cultures and the process-wide defaults used by threads
        /// without an explicitly set culture.
        /// </summary>
        private void SetCulture(CultureInfo culture)
        {
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }
        /// <summary>
        /// Disposes only the semaphore; _Transaction and its connection are left as they are.
        /// </summary>
        public virtual void Dispose()
        {
            Semaphore.Dispose();
        }

        /// <summary>
        /// Default does nothing; subclasses can override it to prepare the connection before it
        /// opens.
        /// </summary>
        protected virtual Task PreOpenAsync(SqliteConnection sqliteConnection)
        {
            return Task.CompletedTask;
        }
        /// <summary>
        /// Default does nothing; an override runs right after the open, still under the semaphore
        /// and invariant culture.
        /// </summary>
        protected virtual Task PostOpenAsync(SqliteConnection sqliteConnection)
        {
            return Task.CompletedTask;
        }
        #endregion
    }
}
