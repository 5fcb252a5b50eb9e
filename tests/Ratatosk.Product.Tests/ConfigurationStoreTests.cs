using System;
using System.Data;
using System.IO;
using System.Linq;
using CyveZo.Ratatosk;
using Xunit;

namespace Ratatosk.Product.Tests
{
    public class ConfigurationStoreTests
    {
        [Fact]
        public void LocationsWrittenToTheSqliteStoreAreReadBackForTheirInstrumentOnly()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            try
            {
                Configuration.ConnectionString = "Data Source=" + file;
                SqlDataPopulator.PassThruNonQuery("CREATE TABLE [RatatoskLocation] ([Id] UniqueIdentifier, [HearingInstrument] NVarChar(256), [Path] NVarChar(256))");
                Assert.True(SqlDataPopulator.TableExists("Location"));

                using (var connection = RatatoskSqlConnection.Create())
                {
                    foreach (var (instrument, path) in new[] { ("C6", "/fw/c6"), ("Other", "/fw/other") })
                    {
                        var row = SqlDataPopulator.CreateEmptyRow("Location", connection);
                        row["Id"] = Guid.NewGuid();
                        row["HearingInstrument"] = instrument;
                        row["Path"] = path;
                        SqlDataPopulator.InsertRow(connection, "Location", row);
                    }

                    var moved = SqlDataPopulator.SelectAll(connection, "Location").First(r => r.Field<string>("HearingInstrument") == "C6");
                    moved["Path"] = "/fw/c6b";
                    SqlDataPopulator.InsertOrUpdateRow("Location", moved, null, connection);
                }

                Assert.Equal(new[] { "/fw/c6b" }, SqlUtilities.GetAllLocations("C6"));
            }
            finally
            {
                Configuration.ConnectionString = null;
                Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                File.Delete(file);
            }
        }
    }
}
