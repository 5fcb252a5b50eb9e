/*
 * Extends IPackage so a remote service request's data can be added to the package.
 */
using CyveZo.XPlatform.CommonDataFormatAPI.Models;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Interfaces
{
    public interface IRemoteServicePackage : IPackage
    {
        void AddRemoteServiceRequest(RemoteServiceRequestPackageData data);
    }
}
