/*
 * Contract that takes any number of device identities and returns an integer.
 */
namespace CyveZo.XPlatform.Ble.Contracts
{
  public interface IDeviceResolver
    {
        int ResolveDeviceIdentity(params IDeviceIdentity[] bondingDataList);
    }
}
