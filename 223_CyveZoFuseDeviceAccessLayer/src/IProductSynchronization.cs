/*
 * Exposes a shared lock object and a low-battery check for products.
 */
namespace CyveZo.Fuse.DeviceAccessLayer
{
    interface IProductSynchronization
    {
        object Lock { get; }
        bool IsBatteryLow();
    }
}
