using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using Xunit;

namespace Ratatosk.Product.Tests
{
    /// <summary>
    /// The configuration store on a SQLite database made here, written and read through 354's own SQL.
    /// </summary>
    public class ConfigurationStoreTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        public ConfigurationStoreTests()
        {
            Configuration.ConnectionString = "Data Source=" + file;
        }

        public void Dispose()
        {
            Configuration.ConnectionString = null;
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            File.Delete(file);
        }

        [Fact]
        public void LocationsWrittenToTheSqliteStoreAreReadBackForTheirInstrumentOnly()
        {
            CreateTable("Location", "[Id] UniqueIdentifier, [HearingInstrument] NVarChar(256), [Path] NVarChar(256)");
            Insert("Location", Guid.NewGuid(), "C6", "/fw/c6");
            Insert("Location", Guid.NewGuid(), "Other", "/fw/other");

            using (var connection = RatatoskSqlConnection.Create())
            {
                var moved = SqlDataPopulator.SelectAll(connection, "Location").First(r => r.Field<string>("HearingInstrument") == "C6");
                moved["Path"] = "/fw/c6b";
                SqlDataPopulator.InsertOrUpdateRow("Location", moved, null, connection);
            }

            Assert.Equal(new[] { "/fw/c6b" }, SqlUtilities.GetAllLocations("C6"));
        }

        [Fact]
        public void LocationsAreReadInTheOrderTheyWereWrittenWhereAnIndexWouldOrderThemOtherwise()
        {
            CreateTable("Location", "[Id] UniqueIdentifier, [HearingInstrument] NVarChar(256), [Path] NVarChar(256)");
            SqlDataPopulator.PassThruNonQuery("CREATE INDEX ByInstrumentAndPath ON " + SqlDataPopulator.FullyQualifyTableName("Location") + " (HearingInstrument, Path)");
            Insert("Location", Guid.NewGuid(), "C6", "/fw/z");
            Insert("Location", Guid.NewGuid(), "C6", "/fw/a");

            Assert.Equal(new[] { "/fw/z", "/fw/a" }, SqlUtilities.GetAllLocations("C6"));
        }

        [Fact]
        public void StoredStorageLayoutIsCreatedWithItsProductIdentificationItem()
        {
            var layoutId = Guid.NewGuid();
            var itemId = Guid.NewGuid();
            var productIdentificationType = Guid.NewGuid();
            CreateTable("MetaData", "[Id] UniqueIdentifier, [Type] NVarChar(256), [Assembly] NVarChar(256), [Method] NVarChar(256)");
            CreateTable("StorageLayout", "[Id] UniqueIdentifier, [Name] NVarChar(256)");
            CreateTable("LayoutItem", "[Id] UniqueIdentifier, [Name] NVarChar(256), [MetaDataId] UniqueIdentifier, [DisplayName] NVarChar(256), [StartAddress] Int, [MemorySpace] NVarChar(256)");
            CreateTable("StorageLayoutLayoutItem", "[StorageLayoutId] UniqueIdentifier, [LayoutItemId] UniqueIdentifier");
            Insert("MetaData", Guid.NewGuid(), typeof(LayoutItem).FullName, "CyveZo.Ratatosk.StorageLayout", null);
            Insert("MetaData", productIdentificationType, typeof(ProductIdentificationItem).FullName, "CyveZo.Ratatosk.StorageLayout", null);
            Insert("StorageLayout", layoutId, "Layout");
            Insert("LayoutItem", itemId, "Product.LayoutItem", productIdentificationType, "ProductIdentification", 0x40, "Nvram");
            Insert("StorageLayoutLayoutItem", layoutId, itemId);
            MetaDataHandler.ResetMetaDataCache();

            var item = new StorageLayout(new StorageIdentifier { LayoutId = layoutId }).ProductIdentificationItem;

            Assert.Equal(0x40, item.StartAddress);
            Assert.Equal("ProductIdentification", item.DisplayName);
        }

        [Fact]
        public void WritingOneParentsRelationOrKeyValuePairsLeavesTheOtherRowsAlone()
        {
            var team = Guid.NewGuid();
            var other = Guid.NewGuid();
            var first = Guid.NewGuid();
            var second = Guid.NewGuid();
            CreateTable("Team", "[Id] UniqueIdentifier, [Name] NVarChar(256)");
            CreateTable("Player", "[Id] UniqueIdentifier, [Name] NVarChar(256)");
            CreateTable("TeamPlayer", "[TeamId] UniqueIdentifier, [PlayerId] UniqueIdentifier, [Position] Int");
            CreateTable("TeamSettings", "[TeamId] UniqueIdentifier, [Setting] NVarChar(256), [Value] NVarChar(256)");
            Insert("Team", team, "Team");
            Insert("Team", other, "Other");
            Insert("Player", first, "First");
            Insert("Player", second, "Second");
            Insert("TeamPlayer", team, first, 1);
            Insert("TeamPlayer", team, second, 2);
            Insert("TeamSettings", team, "Colour", "Red");
            Insert("TeamSettings", other, "Colour", "Blue");

            using (var connection = RatatoskSqlConnection.Create())
            {
                var teamRow = SqlDataPopulator.SelectAll(connection, "Team").First(r => r.Field<Guid>("Id") == team);
                var firstRow = SqlDataPopulator.SelectAll(connection, "Player").First(r => r.Field<Guid>("Id") == first);
                SqlDataPopulator.InsertOrUpdateRelation(teamRow, firstRow, new { Position = 5 }, connection);
                SqlDataPopulator.SetKeyValuePairs("Settings", teamRow, new Dictionary<string, string> { { "Colour", "Green" } }, connection);

                var positions = SqlDataPopulator.SelectAll(connection, "TeamPlayer").ToDictionary(r => r.Field<Guid>("PlayerId"), r => Convert.ToInt32(r["Position"]));
                Assert.Equal(5, positions[first]);
                Assert.Equal(2, positions[second]);
                var colours = SqlDataPopulator.SelectAll(connection, "TeamSettings").Select(r => r.Field<string>("Value")).OrderBy(v => v);
                Assert.Equal(new[] { "Blue", "Green" }, colours);
            }
        }

        private static void CreateTable(string name, string columns)
        {
            SqlDataPopulator.PassThruNonQuery("CREATE TABLE [" + SqlDataPopulator.FullyQualifyTableName(name) + "] (" + columns + ")");
        }

        private static void Insert(string table, params object[] values)
        {
            using (var connection = RatatoskSqlConnection.Create())
            {
                var row = SqlDataPopulator.CreateEmptyRow(table, connection);
                row.ItemArray = values.Select(v => v ?? DBNull.Value).ToArray();
                SqlDataPopulator.InsertRow(connection, table, row);
            }
        }
    }
}
