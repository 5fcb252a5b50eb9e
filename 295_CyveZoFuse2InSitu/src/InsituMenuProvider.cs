/*
 * Menu provider for InSitu that holds the region manager, menu service, string service, session
 * handler and in-situ handler, all injected once. SetupMenus queues BuildMenus on the WPF
 * dispatcher and completes when it has run. The launch check and navigation helper repeat the
 * module's logic with the injected handlers, and choose the host region from the session state.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Prism.Regions;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using Application = System.Windows.Application;

namespace CyveZo.Fuse2.InSitu
{
    /// <summary>
    ///     This class encapsulates the main menu creation and visibility for InSitu
    /// </summary>
    public sealed class InsituMenuProvider : IInsituMenuProvider, IMenuProvider, IDisposable
    {
        private readonly IRegionManager _RegionManager;

        private readonly IMenuService _MenuService;

        private readonly IStringServiceManager _StringService;

        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

        private readonly IFittingAPIInSituPreparationHandler _InsituHandler;

        public InsituMenuProvider(IRegionManager regionManager,
                                  IMenuService menuService,
                                  IStringServiceManager stringService,
                                  IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
                                  IFittingAPIInSituPreparationHandler insituHandler)
        {
            _RegionManager = regionManager;
            _MenuService = menuService;
            _StringService = stringService;
            _InsituHandler = insituHandler;
            _SessionHandler = sessionPropertiesHandler;
        }

        public async Task SetupMenus()
        {
            // BeginInvoke returns an awaitable DispatcherOperation. ContextIdle priority lets
            // layout, render and input work finish first, and the await resumes only after
            // BuildMenus has executed on the UI thread. This requires Application.Current to be
            // non-null.
            await Application.Current.Dispatcher.BeginInvoke(new Action(BuildMenus), DispatcherPriority.ContextIdle);
        }

        public void Dispose()
        {
            // Disposal only calls GC.SuppressFinalize; none of the held services are released
            // here.
            GC.SuppressFinalize(this);
        }

        private void BuildMenus()
        {
        }

        private bool CanLaunchInsitu()
        {
            // This is the same rule as InSituModule.CanLaunchInsitu: both flags must be true, and
            // the connection check is skipped when the session cannot be modified.
            return _SessionHandler.CanModifySession && _InsituHandler.IsConnectionStateValidForInSitu();
        }

        private void LaunchInSituPrep()
        {
            // IsTAInSession true selects "MainSystemContent"; false selects "ShellContent".
            var viewName = _SessionHandler.IsTAInSession? "MainSystemContent" : "ShellContent";

            // The main preparation view goes in first because its "PreparationRegion" must exist
            // before the instrument view is placed there.
            _RegionManager.NavigateTo(nameof(Views.InSituMainPreparationView))
                          .In(viewName)
                          .ThenTo(nameof(Views.InSituPrepInstrumentView))
                          .In("PreparationRegion");
        }

        // Define runtime strings so they can be localized:
        private class RuntimeStrings
        {
            public const string InSituAudiometry = "5869";

            public const string Caption_NotConnected = "3926";

            public const string Msg_NotConnected = "7547";

            public const string OK = "2197";
        }
    }
}
