/*
 * Contract for finding .rfu files in a set of folders, picking the best matching update package
 * for a name-and-version string, and checking a package file's data.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DRANOZA.Rfu.Service.Client.Interfaces
{
    public interface IRfuClientService
    {
        Task<bool> IsRFUPackageDataValid(string rfuPath);

        Task<string[]> GetRfuFilesAsync(IList<string> rfuFolders);

        Task<string> GetProductUpdatePackageAsync(IList<string> rfuFolders, string cdiName, bool isMajorCheck = false, bool isMinorCheck = false);

        Task<string> GetProductUpdatePackageAsync(string[] files, string cdiName, bool isMajorCheck = false, bool isMinorCheck = false);
    }
}
