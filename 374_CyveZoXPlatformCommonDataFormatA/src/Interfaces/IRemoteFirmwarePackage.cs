/*
 * Extends IPackage so a remote firmware update's data can be added to the package.
 */
using CyveZo.XPlatform.CommonDataFormatAPI.Models;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Interfaces
{
    public interface IRemoteFirmwarePackage : IPackage
    {
        void AddRemoteFirmwareData(RemoteFirmwareUpdatePackageData data);
    }
}
