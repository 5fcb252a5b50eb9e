/*
 * Starts a simulation run. On initialization it sets the main window title when running in the
 * launch pad. On activation it shows the connection view unless a legacy product is requested,
 * then performs the active transition. The transitions send the run to a legacy simulation when
 * either requested product is legacy, straight to completion when the requested products match the
 * session's active products, and otherwise to pre-fitting. Requested products are read from the
 * context parameters LeftProduct and RightProduct, and the session handler supplies the active
 * products to compare against.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse3.Configuration.Interfaces;
using System.Windows;
using System.Windows.Threading;

namespace CyveZo.Fuse2.Simulation.States
{
    [Milestone(0)]
    public class InitiateSimulationSuperState : FuseState<ISimulationContext>
    {
        /// <summary>
        /// Dependencies are assigned once in the constructor. The session handler feeds the product
        /// comparison, while the system state service and configuration drive the window title.
        /// </summary>
        private IRegionManager _RegionManager;
        private IFittingAPISessionPropertiesHandler _SessionHandler;
        private ICyveZoWindow _CyveZoWindow;
        private IConfigMan _ConfigMan;

        private ISystemStateService _SystemStateService;

        public InitiateSimulationSuperState(
            ISimulationContext context,
            ICyveZoLogger logger,
            IRegionManager regionManager,
            IFittingAPISessionPropertiesHandler sessionHandler,
            ICyveZoWindow cyvezoWindow,
            IConfigMan configMan,
            ISystemStateService systemStateService
        ) : base(context, logger)
        {
            _RegionManager = regionManager;
            _SessionHandler = sessionHandler;
            _CyveZoWindow = cyvezoWindow;
            _ConfigMan = configMan;
            _SystemStateService = systemStateService;
        }

        public override async Task Initialize()
        {
            // Base initialization completes before the title is set. Because of
            // ConfigureAwait(false), the title code may resume off the UI thread, which is why it
            // goes through the dispatcher.
            await base.Initialize().ConfigureAwait(false);
            await SetMainWindowTitle().ConfigureAwait(false);
        }

        /// <summary>
        /// The catch-all Transition.Always entry carries the highest number, 3, after the legacy
        /// check and the same-products check.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions() => new SortedSet<Transition> {
           new Transition( 1 ) {
               Condition = IsLegacySimulationRequested,
              State = typeof(LegacySimulationState),
              TrailLog = "Begin Simulation"
          },
          new Transition( 2 ) {
             Condition = IsProductsSameAsSessionProducts,
             State = typeof(SimulationCompletedState),
             TrailLog = "Same Products as session"
          },
          new Transition( 3 ) {
                Condition = Transition.Always,
                State = typeof(PreFittingSuperState),
                TrailLog = "Begin Simulation"
          }
        };

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);

            // Navigation to the connection view happens only for non-legacy runs, and before the
            // transition is performed.
            if (IsLegacySimulationRequested() == false)
                _RegionManager.NavigateTo("MainConnectionView").In("ShellContent");

            await PerformCurrentActiveTransition().ConfigureAwait(false);
        }

        private bool IsLegacySimulationRequested()
        {
            IProduct leftProduct = Context.Parameters["LeftProduct"]?.GetValueAs<IProduct>();
            IProduct rightProduct = Context.Parameters["RightProduct"]?.GetValueAs<IProduct>();
            return IsAnyProductLegacy(leftProduct, rightProduct);    
        }

        /// <summary>
        /// Null entries are skipped, so a missing side never counts as legacy. With both sides null
        /// the result is false.
        /// </summary>
        private bool IsAnyProductLegacy(params IProduct[] products) => 
            products.Any(x => x is not null && x.IsLegacy);

        private bool IsProductsSameAsSessionProducts()
        {
            IProduct leftProduct = Context.Parameters["LeftProduct"]?.GetValueAs<IProduct>();
            IProduct rightProduct = Context.Parameters["RightProduct"]?.GetValueAs<IProduct>();
            bool areProductsSame = false;

            // Both sides are compared when the session is binaural or both products are requested.
            // AreSameProducts returns false for a null, so a binaural session with only
            // LeftProduct set yields false: left matches (true) && right null (false) = false.
            if (_SessionHandler.IsBinaural || (leftProduct != null && rightProduct != null))
            {
                areProductsSame = AreSameProducts(leftProduct, _SessionHandler?.LeftActiveProduct?.ProductStore) &&
                                                AreSameProducts(rightProduct, _SessionHandler?.RightActiveProduct?.ProductStore);
            }                                              
            else if (leftProduct != null)
            {
                // With a monaural session and one requested product, only that side is checked
                // against the matching active product. With neither requested, the result stays
                // false.
                areProductsSame = AreSameProducts(leftProduct, _SessionHandler?.LeftActiveProduct?.ProductStore);
            }                             
            else if (rightProduct != null)
            {
                areProductsSame = AreSameProducts(rightProduct, _SessionHandler?.RightActiveProduct?.ProductStore);
            }
                

            return areProductsSame;
        }

        private bool AreSameProducts(IProduct firstProduct, IProduct secondProduct)
        {
            bool areSameProducts = false;
            // A null on either side counts as different, so a missing active product in the
            // session forces the comparison to false.
            if (firstProduct != null && secondProduct != null)
            {
                areSameProducts = (firstProduct.ProductID == secondProduct.ProductID)
                && (firstProduct.CustomerCode == secondProduct.CustomerCode)
                && (firstProduct.CurrentDeviceConfig == secondProduct.CurrentDeviceConfig);
            }

            return areSameProducts;
        }

        private async Task SetMainWindowTitle()
        {
            // The title is set only in the launch pad; elsewhere the method completes without
            // touching the window.
            if (_SystemStateService.IsInLaunchPad)
            {
                //To make sure fuse window launch in launchpad has the product display name
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // InvokeAsync at Background priority runs this assignment on the UI thread.
                    // The title text comes from the DisplayNameFull application preference.
                    _CyveZoWindow.WindowTitle = new XPlatform.Common.ObjectName(-1L, _ConfigMan.GetApplicationPreference("DisplayNameFull"));
                }, DispatcherPriority.Background);
            }
        }
    }
}
