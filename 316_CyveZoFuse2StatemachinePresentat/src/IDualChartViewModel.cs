using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

/// <summary>
/// The audiogram chart a state shows with both ears on one chart.
/// </summary>
public interface IDualChartViewModel : IDualAudiogramChartViewModel
{
}
