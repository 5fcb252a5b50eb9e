/*
 * Declares the operations that put curves onto chart view models: audiogram and instrument
 * audiogram curves, target and MSG curves on gain charts, and fitting ranges from a device
 * calibration. It also builds chart names combined with the audiogram date and time. Both
 * initialization methods take the right view model before the left one.
 */
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public interface IChartDataProvider
    {
        /// <summary>
        /// The methods ending in 2 take a dual chart view model, and the plain ones take a single
        /// chart.
        /// </summary>
        Task AddAudiogramCurves2ForSide(IDualChartViewModel dualAudiogramChartViewModel);
        Task AddAudiogramCurvesForSide(IChartViewModel chartViewModel);
        Task AddInstrumentAudiogramCurves2ForSide(IDualChartViewModel dualAudiogramChartViewModel);
        Task AddInstrumentAudiogramCurvesForSide(IChartViewModel chartViewModel);
        void AddTargetCurve(IMSGChartViewModel chartViewModel, InputLevel inputLevel);
        bool CheckIfIsValidSessionAudiogram(EarSide side);
        /// <summary>
        /// The two include flags choose which side's name is combined, and the names are passed
        /// right first.
        /// </summary>
        ObjectName CombineObjectNameWithAudiogramDateTime(bool includeRight, bool includeLeft, ObjectName rightEarObjectName, ObjectName leftEarObjectName);
        ObjectName CombineObjectNameWithInstrumentAudiogramDateTime(bool includeRight, bool includeLeft, ObjectName rightEarObjectName, ObjectName leftEarObjectName);
        void InitializeChartViewModel(IChartViewModel rightChartViewModel, IChartViewModel leftChartViewModel);
        void InitializeMsgChartViewModel(IMSGChartViewModel rightGainChartViewModel, IMSGChartViewModel leftGainChartViewModel);
        void RemoveTargetCurve(IMSGChartViewModel chartViewModel, InputLevel inputLevel);
        void UpdateFittingRanges(IAudiogramChartViewModel conventionalAudiogramChartViewModel, IDeviceCalibration deviceCalibration);
        void UpdateMsgCurves(IMSGChartViewModel gainChartViewModel);
        /// <summary>
        /// Because targetCurvesOptions defaults to null, callers may omit it; the dictionary holds
        /// one flag for each input level.
        /// </summary>
        void UpdateTargetCurves(IMSGChartViewModel gainChartViewModel, Dictionary<InputLevel, bool> targetCurvesOptions = null);
        Task UpdateAudiogramCurvesForAudiogram(IChartViewModel chartViewModel, IAudiogram audiogram);
    }
}
