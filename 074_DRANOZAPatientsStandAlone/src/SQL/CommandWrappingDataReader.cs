using System;
using System.Collections;
using System.Data.Common;
using System.Threading.Tasks;

namespace DRANOZA.Patients.StandAlone.SQL
{
    /// <summary>
    /// A data reader that owns the command it was read with and, when told so, the connection:
    /// disposing the reader disposes them too.
    /// </summary>
    public class CommandWrappingDataReader : DbDataReader
    {
        private readonly DbDataReader _InnerReader;
        private readonly DbCommand _Command;
        private readonly DbConnection _Connection;
        private readonly bool _OwnsConnection;

        public CommandWrappingDataReader(DbDataReader innerReader, DbCommand command, DbConnection connection, bool ownsConnection)
        {
            _InnerReader = innerReader ?? throw new ArgumentNullException(nameof(innerReader));
            _Command = command;
            _Connection = connection;
            _OwnsConnection = ownsConnection;
        }

        public override object this[int ordinal] => _InnerReader[ordinal];
        public override object this[string name] => _InnerReader[name];
        public override int Depth => _InnerReader.Depth;
        public override int FieldCount => _InnerReader.FieldCount;
        public override bool HasRows => _InnerReader.HasRows;
        public override bool IsClosed => _InnerReader.IsClosed;
        public override int RecordsAffected => _InnerReader.RecordsAffected;

        public override bool GetBoolean(int ordinal) => _InnerReader.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => _InnerReader.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => _InnerReader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => _InnerReader.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => _InnerReader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => _InnerReader.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => _InnerReader.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => _InnerReader.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => _InnerReader.GetDouble(ordinal);
        public override IEnumerator GetEnumerator() => _InnerReader.GetEnumerator();
        public override Type GetFieldType(int ordinal) => _InnerReader.GetFieldType(ordinal);
        public override float GetFloat(int ordinal) => _InnerReader.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => _InnerReader.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => _InnerReader.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => _InnerReader.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => _InnerReader.GetInt64(ordinal);
        public override string GetName(int ordinal) => _InnerReader.GetName(ordinal);
        public override int GetOrdinal(string name) => _InnerReader.GetOrdinal(name);
        public override string GetString(int ordinal) => _InnerReader.GetString(ordinal);
        public override object GetValue(int ordinal) => _InnerReader.GetValue(ordinal);
        public override int GetValues(object[] values) => _InnerReader.GetValues(values);
        public override bool IsDBNull(int ordinal) => _InnerReader.IsDBNull(ordinal);
        public override bool NextResult() => _InnerReader.NextResult();
        public override bool Read() => _InnerReader.Read();
        public override Task<bool> ReadAsync(System.Threading.CancellationToken cancellationToken) => _InnerReader.ReadAsync(cancellationToken);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _InnerReader.Dispose();
                _Command?.Dispose();
                if (_OwnsConnection)
                {
                    _Connection?.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        public override async ValueTask DisposeAsync()
        {
            await _InnerReader.DisposeAsync().ConfigureAwait(false);
            if (_Command != null)
            {
                await _Command.DisposeAsync().ConfigureAwait(false);
            }

            if (_OwnsConnection && _Connection != null)
            {
                await _Connection.DisposeAsync().ConfigureAwait(false);
            }

            GC.SuppressFinalize(this);
        }
    }
}
