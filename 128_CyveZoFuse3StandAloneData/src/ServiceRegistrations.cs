/*
 * Registers the standalone data context, the audiogram, session and patient repositories, and the
 * data provider as singletons in a Prism container registry, so every resolution of an interface
 * returns the same instance.
 */
using Prism.Ioc;
using CyveZo.Fuse2.IStandAloneDataProvider;

namespace CyveZo.Fuse3.StandAloneData
{
    public static class ServiceRegistrations
    {
        public static void RegisterStandAloneDataServices(this IContainerRegistry container)
        {
            container.RegisterSingleton<IStandaloneSQLDataContext, StandaloneSQLDataContext>();
            container.RegisterSingleton<IAudiogramRepository, AudiogramRepository>();
            container.RegisterSingleton<ISessionRepository, SessionRepository>();
            container.RegisterSingleton<IPatientRepository, PatientRepository>();
            container.RegisterSingleton<ISADataProvider, DataProvider>();
        }
    }
}
