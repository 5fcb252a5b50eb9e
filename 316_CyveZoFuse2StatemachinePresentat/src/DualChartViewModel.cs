/*
 * Dual audiogram chart view model that shows both ears, set once the base constructor has run.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public class DualChartViewModel : DualAudiogramChartViewModel, IDualChartViewModel
{
    public DualChartViewModel(IStringServiceManager stringServiceManager)
       : base(stringServiceManager)
    {
        Side = XPlatform.Common.EarSide.Both;
    }
}
