/*
 * Prism module that registers the main window as a named dialog. On initialization it starts
 * CurvesListener and logs a success message tied to the completion of that call.
 */
using Prism.Ioc;
using Prism.Modularity;

using CyveZo.Fuse3.Logging.Interfaces;
using System.Threading.Tasks;
using CyveZo.XPlatform.Logging.Interfaces;

using TargetAndResponseViewer.ViewModels;

namespace TargetAndResponseViewer
{
    public class TargetAndResponseViewerModule : IModule
    {
        private readonly ICyveZoLogger _Logger;

        public TargetAndResponseViewerModule(ICyveZoLogger logger)
        {
            _Logger = logger;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Callers open the viewer through Prism's dialog service by this exact name, so
            // renaming it breaks those callers.
            containerRegistry.RegisterDialog<MainWindowView>("TargetAndResponseViewerWindow");
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            CurvesListener.Initialize().Await(() =>
            {
                _Logger.Log("TargetAndResponseViewerModule loaded successfully", Category.Info);
                });
        }
    }
}
