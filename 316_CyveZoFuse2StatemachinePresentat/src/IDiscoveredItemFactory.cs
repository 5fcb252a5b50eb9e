/*
 * Declares the factory for discovered device items. Each item is built asynchronously from device
 * information and a product, with a callback that receives the item and a side. Paired items are
 * grouped into one list item for the connected side, and receiver data sets an instrument view
 * model's receiver status.
 */
using System;
using System.Threading.Tasks;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public interface IDiscoveredItemFactory
    {
        Task<DiscoveredItem> CreateDiscoveredItem(IDeviceInformation deviceInformation, Product product,
            Action<DiscoveredItem, EarSide> onSideSelected);

        /// <summary>
        /// Because this is a params array, any number of items can be passed, including none.
        /// </summary>
        PairedDiscoveredListItem CreatePairedListItem(EarSide connectedSide, params DiscoveredItem[] pairedItems);
        IHearingInstrumentViewModel CreateHearingInstrumentViewModel(IDeviceInformation deviceInformation,
            Product product);

        void SetReceiverStatusViewModel(IHearingInstrumentViewModel viewModel, DetectableReceiverData receiverData);
    }
}
