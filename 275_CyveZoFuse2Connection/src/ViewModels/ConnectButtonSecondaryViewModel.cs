/*
 * Drives a secondary connect button whose icon and title change when either ear's product is
 * legacy, which marks a potential upgrade. Initialize runs the base setup, registers strings,
 * computes the state and subscribes to host-load-completed so the state is recomputed once host
 * data arrives. Dispose unsubscribes before the base disposal. Products are read from the
 * session's active products, and host session information is used only when neither side has an
 * active product.
 */
using System;
using Prism.Events;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Automation.Connection;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;


namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class ConnectButtonSecondaryViewModel : ConnectButtonViewModel, IConnectButtonSecondaryViewModel
    {
        private readonly IFittingAPIHostHandler _HostHandler;
        private readonly IConfigMan _ConfigMan;

        /// <summary>
        /// Backing field for IsPotentialUpgrade, recomputed on Initialize and on each
        /// host-load-completed event.
        /// </summary>
        private bool _IsPotentialUpgrade;

        public bool IsPotentialUpgrade
        {
            get { return _IsPotentialUpgrade; }
            private set { SetProperty(ref _IsPotentialUpgrade, value); }
        }

        public ConnectButtonSecondaryViewModel(IStringServiceViewModel stringServiceViewModel,
            IBindableFactory bindableFactory,
            IFittingAPIConnectionHandler connectionHandler,
            IEventAggregator eventAggregator,
            ICyveZoLogger logger, 
            IFittingAPISessionPropertiesHandler sessionHandler, 
            IConnectionInvoker connectionInvoker,
            IComponentFactory componentFactory,
            IFittingAPIHostHandler hostHandler,  
            IConfigMan configMan,
            ISystemStateService systemStateService,
            ICyveZoDialogService cyvezoDialogService) 
            : base(stringServiceViewModel,
                   bindableFactory,
                   connectionHandler,
                   eventAggregator,
                   logger,
                   sessionHandler,
                   connectionInvoker,
                   componentFactory,
                   systemStateService, 
                   cyvezoDialogService)
        {
            _HostHandler = hostHandler;
            _ConfigMan = configMan;
        }

        public override void Initialize()
        {
            base.Initialize();

            // Strings must be registered before InitializePotentialUpgrade, because it resolves
            // the button title through GetString.
            AddStrings(typeof(RuntimeStrings));    
	        InitializePotentialUpgrade();

           // Subscribing after the first computation means host data that finishes loading later
           // triggers a recomputation of the button state.
           EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(OnHostLoadCompletedEvent);
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribing happens before base disposal, so no host-load event can update the
            // button while it is being torn down.
            EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(OnHostLoadCompletedEvent);
            base.Dispose(disposing);
        }

        private void OnHostLoadCompletedEvent(System.EventArgs obj)
        {
            InitializePotentialUpgrade();
        }

        private void InitializePotentialUpgrade()
        {
            IsPotentialUpgrade = CheckForPotentialUpgrade();

            if (IsPotentialUpgrade)
            {
                ConnectAction.Content.Thumbnail.Content = IconTypes.Bluetooth;
                ConnectAction.Content.Title.Text = GetString(RuntimeStrings.UpgradeConnect);
            }
            else
            {
                ConnectAction.Content.Title.Text = GetString(RuntimeStrings.ConnectToSmartFit);
            }
        }

        private bool CheckForPotentialUpgrade()
        {
            // Each side is null when it has no active product.
            var leftProduct = SessionHandler.LeftActiveProduct?.ProductStore;
            var rightProduct = SessionHandler.RightActiveProduct?.ProductStore;

            // Host session information is consulted only when both sides lack an active product.
            // Example: with a non-legacy left active product and no right product, the host is not
            // read and the result is false.
            if (rightProduct == null && leftProduct == null)
            {
                leftProduct = _HostHandler.LeftSessionInformation.Product;
                rightProduct = _HostHandler.RightSessionInformation.Product;
            }

            // Either ear being legacy is enough. With right null and left legacy, this check is
            // skipped and the final line returns true.
            if (rightProduct != null && rightProduct.IsLegacy)
            {
                return true;
            }

            return leftProduct != null && leftProduct.IsLegacy;
        }
        
        /// <summary>
        /// String ids for the two button titles, passed to GetString and registered through
        /// AddStrings in Initialize.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string ConnectToSmartFit = "10730";

            public const string UpgradeConnect = "10753";

        }
    }
}
