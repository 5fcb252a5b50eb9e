/*
 * Extends the side content provider with read-only left and right instrument view models, a lookup
 * for one side, and per-side updates from a device calibration or physical properties.
 */
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public interface IInstrumentSideContentProvider:ISideContentProvider
{
   IHearingInstrumentViewModel LeftInstrumentViewModel { get; }
   IHearingInstrumentViewModel RightInstrumentViewModel { get; }
   IHearingInstrumentViewModel GetInstrumentViewModel(EarSide side);
   void UpdateConfigurationForSide(EarSide side, IDeviceCalibration calibration);
   void UpdatePhysicalPropertiesForSide(EarSide side, PhysicalProperties physicalProperties);
}
