using CyveZo.XPlatform.CommonDataFormatAPI.Models;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Interfaces
{
    /// <summary>
    /// Represents a package responsible for holding remote content.
    /// Should still be used only internally in the platform as the contruction of a payload, 
    /// is not fully defined as flow yet.
    /// </summary>
    public interface IRemoteContentPackage : IPackage
    {
        /// <summary>
        /// Adds remote content data to the package.
        /// </summary>
        /// <param name="data"></param>
        void AddRemoteContentData(RemoteContentPackageData data);
    }
}
