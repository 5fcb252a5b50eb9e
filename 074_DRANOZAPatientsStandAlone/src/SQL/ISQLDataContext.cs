/*
 * Defines the data-access contract: explicit transaction control plus three execution calls that
 * take SQL text, optional (name, value) parameter pairs and a command type that defaults to plain
 * text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace DRANOZA.Patients.StandAlone.SQL
{
    public interface ISQLDataContext : IDisposable
    {
        Task BeginTransaction();
        /// <summary>
        /// Commits by default; passing false rolls back instead.
        /// </summary>
        Task EndTransaction(bool commit = true);
        bool IsInTransaction { get; }

        Task<int> ExecuteSQLCommand(string commandText, IEnumerable<(string, object)> parameters = null, CommandType commandType = CommandType.Text);
        Task<int> ExecuteSQLCommandAndReturnId(string commandText, IEnumerable<(string, object)> parameters = null, CommandType commandType = CommandType.Text);
        Task<IDataReader> ExecuteSQLQuery(string queryText, IEnumerable<(string, object)> parameters = null, CommandType commandType = CommandType.Text);
    }
}
