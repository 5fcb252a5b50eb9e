/*
 * Declares two audiogram chart contracts per ear side. The curves provider holds settable per-side
 * predicates that decide whether audiogram, instrument audiogram and fitting range curves are
 * added, and updates fitting ranges from a calibration. The side provider adds per-side chart
 * lookup and an asynchronous curve update for a given audiogram.
 */
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System.Threading.Tasks;
using System;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public interface IAudiogramChartSideContentProvider : IChartSideContentProvider, IAudiogramCurvesProvider
{
    IAudiogramChartViewModel GetAudiogramChartViewModel(EarSide side);
    Task UpdateAudiogramCurvesForChart(IChartViewModel chartViewModel, IAudiogram audiogram);
}

public interface IAudiogramCurvesProvider
{
    Func<EarSide,bool> ShouldAddAudiogramCurvesForSide { get; set; }
    Func<EarSide,bool> ShouldAddInstrumentAudiogramCurvesForSide { get; set; }
    Func<EarSide, bool> ShouldAddFittingRangesForSide { get; set; }
    void UpdateFittingRangesForSide(EarSide side, IDeviceCalibration deviceCalibration);
}
