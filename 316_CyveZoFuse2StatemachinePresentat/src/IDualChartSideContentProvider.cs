/*
 * Adds a lookup of the dual chart view model for one ear side to the audiogram chart side
 * provider.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public interface IDualChartSideContentProvider : IAudiogramChartSideContentProvider
{
   IDualChartViewModel GetDualChartViewModel(EarSide side);
}
