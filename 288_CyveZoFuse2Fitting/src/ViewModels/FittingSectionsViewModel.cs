/*
 * Keeps one FittingContext shared through the "MainSystemContent" region and decides whether the
 * left and right controls are linked. The constructor reuses the region's context, or creates one
 * and stores it there, so each view model built against that region sees the same instance.
 * Initialize must run after construction. It compares the current program's compression mode on
 * each ear and writes the result to IsUILinked.
 */
namespace CyveZo.Fuse2.Fitting.ViewModels
{
    using global::Prism.Regions;
    using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
    using CyveZo.Fuse2.FittingInfrastructure.Models;
    using CyveZo.Fuse2.StringService.Interfaces;
    using CyveZo.Fuse2.UICommon;
    using CyveZo.Fuse3.Dialogs.Interfaces;
    using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
    using CyveZo.XPlatform.Common;

    public class FittingSectionsViewModel : BaseViewModel
    {
        private IFittingAPISessionPropertiesHandler _SessionHandler;
        private IRegionManager _RegionManager;
        private IFittingAPIGainHandler _FittingGainHandler;
        private FittingContext _FittingContext;

        public FittingContext FittingContext
        {
            get
            {
                return _FittingContext;
            }

            set
            {
                SetProperty(ref _FittingContext, value);
            }
        }

        public FittingSectionsViewModel(IFittingAPISessionPropertiesHandler sessionHandler, IRegionManager regionManager
            , IFittingAPIGainHandler fittingGainHandler)
            : base(null, null)
        {
            _SessionHandler = sessionHandler;
            _RegionManager = regionManager;
            _FittingGainHandler = fittingGainHandler;

            // Without that region, a local FittingContext is used so Initialize can still set
            // IsUILinked.
            if (_RegionManager.Regions.ContainsRegionWithName("MainSystemContent"))
            {
                FittingContext = _RegionManager.Regions["MainSystemContent"].Context as FittingContext;

                // This branch is also taken when the region holds a context of another type,
                // because the as cast then yields null. The new instance is written back so later
                // lookups find it.
                if (FittingContext == null)
                {
                    FittingContext = new FittingContext();
                    _RegionManager.Regions["MainSystemContent"].Context = FittingContext;
                }
            }
            else
            {
                FittingContext = new FittingContext();
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            // Starts unlinked, so any active side other than Both leaves IsUILinked false.
            var state = false;

            if (_SessionHandler.GetActiveProductSide() == EarSide.Both)
            {
                var left = _FittingGainHandler.GetCurrentProgramCompressionMode(EarSide.Left);
                var right = _FittingGainHandler.GetCurrentProgramCompressionMode(EarSide.Right);
                // Linked only when both ears report equal modes. For example, Left and Right
                // returning the same mode gives true, and differing modes give false.
                state = left == right;
            }

            FittingContext.IsUILinked = state;
        }
    }
}
