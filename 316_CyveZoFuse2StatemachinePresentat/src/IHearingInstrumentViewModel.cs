/*
 * Extends the component hearing instrument view model with product information. It can be updated
 * from a calibration, a product and side, or physical properties, and it takes receiver status
 * content and a tooltip.
 */
using System;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
   public interface IHearingInstrumentViewModel : Fuse3.Component.Interfaces.IHearingInstrumentViewModel, IDisposable, ILazyInitializable
   {
      ProductInformation ProductInformation { get; set; }
      void UpdateByCalibration(IDeviceCalibration deviceCalibration);
      /// <summary>
      /// Because setTubeAttachment defaults to false, callers must pass true explicitly to request
      /// it.
      /// </summary>
      void UpdateByCalibration(IDeviceCalibration deviceCalibration, IProduct product, bool setTubeAttachment = false);
      void UpdateByProductAndSide(IProduct product, EarSide side);
      void UpdateByPhysicalProperties(PhysicalProperties physicalProperties);
      void SetReceiverStatusProperties(object content, object toolTip);
   }
   
}
