using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using DRANOZA.Patients.Interfaces;
using DRANOZA.Patients.Interfaces.Data;
using DRANOZA.Patients.Interfaces.Data.Serialization.Product;
using DRANOZA.Patients.StandAlone;
using DRANOZA.SqlCeToSQLiteMigration.Core.Common;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DRANOZA.Tests
{
    /// <summary>
    /// The stand-alone patient database on a SQLite file with the schema the migration tool creates.
    /// </summary>
    public class PatientDatabaseTests : IDisposable
    {
        private readonly string _Folder = Directory.CreateTempSubdirectory("dranoza").FullName;

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
            Directory.Delete(_Folder, true);
        }

        private IServiceScope OpenDatabase(string name)
        {
            var connectionString = $"Data Source={Path.Combine(_Folder, name)}";
            using (var connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                foreach (var sql in SQLiteSchemaConstants.TableCreationCommands)
                {
                    using var command = connection.CreateCommand();
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }

            var services = new ServiceCollection().UseStandAlone().BuildServiceProvider();
            services.GetRequiredService<IPatientDataConfiguration>().ConnectionString = connectionString;
            return services.CreateScope();
        }

        [Fact]
        public async Task PatientsAudiogramsAndExportRoundTrip()
        {
            using var scope = OpenDatabase("patients.db");
            var manager = scope.ServiceProvider.GetRequiredService<IPatientManager>();
            var patient = scope.ServiceProvider.GetRequiredService<IPatientFactory>().CreatePatient();
            patient.FirstName = "Ada";
            patient.LastName = "Lovelace";
            var patientId = await manager.AddNewPatient(patient);

            Assert.Equal("Ada", (await manager.GetPatients("Love")).Single().FirstName);
            Assert.Empty(await manager.GetPatients("Babbage"));

            var audiogram = new Audiogram(EarSide.Left) { AirConduction = new AudiogramCurve(AudiogramCurveType.AirConduction) { [500] = 30, [1000] = 45 } };
            await manager.CreateAudiograms(new[] { audiogram }, patientId);
            Assert.NotNull(await manager.GetLatestSession(patientId));
            Assert.Equal(45, (await manager.LoadLatestAudiograms(patientId))[EarSide.Left].AirConduction[1000]);

            var exported = await manager.ExportPatients(new[] { patientId });
            using var otherScope = OpenDatabase("imported.db");
            var otherManager = otherScope.ServiceProvider.GetRequiredService<IPatientManager>();
            Assert.Equal(1, await otherManager.ImportPatients(exported));
            var imported = (await otherManager.GetPatients("Lovelace")).Single();
            Assert.Equal(45, (await otherManager.LoadLatestAudiograms(imported.PatientId))[EarSide.Left].AirConduction[1000]);
        }

        [Fact]
        public async Task OpeningTheDatabaseLeavesTheDefaultCulturesAsTheyWere()
        {
            using var scope = OpenDatabase("culture.db");
            var defaults = (CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture);
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");

            await scope.ServiceProvider.GetRequiredService<IPatientManager>().GetPatients("Lovelace");

            Assert.Equal(defaults, (CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture));
        }

        // Stores the XML, gzipped, as the one fitting item of a new patient's session in a fresh
        // database, and parses the item as the session's loader gives it back.
        private async Task<FittingData> ParsedStoredItem(string database, DataType type, string xml)
        {
            using var scope = OpenDatabase(database);
            var manager = scope.ServiceProvider.GetRequiredService<IPatientManager>();
            var patient = scope.ServiceProvider.GetRequiredService<IPatientFactory>().CreatePatient();
            patient.LastName = "Fitted";
            var patientId = await manager.AddNewPatient(patient);
            await manager.CreateAudiograms(new[] { new Audiogram(EarSide.Right) { AirConduction = new AudiogramCurve(AudiogramCurveType.AirConduction) { [1000] = 40 } } }, patientId);
            var sessionId = (await manager.GetLatestSession(patientId)).Id;

            using var zipped = new MemoryStream();
            using (var gzip = new GZipStream(zipped, CompressionLevel.Fastest, true))
                gzip.Write(System.Text.Encoding.UTF8.GetBytes(xml));
            using (var connection = new SqliteConnection($"Data Source={Path.Combine(_Folder, database)}"))
            {
                connection.Open();
                using var insert = connection.CreateCommand();
                insert.CommandText = "INSERT INTO TFittingStorage (CreateDate, FittingStorageValue, DisplayString, SessionID, StorageType) VALUES (@date, @value, 'left', @session, @type)";
                insert.Parameters.AddWithValue("@date", "2024-05-01 10:00:00");
                insert.Parameters.AddWithValue("@value", zipped.ToArray());
                insert.Parameters.AddWithValue("@session", sessionId);
                insert.Parameters.AddWithValue("@type", (int)type);
                insert.ExecuteNonQuery();
            }

            var item = (await manager.LoadSessions(patientId)).Single().FittingItems.Single();
            return await item.GetParsedData();
        }

        [Fact]
        public async Task StoredFittingIsParsedFromItsSession()
        {
            var fitting = Assert.IsType<FittedProductData>(await ParsedStoredItem("fitting.db", DataType.LeftFitting,
                "<Session><ActiveProduct EarSide=\"Left\" SerialNumber=\"1234\" MaximumPrograms=\"4\"><Programs /></ActiveProduct></Session>"));
            Assert.Equal(DataType.LeftFitting, fitting.DataType);
            Assert.Equal("1234", fitting.SerialNumber);
            Assert.Equal(4, fitting.MaximumPrograms);
        }

        [Fact]
        public async Task AJournalItemLoadsFromItsXml()
        {
            var journal = Assert.IsType<JournalData>(await ParsedStoredItem("journal.db", DataType.Journal, "<Journal SerialNumber=\"1234\" ID=\"Known\"></Journal>"));
            Assert.Equal(DataType.Journal, journal.DataType);
            Assert.Equal("1234", journal.SerialNumber);
            Assert.Equal("Known", journal.ID);
        }
    }
}
