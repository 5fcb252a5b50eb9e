/*
 * Declares one side's view model: an instrument header, a contents collection that AddContent adds
 * to, setters for title, product information, serial number and firmware version, and an update of
 * the full name when the connection is lost.
 */
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Pattern.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
   public interface ISideViewModel : Fuse2.UICommon.IBaseViewModel
   {
      IInstrumentHeaderViewModel InstrumentHeaderViewModel { get; }
      IObjectItemsViewModel Contents { get;  }
      void AddContent(object content);
      void SetTitle(ObjectName title);
      void SetProductInformation(ProductInformation productInformation);
      ProductInformation GetProductInformation();
      void SetSerialNumber(ObjectName title);
      void SetFirmwareVersion(ObjectName title);
      void UpdateFullNameOnConnectionLost();
   }
}
