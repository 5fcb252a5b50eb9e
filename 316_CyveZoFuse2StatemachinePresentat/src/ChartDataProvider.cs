/*
 * Feeds chart view models with audiogram, instrument-audiogram, MSG and target curves, and builds
 * labels that pair ear names with audiogram creation times. All data comes from the two handlers
 * injected in the constructor, and the class keeps no other state. The curve-loading methods read
 * the curve list on the calling thread and copy it inside Task.Run. They then resume on the
 * captured context with ConfigureAwait(true) before handing the copy to the view model.
 * Target-curve methods read display targets from the program with index 1 of the active product
 * for the chart's side.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public class ChartDataProvider : IChartDataProvider
    {
        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;
        private readonly IFittingAPIDfsCalibrationHandler _DfsCalibrationHandler;

        public ChartDataProvider(IFittingAPISessionPropertiesHandler sessionPropertiesHandler, IFittingAPIDfsCalibrationHandler dfsCalibrationHandler)
        {
            // Both handlers must be non-null, so later members can dereference them without
            // checks.
            ArgumentValidator.VerifyParamsNonNull(sessionPropertiesHandler, dfsCalibrationHandler);

            _SessionPropertiesHandler = sessionPropertiesHandler;
            _DfsCalibrationHandler = dfsCalibrationHandler;
        }

        /// <summary>
        /// Any side other than Left or Right, such as Both or None, yields DateTime.MinValue, which
        /// the label builders treat as "no date to show".
        /// </summary>
        private DateTime GetAudiogramDateTime(EarSide side)
        {
            return side switch
            {
                EarSide.Left => _SessionPropertiesHandler.LeftAudiogram.GetLocalCreationDateTime(),
                EarSide.Right => _SessionPropertiesHandler.RightAudiogram.GetLocalCreationDateTime(),
                _ => DateTime.MinValue
            };
        }

        /// <summary>
        /// Unlike GetAudiogramDateTime, the side goes straight to the device info space lookup,
        /// with no MinValue fallback for Both or None.
        /// </summary>
        private DateTime GetInstrumentAudiogramDateTime(EarSide side)
        {
            return _SessionPropertiesHandler.GetDeviceInfoSpaceAudiogram(side).GetLocalCreationDateTime();
        }

        /// <summary>
        /// Builds up to two lines, right ear first and then left, each as "name date". A side whose
        /// audiogram date is DateTime.MinValue is skipped. For example, if both flags are true and
        /// only the right date is set, the result is the single right line. If neither side
        /// contributes, the name text is an empty string.
        /// </summary>
        public ObjectName CombineObjectNameWithAudiogramDateTime(bool includeRight, bool includeLeft, ObjectName rightEarObjectName, ObjectName leftEarObjectName)
        {
            var output = new StringBuilder();

            if (includeRight)
            {
                var rauddt = GetAudiogramDateTime(EarSide.Right);
                if (rauddt != DateTime.MinValue)
                {
                    // A null ObjectName contributes an empty name, leaving only the date. The date
                    // uses DateTime.ToString() and so follows the current culture's default
                    // format.
                    output.AppendLine($"{rightEarObjectName?.StringValue} {rauddt.ToString()}");
                }
            }

            if (includeLeft)
            {
                var rauddt = GetAudiogramDateTime(EarSide.Left);
                if (rauddt != DateTime.MinValue)
                {
                    output.AppendLine($"{leftEarObjectName?.StringValue} {rauddt.ToString()}");
                }
            }

            // Trim removes the trailing line break that AppendLine leaves after the last entry.
            return new ObjectName(-1, output.ToString().Trim());
        }
        /// <summary>
        /// Same label layout as CombineObjectNameWithAudiogramDateTime, but the dates come from the
        /// instrument's stored audiogram for each side.
        /// </summary>
        public ObjectName CombineObjectNameWithInstrumentAudiogramDateTime(bool includeRight, bool includeLeft, ObjectName rightEarObjectName, ObjectName leftEarObjectName)
        {
            var output = new StringBuilder();

            if (includeRight)
            {
                var rauddt = GetInstrumentAudiogramDateTime(EarSide.Right);
                if (rauddt != DateTime.MinValue)
                {
                    output.AppendLine($"{rightEarObjectName?.StringValue} {rauddt.ToString()}");
                }
            }

            if (includeLeft)
            {
                var rauddt = GetInstrumentAudiogramDateTime(EarSide.Left);
                if (rauddt != DateTime.MinValue)
                {
                    output.AppendLine($"{leftEarObjectName?.StringValue} {rauddt.ToString()}");
                }
            }

            return new ObjectName(-1, output.ToString().Trim());
        }

        /// <summary>
        /// Both is valid only when the right and the left audiogram are each valid. None, or any
        /// other value, stays false.
        /// </summary>
        public bool CheckIfIsValidSessionAudiogram(EarSide side)
        {
            bool valid = false;

            if (side == EarSide.Both)
            {
                valid = CheckIfIsValidSessionAudiogram(EarSide.Right);
                // The &= form still evaluates the left side when the right side is already
                // invalid.
                valid &= CheckIfIsValidSessionAudiogram(EarSide.Left);
            }
            else if (side != EarSide.None)
            {
                IAudiogram? audiogram = null;
                if(side == EarSide.Right)
                {
                    audiogram = _SessionPropertiesHandler.RightAudiogram;
                }
                else if(side == EarSide.Left)
                {
                    audiogram = _SessionPropertiesHandler.LeftAudiogram;
                }

                // A single side counts as valid when its audiogram exists and has either
                // conventional data or in-situ curves.
                valid = audiogram is not null && (audiogram.HasConventionalData() || audiogram.UsingInSituCurves);
            }

            return valid;
        }

        /// <summary>
        /// This method add the audiogram curves for the side specified if exist curves.
        /// </summary>
        /// <param name="dualAudiogramChartViewModel">The view where set the curves.</param>
        /// <returns>The task.</returns>
        public async Task AddAudiogramCurves2ForSide(IDualChartViewModel dualAudiogramChartViewModel)
        {
            // The curve list is fetched on the caller's thread, and only the copy is done in
            // Task.Run.
            var curveList = _SessionPropertiesHandler.GetAudiogramCurvesForSide(dualAudiogramChartViewModel.Side);
            ObservableCollection<ICurve>? curves = await Task.Run<ObservableCollection<ICurve>?>(() =>
            {
                if (curveList?.Count > 0)
                {
                    // A null or empty list yields a new empty collection instead of null. A
                    // non-empty list is copied and then cloned, and the result is cast with "as",
                    // so a clone of another type arrives as null.
                    return new ObservableCollection<ICurve>(curveList).Clone() as ObservableCollection<ICurve>;
                }

                return new ObservableCollection<ICurve>();
            }).ConfigureAwait(true);
            // Fills the second curve set of the dual chart, where AddAudiogramCurvesForSide uses
            // UpdateCurves.
            dualAudiogramChartViewModel?.UpdateCurves2(curves);
        }

        /// <summary>
        /// This method add the audiogram curves for the side specified if exist curves.
        /// </summary>
        /// <param name="chartViewModel">The view where set the curves.</param>
        /// <returns>The task.</returns>
        public async Task AddAudiogramCurvesForSide(IChartViewModel chartViewModel)
        {
            // Same copy pattern as AddAudiogramCurves2ForSide, but it fills the primary curve set
            // of a single chart.
            var curveList = _SessionPropertiesHandler.GetAudiogramCurvesForSide(chartViewModel.Side);
            ObservableCollection<ICurve>? curves = await Task.Run<ObservableCollection<ICurve>?>(() =>
            {
                if (curveList?.Count > 0)
                {
                    return new ObservableCollection<ICurve>(curveList).Clone() as ObservableCollection<ICurve>;
                }

                return new ObservableCollection<ICurve>();
            }).ConfigureAwait(true);
            chartViewModel?.UpdateCurves(curves);
        }
        /// <summary>
        /// This method add the instrument audiogram curves for the side specified if exist curves.
        /// </summary>
        /// <param name="dualAudiogramChartViewModel">The view where set the curves.</param>
        /// <returns>The task.</returns>
        public async Task AddInstrumentAudiogramCurves2ForSide(IDualChartViewModel dualAudiogramChartViewModel)
        {
            // Same copy pattern, using the instrument's audiogram curves for the chart's side.
            var curveList = _SessionPropertiesHandler.GetInstrumentAudiogramCurvesForSide(dualAudiogramChartViewModel.Side);
            ObservableCollection<ICurve>? curves = await Task.Run<ObservableCollection<ICurve>?>(() =>
            {
                if (curveList?.Count > 0)
                {
                    return new ObservableCollection<ICurve>(curveList).Clone() as ObservableCollection<ICurve>;
                }

                return new ObservableCollection<ICurve>();
            }).ConfigureAwait(true);
            dualAudiogramChartViewModel?.UpdateCurves2(curves);
        }

        /// <summary>
        /// This method add the instrument audiogram curves for the side specified if exist curves.
        /// </summary>
        /// <param name="chartViewModel">The view where set the curves.</param>
        /// <returns>The task.</returns>
        public async Task AddInstrumentAudiogramCurvesForSide(IChartViewModel chartViewModel)
        {
            // Instrument audiogram curves for the primary curve set of a single chart.
            var curveList = _SessionPropertiesHandler.GetInstrumentAudiogramCurvesForSide(chartViewModel.Side);
            ObservableCollection<ICurve>? curves = await Task.Run<ObservableCollection<ICurve>?>(() =>
            {
                if (curveList?.Count > 0)
                {
                    return new ObservableCollection<ICurve>(curveList).Clone() as ObservableCollection<ICurve>;
                }

                return new ObservableCollection<ICurve>();
            }).ConfigureAwait(true);
            chartViewModel?.UpdateCurves(curves);
        }

        /// <summary>
        /// This method initialize the chart view models with required extra data.
        /// </summary>
        /// <param name="rightChartViewModel">The right side chart view model.</param>
        /// <param name="leftChartViewModel">The left side chart view model.</param>
        public void InitializeChartViewModel(IChartViewModel rightChartViewModel, IChartViewModel leftChartViewModel)
        {
            if (rightChartViewModel is not null && leftChartViewModel is not null)
            {
                // Both charts get the same flag, and it falls back to false when the handler or
                // the market value is null. Nothing changes unless both view models are given.
                leftChartViewModel.IsNordic = rightChartViewModel.IsNordic = _SessionPropertiesHandler?.IsNordicMarket ?? false;
            }
        }

        public void InitializeMsgChartViewModel(IMSGChartViewModel rightGainChartViewModel, IMSGChartViewModel leftGainChartViewModel)
        {
            if (rightGainChartViewModel != null && leftGainChartViewModel != null)
            {
                // MSG visibility is switched on for both charts together, and only when both
                // exist.
                rightGainChartViewModel.IsMSGVisible = leftGainChartViewModel.IsMSGVisible = true;
            }
        }

        public void UpdateFittingRanges(IAudiogramChartViewModel conventionalAudiogramChartViewModel, IDeviceCalibration deviceCalibration)
        {
            // The product is null when the side has no active product or its store is not a
            // Product. A calibration that is not a DeviceCalibration is passed on as null.
            var product = _SessionPropertiesHandler.GetActiveProduct(conventionalAudiogramChartViewModel.Side)?.ProductStore as Product;

            if (conventionalAudiogramChartViewModel != null)
            {
                conventionalAudiogramChartViewModel.UpdateClosedFittingRange(_SessionPropertiesHandler.GetFittingRangeValues(product, deviceCalibration as DeviceCalibration));
            }
        }

        public void UpdateMsgCurves(IMSGChartViewModel gainChartViewModel, EarSide side)
        {
            // This overload takes the side explicitly and forwards whatever GetMsgCurve returns,
            // including null.
            gainChartViewModel?.UpdateCurve(_DfsCalibrationHandler.GetMsgCurve(side));
        }

        public void UpdateMsgCurves(IMSGChartViewModel gainChartViewModel)
        {
            // This overload uses the chart's own side and shows only a DomainCurve result. Any
            // other result, including null, clears the chart's curves.
            if (_DfsCalibrationHandler.GetMsgCurve(gainChartViewModel.Side) is DomainCurve curve)
            {
                gainChartViewModel?.UpdateCurve(curve);
            }
            else
            {
                gainChartViewModel?.ClearCurves();
            }
        }

        /// <summary>
        /// This method update the target curves for the gain chart
        /// </summary>
        /// <param name="gainChartViewModel">The gain chart view model</param>
        /// <param name="targetCurvesOptions">The dictionary with the target curves options. If null all target curves is showing.</param>
        public void UpdateTargetCurves(IMSGChartViewModel gainChartViewModel, Dictionary<InputLevel, bool>? targetCurvesOptions = null)
        {
            if (gainChartViewModel != null)
            {
                var activeProduct = _SessionPropertiesHandler.GetActiveProduct(gainChartViewModel.Side);
                // Only the program with ProgramIndex 1 is used, and it must be a Program, or no
                // targets are shown.
                var program = activeProduct?.AllPrograms?.FirstOrDefault(p => p.ProgramIndex == 1) as Program;

                if (program?.DisplayTargets != null)
                {
                    // The curves are taken from a clone, not from the program's own DisplayTargets
                    // collection.
                    var displayTargets = program.DisplayTargets.Clone() as CurveCollection;

                    // When options are null, every level is shown. When a dictionary is passed,
                    // the Dictionary indexer throws KeyNotFoundException for any level it lacks.
                    if (targetCurvesOptions?[InputLevel.Loud] ?? true)
                    {
                        gainChartViewModel.UpdateCurve(displayTargets!.GetCurveByInputLevel(InputLevel.Loud));
                    }

                    // The Medium curve is offered only for the two PowerBands configurations
                    // checked in IsMediumBandAvailable. Curves are added in the order Loud,
                    // Medium, Soft.
                    if (IsMediumBandAvailable())
                    {                        
                        if (targetCurvesOptions?[InputLevel.Medium] ?? true)
                        {
                            gainChartViewModel.UpdateCurve(displayTargets!.GetCurveByInputLevel(InputLevel.Medium));
                        }
                    }

                    if (targetCurvesOptions?[InputLevel.Soft] ?? true)
                    {
                        gainChartViewModel.UpdateCurve(displayTargets!.GetCurveByInputLevel(InputLevel.Soft));
                    }
                }
            }
        }

        /// <summary>
        /// This method add a specific target curve for the gain chart
        /// </summary>
        /// <param name="chartViewModel">The gain chart view model</param>
        /// <param name="inputLevel">The input level curve to Add</param>
        public void AddTargetCurve(IMSGChartViewModel chartViewModel, InputLevel inputLevel)
        {
            if (chartViewModel != null)
            {
                var activeProduct = _SessionPropertiesHandler.GetActiveProduct(chartViewModel.Side);
                // Same program index 1 as UpdateTargetCurves, but without the Program cast, so any
                // program type with display targets works.
                var fallingProgram = activeProduct?.AllPrograms?.FirstOrDefault(p => p.ProgramIndex == 1);

                if (fallingProgram?.DisplayTargets != null)
                {
                    var displayTargets = fallingProgram.DisplayTargets.Clone() as CurveCollection;
                    chartViewModel.UpdateCurve(displayTargets!.GetCurveByInputLevel(inputLevel));
                }
            }
        }

        /// <summary>
        /// This method update the audiogram curves in the given Chart View Model for the specified audiogram. 
        /// </summary>
        /// <param name="chartViewModel">The Chart View Model.</param>
        /// <param name="audiogram">The audiogram data related to the Chart View Model</param>
        /// <returns>The task.</returns>
        public async Task UpdateAudiogramCurvesForAudiogram(IChartViewModel chartViewModel, IAudiogram audiogram)
        {
            // Same copy pattern as the side-based loaders, but the curves come from the given
            // audiogram instead of the chart's side.
            var curveList = _SessionPropertiesHandler.GetAudiogramCurvesForAudiogram(audiogram);
            ObservableCollection<ICurve>? curves = await Task.Run<ObservableCollection<ICurve>?>(() =>
            {
                if (curveList?.Count > 0)
                {
                    return new ObservableCollection<ICurve>(curveList).Clone() as ObservableCollection<ICurve>;
                }

                return new ObservableCollection<ICurve>();
            }).ConfigureAwait(true);
            chartViewModel?.UpdateCurves(curves);
        }

        /// <summary>
        /// This method remove a specific target curve for the gain chart
        /// </summary>
        /// <param name="chartViewModel">The gain chart view model</param>
        /// <param name="inputLevel">The input level curve to remove</param>
        public void RemoveTargetCurve(IMSGChartViewModel chartViewModel, InputLevel inputLevel)
        {
            // Clears only the target curve of this input level and leaves other curves on the
            // chart.
            chartViewModel?.ClearCurve(CurveType.Target, inputLevel);
        }

        /// <summary>
        /// True for exactly two PowerBands values: the three-band configuration and the single-band
        /// one named in the code.
        /// </summary>
        private bool IsMediumBandAvailable() => 
            _SessionPropertiesHandler.CurrentCurveConfiguration is PowerBands.ThreePowerBands_506580 or PowerBands.OnePowerBand_65;
    }
}
