using Prism.Ioc;
using Prism.Modularity;

using CyveZo.Fuse2.EarToEarCommunication.ViewModels;
using CyveZo.Fuse2.EarToEarCommunication.Views;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.EarToEarCommunication
{
    public partial class EarToEarCommunicationModule : IModule
    {

        /// <summary>
        /// This is the same string key that E2EMenuProvider uses for its titles. If one value is
        /// changed, the other must change with it to keep the texts consistent.
        /// </summary>
        public static readonly string EarToEarCommunication = "6943";
        private readonly IMenuProviderRegistry _MenuProviderRegistry;
        private readonly ICyveZoLogger _Logger;
        /// <summary>
        /// Initializes a new instance of the <see cref="EarToEarCommunicationModule" /> class.
        /// </summary>
        /// <param name="menuProviderRegistry">The menu provider registry.</param>
        /// <param name="logger">The logger.</param>
        public EarToEarCommunicationModule(IMenuProviderRegistry menuProviderRegistry, ICyveZoLogger logger)
        {
            this._MenuProviderRegistry = menuProviderRegistry;
            this._Logger = logger;
        }

        /// <summary>
        /// Registers the two dialogs and their view models, and the menu provider with the menu
        /// provider registry, which sets up its menu.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.Register<IEarToEarCommunicationViewModel, EarToEarCommunicationViewModel>();
            containerRegistry.Register<IEarToEarConfirmationViewModel, EarToEarConfirmationViewModel>();
            containerRegistry.RegisterDialog<EarToEarCommunicationView>(nameof(EarToEarCommunicationView));
            containerRegistry.RegisterDialog<EarToEarConfirmationView>(nameof(EarToEarConfirmationView));
            containerRegistry.Register<IE2EMenuProvider, E2EMenuProvider>();
            _MenuProviderRegistry.RegisterProvider<IE2EMenuProvider>();
        }

        /// <summary>
        /// Notifies the module that it has been initialized.
        /// </summary>
        /// <param name="containerProvider">Provides the registered container.</param>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Only a log line is written here, so this method itself registers no menu provider.
            this._Logger.Log("EarToEarCommunicationModule loaded successfully", Category.Info);
        }
    }
}
