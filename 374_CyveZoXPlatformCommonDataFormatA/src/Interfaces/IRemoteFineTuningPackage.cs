/*
 * Extends IPackage with a way to add remote fine-tuning data to the package.
 */
using CyveZo.XPlatform.CommonDataFormatAPI.Models;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Interfaces
{
    public interface IRemoteFineTuningPackage : IPackage
    {
        void AddRemoteFineTuningData(RemoteFineTuningPackageData data);
    }
}
