using System;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using Unity;
using Unity.Lifetime;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.SyneNia
{
    /// <summary>
    /// SyneNiaModule acts as an active Prism Module that handles
    /// service initializations for the SyneNia Module.
    /// </summary>
    public class SyneNiaModule : IModule
    {
        private readonly ICyveZoLogger _Logger;

        /// <summary>
        /// Initializes a new instance of the SyneNiaModule class.
        /// </summary>
        /// <param name="logger">
        /// The logger.
        /// </param>
        public SyneNiaModule(ICyveZoLogger logger)
        {
            _Logger = logger;
        }

        /// <summary>
        /// Core Prism module initialization method.
        /// </summary>
        /// <param name="containerRegistry">
        /// The container Registry.
        /// </param>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Errors are logged and swallowed, so a failed registration leaves ISyneNia
            // unregistered without stopping module loading.
            try
            {
                // Singleton instantiated since non- writeable and is a very populted tree
                var syneNia = containerRegistry.GetContainer().Resolve<SyneNia>();
                // Registered as one shared instance, so every consumer sees the same tree and its
                // changes.
                containerRegistry.RegisterInstance<ISyneNia>(syneNia);

                // initialize the object
                var _ = Task.Run((syneNia as SyneNia).Initialize);
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// Core Prism module OnInitialized method.
        /// </summary>
        /// <param name="containerProvider">
        /// The container Provider.
        /// </param>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            _Logger.Log("SyneNiaModule loaded successfully", Category.Info);
        }
    }
}
