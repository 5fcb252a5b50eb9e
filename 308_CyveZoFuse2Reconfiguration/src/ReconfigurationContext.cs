/*
 * Starts and ends a reconfiguration session on top of the FuseContext state machine.
 * InitiateReconfiguration puts the connected products into the shared Parameters, pauses
 * view-model updates, names the content region and transitions into
 * InitiateReconfigurationSuperState. RequestTermination runs the base teardown, synchronizes
 * session properties with the device, announces the ended connection and navigates the shell back
 * to a main view.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Reconfiguration.States;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;

namespace CyveZo.Fuse2.Reconfiguration
{
    public class ReconfigurationContext : FuseContext, IReconfigurationContext
    {
        #region Constructor
        private Prism.Events.IEventAggregator _EventAggregator;
        private IFittingAPISessionPropertiesHandler _SessionProperties;
        private IRegionManager _RegionManager;
        /// <summary>
        /// The logger and analytics logger go to FuseContext; the other three collaborators are
        /// kept for the two methods below.
        /// </summary>
        public ReconfigurationContext(ICyveZoLogger logger, IAnalyticsLogger analyticsLogger, IFittingAPISessionPropertiesHandler sessionProperties, IRegionManager regionManager, IEventAggregator eventAggregator) : base(logger, analyticsLogger)
        {
            _SessionProperties = sessionProperties;
            _RegionManager = regionManager;
            _EventAggregator = eventAggregator;
        }
        #endregion

        public Task InitiateReconfiguration()
        {
            Initialize();

            // A side is added only when its active product exists and reports IsConnected. A null
            // product fails the ?. check and is skipped, so Parameters can end up with
            // LeftProduct, RightProduct, both or neither.
            if (_SessionProperties.LeftActiveProduct?.IsConnected == true)
            {
                Parameters.Add("LeftProduct", _SessionProperties.LeftActiveProduct.ProductStore);
            }

            if (_SessionProperties.RightActiveProduct?.IsConnected == true)
            {
                Parameters.Add("RightProduct", _SessionProperties.RightActiveProduct.ProductStore);
            }

            // With neither side connected, no product entry was added, so reconfiguration is
            // refused before any event is published or any state is entered.
            if (Parameters.Any() == false)
            {
                throw new InvalidOperationException();
            }


            // Updates are paused before the transition. MainRegionName is the region that
            // ReconfigurationModule fills with the child views and that ReconfigurationMainView
            // lists in Regions.
            _EventAggregator.GetEvent<PauseViewModelUpdatesEvent>().Publish(true);
            Parameters.Add("MainRegionName", "ReconfigurationMainContent");

            var transition = new Transition(1)
            {
                State = typeof(InitiateReconfigurationSuperState),
                TrailLog = "Begin Reconfiguration"
            };
            return TransitionToState(transition);
        }

        public override async Task RequestTermination()
        {
            // The base teardown finishes first, then the device sync. Only after both does
            // ConnectionTerminatedEvent go out and navigation run.
            await base.RequestTermination();
            await _SessionProperties.SynchronizeWithDevice();
            _EventAggregator.GetEvent<ConnectionTerminatedEvent>().Publish();

            // If any command-line argument contains the text Play, the shell goes to
            // MainConnectionView. Otherwise it goes to MainView, then to MainSystemContentView
            // inside MainSystemContent.
            if (Environment.GetCommandLineArgs().Any(x => x.Contains("Play")))
            {
                _RegionManager.NavigateTo("MainConnectionView").In("ShellContent");
            }
            else
            {
                _RegionManager.NavigateTo("MainView").In("ShellContent").ThenTo("MainSystemContentView").In("MainSystemContent");
            }
        }
    }
}
