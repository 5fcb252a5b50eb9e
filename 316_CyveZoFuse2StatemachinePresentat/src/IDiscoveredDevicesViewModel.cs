/*
 * Declares the view model that collects discovered devices after asynchronous initialization. It
 * answers per-side queries for the selected product, device information, item error and device
 * kind. It reports whether continuing is possible through a settable callback. Availability and
 * outdated state of the communication device are settable flags, and the context comes in through
 * SetContext.
 */
using System;
using System.Threading.Tasks;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public interface IDiscoveredDevicesViewModel : IDisposable
    {
        Task InitializeAsync();
        Task AddDiscoveredItem(IDeviceInformation deviceInformation);
        IProduct GetSelectedProductForSide(EarSide side);
        IDeviceInformation GetDeviceInformationForSide(EarSide side);
        bool IsCrosTxSide(EarSide side);
        Action<bool> EvaluateCanContinueAction { get; set; }
        bool IsCommunicationDeviceAvailable { get; set; }
        bool IsCommunicationDeviceOutdated { get; set; }
        DiscoveredItemError GetDiscoveredItemErrorForSide(EarSide side);
        bool HasAnyDiscoveredItems();
        void EvaluateDevicesDiscovered();
        void SetContext(IFuseContext context);
        void HandleContinue();
        bool IsFlexDevice(EarSide side);
    }
}
