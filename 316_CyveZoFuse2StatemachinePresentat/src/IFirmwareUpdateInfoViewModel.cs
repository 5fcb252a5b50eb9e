/*
 * Declares a per-side firmware update info view model that is filled from product information and
 * reports through HasValidContent whether that content is valid.
 */
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public interface IFirmwareUpdateInfoViewModel : IBaseViewModel
{
   EarSide Side { get; set; }
   bool HasValidContent { get; }
   void SetProductInformation(ProductInformation productInformation);
}
