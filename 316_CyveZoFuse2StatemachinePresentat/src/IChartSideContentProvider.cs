/*
 * Extends the side content provider with settable left and right chart view models and a lookup of
 * the chart for one side.
 */
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public interface IChartSideContentProvider: ISideContentProvider
{
   IChartViewModel LeftChartViewModel { get; set; }
   IChartViewModel RightChartViewModel { get; set; }
   IChartViewModel GetSideChartViewModel(EarSide side);
}
