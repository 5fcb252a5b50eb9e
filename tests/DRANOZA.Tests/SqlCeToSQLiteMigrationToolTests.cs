using System.IO;
using DRANOZA.SqlCeToSQLiteMigration.Core.Common;
using Xunit;

namespace DRANOZA.Tests
{
    /// <summary>
    /// The migration tool as the fitting program starts it: its exit code is the Result it reads.
    /// </summary>
    public class SqlCeToSQLiteMigrationToolTests
    {
        private static int Run(params string[] args) => DRANOZA.SqlCeToSQLiteMigration.Core.Program.Main(args);

        // The options zero the licence strings in place, as they do the process's own arguments: a
        // literal would be zeroed for the whole test run.
        private static string NewText() => System.Guid.NewGuid().ToString();

        [Fact]
        public void Verbs_CheckTheirDatabaseBeforeTheLicensedSteps()
        {
            var missing = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var existing = Path.GetTempFileName();

            Assert.Equal((int)Result.DatabaseDoesNotExist, Run("upgrade-ce-or-see-to-cipher", "--sqlce-database-path", missing,
                "--sqlite-database-path", existing, "--license-id", NewText(), "--license-entity", NewText(), "--new-password", "c2VjcmV0",
                "--new-cipher-hmac", "HMAC_SHA512", "--new-cipher-kdf", "PBKDF2_HMAC_SHA512", "--new-cipher-pagesize", "Size4096",
                "--new-kdf-iterations", "256000"));
            Assert.Equal((int)Result.SeeInvalidLicense, Run("downgrade-cipher-to-see", "--sqlite-database-path", existing));
            Assert.Equal((int)Result.CommandLineError, Run("upgrade-ce-or-see-to-cipher", "--sqlce-database-path", missing));
            File.Delete(existing);
        }
    }
}
