/*
 * Audiogram chart view model that the module maps to the UICommon audiogram chart interface.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public class StateMachineAudiogramChartViewModel : AudiogramChartViewModel
{
    public StateMachineAudiogramChartViewModel(IStringServiceManager stringServiceManager)
        : base(stringServiceManager)
    {
    }
}
