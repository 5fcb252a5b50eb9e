using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

/// <summary>
/// The gain chart a state shows per ear with its y axis fixed for the MSG view.
/// </summary>
public interface IMSGChartViewModel : IGainChartViewModel
{
}
