using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using DRANOZA.Patients.Interfaces;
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
    }
}
