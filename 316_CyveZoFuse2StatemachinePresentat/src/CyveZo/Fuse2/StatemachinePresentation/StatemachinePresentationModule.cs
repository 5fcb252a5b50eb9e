/*
 * Maps each presentation interface to its concrete view model, layout or content provider in the
 * Prism container, so resolving an interface yields the class listed beside it.
 */
using Prism.Ioc;
using Prism.Modularity;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;

namespace CyveZo.Fuse2.StatemachinePresentation
{
    /// <summary>
    /// Prism module that registers the presentation factory, screen layout and side content the state
    /// views are built with; its initialization does nothing, it only takes the logger through its constructor.
    /// </summary>
    public class StatemachinePresentationModule : IModule
    {
        private readonly ICyveZoLogger _Logger;

        /// <summary>
        /// Prism supplies the logger when it builds the module.
        /// </summary>
        public StatemachinePresentationModule(ICyveZoLogger logger)
        {
            _Logger = logger;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Register, unlike RegisterSingleton, makes a new instance on each resolve, so these
            // view models and providers are not shared between views that ask for them.
            containerRegistry.Register<IStatemachinePresentationFactory, StatemachinePresentationFactory>();
            containerRegistry.Register<IFullContentScreenLayout, FullContentScreenLayout>();
            containerRegistry.Register<IStateMachineScreenLayout, StateMachineScreenLayout>();
            containerRegistry.Register<ISideViewModel, SideViewModel>();
            containerRegistry.Register<IHearingInstrumentViewModel, StatemachineHearingInstrumentViewModel>();
            containerRegistry.Register<IInstrumentSideContentProvider, InstrumentSideContentProvider>();
            containerRegistry.Register<IChartDataProvider, ChartDataProvider>();
            // The interface is fully qualified so the UICommon audiogram chart interface is the
            // one mapped.
            containerRegistry.Register<CyveZo.Fuse2.UICommon.IAudiogramChartViewModel, StateMachineAudiogramChartViewModel>();
            containerRegistry.Register<IAudiogramChartSideContentProvider, AudiogramChartSideContentProvider>();
            containerRegistry.Register<IAudiogramChartAndInstrumentContentProvider, AudiogramChartAndInstrumentContentProvider>();
            containerRegistry.Register<IMSGChartViewModel, MSGChartViewModel>();
            containerRegistry.Register<IMSGChartSideContentProvider, MSGChartSideContentProvider>();
            containerRegistry.Register<IDFSControlsViewModel, DFSControlsViewModel>();
            containerRegistry.Register<IDFSUpdateDomesViewModel, DFSUpdateDomesViewModel>();
        }

        /// <summary>
        /// No start-up work runs once the container is built; all set-up happens in RegisterTypes.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
