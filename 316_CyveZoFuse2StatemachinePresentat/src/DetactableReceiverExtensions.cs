/*
 * Reports whether a discovered item is of the detectable-receiver-supported item type.
 */
namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public static class DetactableReceiverExtensions
    {
        public static bool HasDetectableReceiver(this DiscoveredItem discoveredItem)
        {
            return discoveredItem is DetectableReceiverSupportedItem;
        }
    }
}
