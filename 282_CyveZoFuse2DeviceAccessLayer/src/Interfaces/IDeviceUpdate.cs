/*
 * Defines a device handler for firmware updates: loading an update package from a file path,
 * updating a side, reading firmware versions from several sources, and reporting which side
 * failed.
 */
using System;
using System.Threading.Tasks;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Fuse2.DeviceAccessLayer.Interfaces
{
    public interface IDeviceUpdate : IDeviceHandler
    {
        Task<DeviceUpdatePackage> GetDeviceUpdatePackage(string deviceupdateFilePath);
        Task<CommunicationStatusMessage> UpdateFirmware(EarSide side);
        /// <summary>
        /// One version lookup is asynchronous, the next is synchronous.
        /// </summary>
        Task<Version> GetJALLERIXDeviceFirmwareVersionFromRFU(EarSide side);
        Version GetJALLERIXDeviceFirmwareVersionFromCDI(EarSide side);
        Task<Version> GetFirmwareVersionForConnectedDeviceAsync(EarSide side);
        Task<string> GetCrypticFirmwareVersionForConnectedDevice(EarSide side);
        Task SetDeviceFirmwareVersionAsync(EarSide side);
        EarSide GetFirmwareUpdateFailedSide();
    }
}
