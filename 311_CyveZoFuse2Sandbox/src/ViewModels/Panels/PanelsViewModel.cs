/*
 * A navigation view model for panels that owns a MaterialGridViewModel and exposes it as its
 * region context. Initialize creates and initializes a new grid model each time it runs from the
 * uninitialized state, and Dispose disposes that model. Both steps are guarded by IsInitialized.
 */
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;

namespace CyveZo.Fuse2.Sandbox.ViewModels.Panels
{
    public class PanelsViewModel : NavigationBaseViewModel, IRegionContextAware<MaterialGridViewModel>
    {
        #region Variables

        private MaterialGridViewModel _RegionContext;

        #endregion

        #region Properties

        public MaterialGridViewModel RegionContext
        {
            get { return _RegionContext; }
            set { SetProperty(ref _RegionContext, value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Passes null for every service argument.
        /// </summary>
        public PanelsViewModel() : this(null, null, null)
        {

        }

        public PanelsViewModel(IStringServiceManager stringServiceManager, ICyveZoDialogService cyvezoDialogService, ISyneNia syneNia) : base(stringServiceManager, cyvezoDialogService, syneNia, "Panels")
        {

        }

        #endregion

        #region Initialize & Dispose

        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();

                // A fresh grid replaces any earlier one, so re-initializing after Dispose does not
                // reuse the disposed instance.
                RegionContext = new MaterialGridViewModel();

                RegionContext.Initialize();

                IsInitialized = true;
            }
        }

        public override void Dispose()
        {
            if (IsInitialized)
            {
                base.Dispose();

                // The property is not cleared, so it still points at the disposed grid until the
                // next Initialize replaces it.
                RegionContext?.Dispose();

                IsInitialized = false;
            }
        }

        #endregion
    }
}
