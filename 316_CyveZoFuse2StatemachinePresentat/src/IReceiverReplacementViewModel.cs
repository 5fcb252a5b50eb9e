/*
 * Holds display names and serial numbers for the receivers on both sides of a replacement. These
 * are set from the session receiver and the connected receiver.
 */
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public interface IReceiverReplacementViewModel
{
   ObjectName ReceiverFrom { get; set; }
   ObjectName ReceiverTo { get; set; }
   ObjectName ReceiverFromSerialNumber { get; set; }
   ObjectName ReceiverToSerialNumber { get; set; }
   void SetReceiverReplacementViewModel(ReceiverData sessionReceiver, ReceiverData connectedReceiver);
}
