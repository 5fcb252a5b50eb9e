/*
 * Extends the side content provider with settable left and right firmware update info view models
 * and a lookup for one side.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public interface IFirmwareUpdateInfoContentProvider : ISideContentProvider
{
   IFirmwareUpdateInfoViewModel LeftFirmwareUpdateInfoViewModel { get; set; }
   IFirmwareUpdateInfoViewModel RightFirmwareUpdateInfoViewModel { get; set; }
   IFirmwareUpdateInfoViewModel GetFirmwareUpdateInfoViewModel(EarSide side);
}
