using Prism.Ioc;
using Prism.Modularity;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.StatemachinePresentation
{
    /// <summary>
    /// Prism module whose initialization does nothing; it only takes the logger through its
    /// constructor.
    /// </summary>
    public class StatemachinePresentationModule : IModule
    {
        private readonly ICyveZoLogger _Logger;

        public StatemachinePresentationModule(ICyveZoLogger logger)
        {
            _Logger = logger;
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
