using Prism.Regions;
using Prism.Events;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    /// <summary>
    /// The top level view model that holds the navigation controls for the express fit layout.
    /// </summary>
    public sealed class ExpressFitTopLevelViewModel : ExpressFitViewModel
    {
        public ExpressFitTopLevelViewModel(IRegionManager regionManager,
                                           IEventAggregator eventAggregator,
                                           IStringServiceManager stringService,
                                           ISyneNia syneNia) :
            base(regionManager, eventAggregator, stringService, syneNia)
        {
        }
    }
}
