/*
 * Disposable contract for fetching update packages and their versions, looked up by accessory name
 * for accessories and by cdiName for devices; ServiceRegistration binds it to RfuPackageService.
 */
using CyveZo.Ratatosk.Communication.Accessories.Ble;
using CyveZo.Ratatosk.NvramLayout;
using System;
using System.Threading.Tasks;

namespace DRANOZA.Rfu.Service.Client.Interfaces
{
    public interface IRfuPackageService : IDisposable
    {
        Task<Version> GetAccessoryRfuPackageVersion(string accessoryName);
        Task<AccessoryUpdatePackage> GetAccessoryRfuPackage(string accessoryName);
        Task<Version> GetDeviceRfuPackageVersion(string cdiName);
        Task<DeviceUpdatePackage> GetDeviceRfuPackage(string cdiName);
    }
}
