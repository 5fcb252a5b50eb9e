using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

/// <summary>
/// Chart view models and instrument view models for each ear in one side content.
/// </summary>
public interface IChartAndInstrumentContentProvider : IInstrumentSideContentProvider, IAudiogramCurvesProvider
{
   IChartViewModel LeftChartViewModel { get; set; }
   IChartViewModel RightChartViewModel { get; set; }
   IChartViewModel GetSideChartViewModel(EarSide side);
}
