/*
 * Adds to the chart and instrument content provider a lookup of the audiogram chart view model for
 * one ear side.
 */
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
   public interface IAudiogramChartAndInstrumentContentProvider : IChartAndInstrumentContentProvider
   {
      IAudiogramChartViewModel GetAudiogramChartViewModel(EarSide side);
   }
}
