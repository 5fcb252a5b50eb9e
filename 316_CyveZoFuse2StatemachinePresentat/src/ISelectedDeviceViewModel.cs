/*
 * Declares one side's selected device view model. A discovered item is assigned or cleared
 * asynchronously, and IsAssigned and IsUnAssigning report its state. Settable callbacks receive
 * the unassigned item or refresh the main instruments message. It also answers whether continuing
 * is possible.
 */
using System;
using System.Threading.Tasks;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public interface ISelectedDeviceViewModel:IBaseViewModel, IDisposable, ILazyInitializable
    {
        EarSide Side { get; set; }
        DiscoveredItem DiscoveredItem { get; }
        bool IsAssigned { get; }
        Action<DiscoveredItem> InstrumentUnAssigned { get; set; }
        Action UpdateMainInstrumentsMessage { get; set; }
        bool IsUnAssigning { get; }
        Task AssignDiscoveredItem(DiscoveredItem discoveredItem);
        Task ClearDiscoveredItem();
        bool CanContinue();
        void HandleContinue();
        void RemoveCompletely();
        bool IsAssignedInCurrentDiscovery();
    }
}
