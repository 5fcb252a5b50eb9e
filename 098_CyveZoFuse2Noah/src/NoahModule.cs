/*
 * Registers one container-wide Noah host in the Unity container, makes that same object available
 * as the general host, and logs once the module has initialized.
 */
using Prism.Ioc;

using Prism.Modularity;

using Prism.Unity;

using CyveZo.Fuse2.Hosts.Interfaces;

using Unity;

namespace CyveZo.Fuse2.Noah
{
    public class NoahModule : IModule
    {
        private readonly Fuse3.Logging.Interfaces.ICyveZoLogger _Logger;

        public NoahModule(Fuse3.Logging.Interfaces.ICyveZoLogger logger)
        {
            _Logger = logger;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.GetContainer().RegisterType<INoahHost, CyveZo.Fuse2.Noah4Host.NoahHost>(new Unity.Lifetime.ContainerControlledLifetimeManager());
            // Resolving here builds the singleton during registration, so both interfaces share
            // one object; this depends on the registration above.
            containerRegistry.GetContainer().RegisterInstance<IHost>(containerRegistry.GetContainer().Resolve<INoahHost>());
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // With no logger supplied, nothing is logged.
            _Logger?.Log("NoahModule loaded successfully", CyveZo.XPlatform.Logging.Interfaces.Category.Info);
        }
    }
}
