/*
 * Declares a handler that receives, through Initialize, a layout view model and the selected
 * device view model for each side. It then evaluates instrument messages, reports whether there is
 * an error, and shows or clears the push-to-select message.
 */
using System.Collections.Generic;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public interface IInstrumentsMessageHandler
{
   void Initialize(ILayoutViewModel instrumentsMessageViewModel,
      Dictionary<EarSide, ISelectedDeviceViewModel> selectedDeviceViewModels);

   bool HasError { get; }

   void EvaluateInstrumentsMessage();

   void ShowPushToSelectMessage();

   void ClearushToSelectMessage();
}
