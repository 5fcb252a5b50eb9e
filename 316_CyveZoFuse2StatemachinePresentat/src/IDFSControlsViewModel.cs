/*
 * Declares a lazily initializable, disposable controls view model. It tracks which side needs
 * calibration, whether each side has calibration data and whether interaction is allowed. It is
 * given the MSG chart side content provider it works with and can be reinitialized asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public interface IDFSControlsViewModel : IBaseViewModel, System.IDisposable, ILazyInitializable
{
   EarSide CurrentCalibrationSide { get; }

   void SetCalibrationRequiredSide(EarSide side);

   /// <summary>
   /// Takes left before right, which is the reverse of the chart data provider's initializers.
   /// </summary>
   void SetHasCalibrationData(bool hasLeftCalibrationData, bool hasRightCalibrationData);

   void HandleControlsAccess(bool allowInteraction);

   void SetSideContentProvider(IMSGChartSideContentProvider sideContentProvider);

   Task Reinitialize();

   /// <summary>
   /// Gets the current options for showing the target curves
   /// </summary>
   Dictionary<InputLevel, bool> TargetCurvesOptions { get; set; }
}
