/*
 * Builds the shared FittingContext for the advanced features sections and sets its IsUILinked flag
 * when Initialize runs. The constructor reuses a context already attached to the
 * "MainSystemContent" region, or creates one. Initialize marks the UI as linked only when both
 * sides are active and the left and right current programs report the same compression mode.
 */
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UICommon;
using Prism.Regions;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;


namespace CyveZo.Fuse2.AdvancedFeatures.ViewModels
{
    public class AdvancedFeaturesSectionsViewModel : BaseViewModel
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

        public AdvancedFeaturesSectionsViewModel(IFittingAPISessionPropertiesHandler sessionHandler, IRegionManager regionManager, IFittingAPIGainHandler fittingGainHandler) : base(null, null)
        {
            _SessionHandler = sessionHandler;
            _RegionManager = regionManager;
            _FittingGainHandler = fittingGainHandler;
            // The context is stored on the "MainSystemContent" region so other view models reading
            // that region share one instance; if the region is absent, a local one is used.
            if (_RegionManager.Regions.ContainsRegionWithName("MainSystemContent"))
            {
                FittingContext = _RegionManager.Regions["MainSystemContent"].Context as FittingContext;
                // The `as` cast yields null when the region has no Context or holds one of another
                // type. A new context is then created and attached to the region, so later readers
                // of the region get this instance.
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
            // IsUILinked is recomputed on every Initialize instead of keeping an earlier value.
            // With Left or Right as the only active side it is always false. With Both, equal
            // modes on the two sides give true and different modes give false.
            bool isUILinked = false;
            if (_SessionHandler.GetActiveProductSide() == EarSide.Both)
            {
                var isLeftSameWithRight = _FittingGainHandler.GetCurrentProgramCompressionMode(EarSide.Left) ==
                         _FittingGainHandler.GetCurrentProgramCompressionMode(EarSide.Right);
                isUILinked = isLeftSameWithRight;
            }
            FittingContext.IsUILinked = isUILinked;
        }
    }
}
