/*
 * Navigation view model for the charts section, handing its three services and the CHARTS
 * navigation name to NavigationBaseViewModel. The parameterless constructor chains to the main one
 * with null for every service. Initialize and Dispose wrap the base calls in an IsInitialized
 * check, so they alternate: a repeated call of either is ignored.
 */
using Prism.Commands;
using Prism.Regions;

using CyveZo.Fuse2.Sandbox.Common;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;

namespace CyveZo.Fuse2.Sandbox.ViewModels.Charts
{
    public class ChartsViewModel : NavigationBaseViewModel
    {
        #region constructors

        /// <summary>
        /// Every service reaches the base as null on this path; only the navigation name is still
        /// set.
        /// </summary>
        public ChartsViewModel() :
        this(null, null, null)
        {
        }

        public ChartsViewModel(IStringServiceManager stringServiceManager, ICyveZoDialogService cyvezoDialogService, ISyneNia syneNia) :
            base(stringServiceManager, cyvezoDialogService, syneNia, 
                SandboxNavigationNames.CHARTS)
        {
        }

        #endregion

        #region ICyveZoViewModel interface

        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();

                IsInitialized = true;
            }
        }

        public override void Dispose()
        {
            if (IsInitialized)
            {
                base.Dispose();

                // Cleared after base.Dispose, so a later Initialize runs base.Initialize again
                // rather than being skipped.
                IsInitialized = false;
            }
        }

        #endregion
    }
}
