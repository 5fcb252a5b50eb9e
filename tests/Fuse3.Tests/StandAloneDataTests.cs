using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading.Tasks;
using CyveZo.Fuse2.IStandAloneDataProvider;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.StandAloneData;
using CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Common;
using DRANOZA.Patients.StandAlone;
using DRANOZA.Patients.Interfaces;
using DRANOZA.SqlCeToSQLiteMigration.Core.Common;
using DRANOZA.Steganography.Interfaces;
using DRANOZA.Steganography.Services;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using CyveZo.Fuse2.HostData;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.StringService;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.StandAlone;
using CyveZo.Fuse3.StandAlone.Helper;
using CyveZo.Fuse3.StandAlone.ViewModels;
using DRANOZA.Web.Interfaces;
using Prism.Ioc;
using Prism.Regions;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Prism.Unity;
using Xunit;
using Patient = CyveZo.Fuse2.IStandAloneDataProvider.Patient;
using Session = CyveZo.Fuse2.IStandAloneDataProvider.Session;

namespace Fuse3.Tests
{
    /// <summary>
    /// An IConfigMan that answers the application preferences the test gives; nothing else is read.
    /// </summary>
    public class PreferencesConfig : DispatchProxy
    {
        public Dictionary<string, string> Preferences { get; } = new();

        public static IConfigMan Create(Dictionary<string, string> preferences)
        {
            var config = DispatchProxy.Create<IConfigMan, PreferencesConfig>();
            foreach (var p in preferences) ((PreferencesConfig)(object)config).Preferences[p.Key] = p.Value;
            return config;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args) =>
            targetMethod.Name == nameof(IConfigMan.GetApplicationPreference) && Preferences.TryGetValue((string)args[0], out var value) ? value : null;
    }

    /// <summary>
    /// A stand-in for a service the test does not follow: every call answers a default.
    /// </summary>
    public class Fake : DispatchProxy
    {
        public static T Of<T>() => DispatchProxy.Create<T, Fake>();

        protected override object Invoke(MethodInfo targetMethod, object[] args) =>
            targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
    }

    public class StandAloneDataTests : IDisposable
    {
        private readonly string _Folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
            Directory.Delete(_Folder, true);
        }

        /// <summary>
        /// The secret store, made by 021's own database service, which opens its file read-only:
        /// the values set here are not stored, so StandaloneSQLDataContext finds no key and uses
        /// the stand-alone database unkeyed, as where no key store is installed.
        /// </summary>
        private async Task<ISteganographyService> CreateSecretStore()
        {
            var store = new SteganographyDatabaseService();
            store.Initialize(_Folder, Secure("store-key"), Secure("store-salt"));
            await store.CreateDatabaseAsync();
            await store.CreateTableAsync();
            await store.SetValueAsync("StandaloneDatabasePassword", new byte[] { 1, 2, 3, 4 });
            await store.SetValueAsync("StandaloneDatabaseSalt", new byte[] { 5, 6, 7, 8 });
            await store.SetEnumValueAsync("StandaloneDatabase_CipherHmacAlgorithm", CipherHmacAlgorithm.HMAC_SHA512);
            await store.SetEnumValueAsync("StandaloneDatabase_CipherKdfAlgorithm", CipherKdfAlgorithm.PBKDF2_HMAC_SHA512);
            await store.SetEnumValueAsync("StandaloneDatabase_CipherPageSize", CipherPageSize.Size4096);
            await store.SetValueTypeAsync("StandaloneDatabase_KdfIterations", 256000u);
            return new SteganographyService(null, null, store);
        }

        private static SecureString Secure(string text)
        {
            var secure = new SecureString();
            foreach (var c in text) secure.AppendChar(c);
            return secure;
        }

        [Fact]
        public async Task StartRegistrations_ResolveTheWindowsViewModelAndThePatientHost()
        {
            // What App.RegisterTypes registers that the window's view model and the host take
            // (ConfigMan's own services: the string service and the secret store; the dialog
            // module's service and Prism's region manager are not followed here).
            var extension = new UnityContainerExtension();
            IContainerRegistry registry = extension;
            var container = extension.Instance;
            CyveZo.Fuse3.Logging.Logging.PerformRegistration((t1, t2) => registry.RegisterInstance(t1, t2));
            registry.RegisterInstance(PreferencesConfig.Create(new() { ["StandaloneDatabasePath"] = _Folder, ["ProcessName"] = "Fitting", ["PreviousProcessName"] = "Previous", ["PreviousSWDataFilesPath"] = "/opt/previous/data/files.xml" }));
            registry.RegisterInstance<IStringServiceManager>(new StringServiceManager());
            registry.RegisterInstance(await CreateSecretStore());
            registry.RegisterInstance(Fake.Of<ICyveZoDialogService>());
            registry.RegisterInstance(Fake.Of<IRegionManager>());
            ServiceRegistrations.RegisterStandAloneDataServices(registry);
            container.RegisterType(typeof(IHostHelper), typeof(HostHelper), new ContainerControlledLifetimeManager());
            container.RegisterType(typeof(PatientsHost), new ContainerControlledLifetimeManager());
            container.RegisterType(typeof(PatientsHostService), new ContainerControlledLifetimeManager());
            container.RegisterType(typeof(IProcessInvoker), typeof(ProcessInvoker), new InjectionMember[] { });
            container.RegisterType(typeof(IWebJALLERIXProcessInvoker), typeof(WebJALLERIXProcessInvoker), new ContainerControlledLifetimeManager());

            var viewModel = extension.Resolve<StandAloneMainWindowViewModel>();
            var host = extension.Resolve<PatientsHost>();

            Assert.NotNull(viewModel);
            Assert.Same(host, extension.Resolve<PatientsHost>());
            // The web pages' invoker hands the chosen patient to the host service the host reads.
            Assert.NotNull(((WebJALLERIXProcessInvoker)extension.Resolve<IWebJALLERIXProcessInvoker>()).OldDatabaseActionForLegacyScenarios);
            Assert.True(await host.InitializeHost());
        }

        [Fact]
        public async Task PatientsAndSessions_StoredAndReadBack_AndFoundByName()
        {
            // The schema the migration tool (077) creates the database with.
            var databasePath = Path.Combine(_Folder, "SADataDB.db");
            using (var connection = new SqliteConnection($"Data Source={databasePath}"))
            {
                connection.Open();
                foreach (var sql in SQLiteSchemaConstants.TableCreationCommands)
                {
                    using var command = connection.CreateCommand();
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }

            // As App.RegisterTypes and StandAloneModule register the stand-alone data.
            var extension = new UnityContainerExtension();
            IContainerRegistry registry = extension;
            registry.RegisterInstance(PreferencesConfig.Create(new() { ["StandaloneDatabasePath"] = _Folder }));
            registry.RegisterInstance(await CreateSecretStore());
            registry.RegisterInstance<ICyveZoLogger>(CyveZoLogger.Instance);
            registry.RegisterStandAloneDataServices();
            var provider = extension.Resolve<ISADataProvider>();

            var now = new DateTime(2026, 12, 14, 10, 0, 0);
            var lee = new Patient { FirstName = "Ann", LastName = "Lee", PatientNumber = "P1", Gender = 1, BirthDate = new DateTime(1950, 3, 1), Guid = Guid.NewGuid(), Notes = "Tinnitus" };
            var berg = new Patient { FirstName = "Ole", LastName = "Berg", PatientNumber = "P2", Gender = 0, BirthDate = new DateTime(1961, 7, 9), Guid = Guid.NewGuid() };
            lee.ID = await provider.PatientRepository.CreatePatient(lee, now);
            berg.ID = await provider.PatientRepository.CreatePatient(berg, now);
            var audiogramId = await provider.AudiogramRepository.CreateAudiogram(new Audiogram(), now);
            var sessionId = await provider.SessionRepository.CreateSession(new Session { PatientID = lee.ID, AudiogramID = audiogramId, Name = "First fit", Notes = "fitted" }, now);

            var readLee = await provider.PatientRepository.GetPatient(lee.ID);
            Assert.Equal(("Ann", "Lee", lee.Guid, "Tinnitus"), (readLee.FirstName, readLee.LastName, readLee.Guid, readLee.Notes));
            Assert.Equal(now, readLee.LastVisitDate);
            var session = await provider.SessionRepository.GetLatestSession(lee.ID);
            Assert.Equal((sessionId, "First fit", (long?)audiogramId), (session.ID, session.Name, session.AudiogramID));
            Assert.Null(await provider.SessionRepository.GetLatestSession(berg.ID));
            // A session stored with no audiogram reads back with none.
            await provider.SessionRepository.CreateSession(new Session { PatientID = berg.ID, Name = "Talk" }, now);
            Assert.Null((await provider.SessionRepository.GetLatestSession(berg.ID)).AudiogramID);

            // The patient list, by last name with each one's last session.
            var patients = (await provider.PatientRepository.GetPatients()).ToList();
            Assert.Equal(new[] { "Berg", "Lee" }, patients.Select(p => p.LastName));
            Assert.Equal(now, patients[1].SessionDate);

            // The stand-alone pages search the same database through 074's patient manager.
            var services = new ServiceCollection().UseStandAlone().BuildServiceProvider();
            services.GetRequiredService<IPatientDataConfiguration>().ConnectionString = $"Data Source={databasePath}";
            using var scope = services.CreateScope();
            var manager = scope.ServiceProvider.GetRequiredService<IPatientManager>();
            var found = (await manager.GetPatients("Lee")).ToList();
            Assert.Single(found);
            Assert.Equal("Ann", found[0].FirstName);
        }
    }
}
