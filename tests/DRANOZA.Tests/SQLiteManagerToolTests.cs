using System;
using System.IO;
using System.Threading.Tasks;
using DRANOZA.SQLiteManager.Core.Common;
using Microsoft.Data.Sqlite;
using Xunit;

namespace DRANOZA.Tests
{
    /// <summary>
    /// The SQLCipher manager tool, started through its Main on a database the test makes.
    /// </summary>
    public class SQLiteManagerToolTests : IDisposable
    {
        private readonly string _Folder = Directory.CreateTempSubdirectory("dranoza").FullName;
        private readonly string _Database;

        public SQLiteManagerToolTests()
        {
            _Database = Path.Combine(_Folder, "t.db");
            Execute("CREATE TABLE Patient (Name TEXT); INSERT INTO Patient VALUES ('first');");
        }

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
            Directory.Delete(_Folder, true);
        }

        private object Execute(string sql)
        {
            using var connection = new SqliteConnection($"Data Source={_Database};Pooling=False");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            return command.ExecuteScalar();
        }

        private Task<int> Run(params string[] verb)
        {
            string[] common = ["--database-path", _Database, "--cipher-hmac", "HMAC_SHA512", "--cipher-kdf", "PBKDF2_HMAC_SHA512",
                "--cipher-pagesize", "Size4096", "--kdf-iterations", "256000"];
            return DRANOZA.SQLiteManager.OpenSQLCipher.Program.Main([.. verb, .. common]);
        }

        [Fact]
        public async Task Query_BindsParametersAndRunsTheStatement()
        {
            var rc = await Run("query", "--execution-type", "NonQuery", "--query", "INSERT INTO Patient VALUES (@name)", "--param", "name=second");

            Assert.Equal((int)Result.Success, rc);
            Assert.Equal(1L, Execute("SELECT count(*) FROM Patient WHERE Name = 'second'"));
        }

        [Fact]
        public async Task Query_BadSqlReportsExecuteQuery()
        {
            Assert.Equal((int)Result.ExecuteQuery, await Run("query", "--query", "SELECT nothing FROM Nowhere"));
        }

        [Fact]
        public async Task Query_OnAFileTheKeyDoesNotOpenReportsLoginInvalid()
        {
            // What SQLCipher reads through a wrong key: no database header (SQLite's code 26).
            File.WriteAllBytes(_Database, new byte[4096]);

            Assert.Equal((int)Result.LoginInvalid, await Run("query", "--query", "SELECT 1"));
        }

        [Fact]
        public async Task ChangePassword_WithoutKeysChangesNothing_AndAFailedExportKeepsTheOriginal()
        {
            Assert.Equal((int)Result.Unknown, await Run("change-password"));

            // The engine served here has no sqlcipher_export, so encrypting fails and the file stays as it was.
            var rc = await Run("change-password", "--new-password", Convert.ToBase64String("secret"u8.ToArray()));

            Assert.Equal((int)Result.Failure, rc);
            Assert.Equal("first", Execute("SELECT Name FROM Patient"));
        }
    }
}
