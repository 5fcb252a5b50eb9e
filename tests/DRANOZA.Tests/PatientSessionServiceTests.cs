using System.Threading.Tasks;
using AutoMapper;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.FittingRules.Interfaces;
using DRANOZA.Fitting.PatientService;
using DRANOZA.ProductCatalog;
using Microsoft.Extensions.DependencyInjection;
using Unity;
using Xunit;

namespace DRANOZA.Tests
{
    /// <summary>
    /// The patient service as the web host registers it, handing on the fitting session's patient.
    /// </summary>
    public class PatientSessionServiceTests
    {
        [Fact]
        public async Task LoadsTheSessionsPatientAsThePatientModel()
        {
            var sessionPatient = new CyveZo.Fuse2.Domain.Patient { PatientId = 42, FirstName = "Ada", LastName = "Lovelace", Gender = 1 };
            var container = new UnityContainer();
            container.RegisterInstance(ConnectionManagerTests.Answering<IFittingAPIHostHandler>.With((method, args) => method.Name == "get_IsHostLoaded" ? true : null));
            container.RegisterInstance(ConnectionManagerTests.Answering<IFittingAPISessionPropertiesHandler>.With((method, args) => method.Name == "get_Patient" ? sessionPatient : null));
            container.RegisterInstance(ConnectionManagerTests.Answering<DRANOZA.ProductCatalog.Interfaces.IProductCatalog>.With((method, args) => null));
            container.RegisterInstance(ConnectionManagerTests.Answering<Prism.Events.IEventAggregator>.With((method, args) => null));
            container.RegisterInstance(ConnectionManagerTests.Answering<CyveZo.Fuse2.ContextClient.ISystemStateService>.With((method, args) => null));
            container.RegisterInstance(ConnectionManagerTests.Answering<DRANOZA.Fitting.Preferences.IPreferenceService>.With((method, args) => null));
            container.RegisterInstance(new MapperConfiguration(config => config.AddMaps(typeof(ProductCatalogInitializer).Assembly, typeof(PatientServiceInitializer).Assembly)).CreateMapper());
            var patientService = new ServiceCollection().AddPatientServices(container).BuildServiceProvider().GetRequiredService<DRANOZA.Patients.Interfaces.IPatientSessionService>();

            var patient = await patientService.LoadPatient();

            Assert.Equal(("42", "Ada", "Lovelace", GenderEnum.Female), (patient.PatientId, patient.FirstName, patient.LastName, patient.Gender));
        }
    }
}
