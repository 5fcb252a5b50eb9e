/*
 * Chart view model that adds no members to its base class.
 */
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public class StateMachineChartViewModel : ChartViewModel
{
}
