/*
 * Navigation view model for the components section; it passes its string, dialog and syneNia
 * services with the COMPONENTS navigation name to NavigationBaseViewModel. The IsInitialized flag
 * gates the base Initialize and Dispose calls, so each runs once per initialize-dispose cycle and
 * calls out of order fall through.
 */
using Prism.Commands;
using Prism.Regions;

using CyveZo.Fuse2.Sandbox.Common;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;

namespace CyveZo.Fuse2.Sandbox.ViewModels.Components
{
    public class ComponentsViewModel : NavigationBaseViewModel
    {
        #region constructors

        /// <summary>
        /// Chains with null for all three services, leaving only the navigation name set.
        /// </summary>
        public ComponentsViewModel() :
        this(null, null, null)
        {
        }

        public ComponentsViewModel(IStringServiceManager stringServiceManager, ICyveZoDialogService cyvezoDialogService, ISyneNia syneNia) :
            base(stringServiceManager, cyvezoDialogService, syneNia, SandboxNavigationNames.COMPONENTS)
        {
        }

        #endregion

        #region ICyveZoViewModel interface

        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();

                // Raised only after base.Initialize succeeds, so a throwing base leaves the view
                // model uninitialized and retryable.
                IsInitialized = true;
            }
        }

        public override void Dispose()
        {
            if (IsInitialized)
            {
                base.Dispose();

                IsInitialized = false;
            }
        }

        #endregion
    }
}
