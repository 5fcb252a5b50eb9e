/*
 * Locates .rfu update files and chooses one for a requested product version. The folder overload
 * collects paths with GetRfuFilesAsync, then the array overload parses each file name into a name
 * and version, groups files by name, and walks the target's group from newest to oldest until one
 * meets the major/minor rules. IsRFUPackageDataValid separately deserializes a package and asks it
 * to validate itself. All work runs synchronously behind completed tasks.
 */
using CyveZo.XPlatform.Logging.Interfaces;
using DRANOZA.Rfu.Service.Client.Interfaces;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DRANOZA.Rfu.Service.Client.Models;
using System;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Rfu.Service.Client;

public class RfuClientService : IRfuClientService
{
    /// <summary>
    /// Optional; when null, exceptions caught in IsRFUPackageDataValid are dropped without logging.
    /// </summary>
    private readonly ILogger _Logger;

    public RfuClientService(ILogger logger = null)
    {
        _Logger = logger;
    }

    public Task<string[]> GetRfuFilesAsync(IList<string> rfuFolders)
    {
        var files = new List<string>();

        // A null folder list throws here; folders that do not exist are skipped, and a folder
        // listed twice contributes its files twice.
        foreach (var folder in rfuFolders)
        {
            if (Directory.Exists(folder))
            {
                files.AddRange(Directory.GetFiles(folder, $"*.rfu"));
            }
        }

        return Task.FromResult(files.ToArray());
    }

    public async Task<string> GetProductUpdatePackageAsync(IList<string> rfuFolders, string cdiName, bool isMajorCheck = false, bool isMinorCheck = false)
    {
        var files = await GetRfuFilesAsync(rfuFolders);
        return await GetProductUpdatePackageAsync(files, cdiName, isMajorCheck, isMinorCheck);
    }

    public Task<string> GetProductUpdatePackageAsync(string[] files, string cdiName, bool isMajorCheck = false, bool isMinorCheck = false)
    {
        var validFile = default(string);
        // Null or empty files, or a blank cdiName, skip everything and return null.
        if (files != null && files.Length > 0 && !string.IsNullOrWhiteSpace(cdiName))
        {
            // Every occurrence of ".rfu" is removed, so "X.rfu" and "X" parse the same.
            var targetCdiNameVersion = new StringVersion(cdiName.Replace(Common.Constants.RfuExtension, string.Empty));

            // The target needs both a name and a version; otherwise nothing can be compared and
            // null is returned.
            if (targetCdiNameVersion.Name != null && targetCdiNameVersion.Version != null)
            {
                // Groups candidate files by the name parsed from their file name, so only files
                // for the target's name are compared.
                var rfuzers = new SortedDictionary<string, List<StringVersionPath>>();

                for (var i = 0; i < files.Length; i++)
                {
                    var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(files[i]);
                    var fileVersion = new StringVersion(fileNameWithoutExtension);
                    var updatePackage = new StringVersionPath() { StringVersion = fileVersion, Path = files[i] };

                    if (!rfuzers.ContainsKey(fileVersion.Name))
                    {
                        rfuzers.Add(fileVersion.Name, new List<StringVersionPath>() { updatePackage });
                    }
                    else
                    {
                        rfuzers[fileVersion.Name].Add(updatePackage);
                    }
                }

                if (rfuzers.TryGetValue(targetCdiNameVersion.Name, out var versions))
                {
                    var stringVersionComparer = new StringVersionVersionComparer();
                    // Ascending sort by version, then Reverse, so the loop sees the newest version
                    // first and the first match is the highest qualifying one.
                    versions.Sort((x, y) => stringVersionComparer.Compare(x?.StringVersion, y?.StringVersion));
                    versions.Reverse();

                    foreach (var item in versions)
                    {
                        // Files whose name yields no version are skipped.
                        if (item?.StringVersion?.Version != null)
                        {
                            // Example with target 1.2.0 and files 2.0.0, 1.3.1, 1.2.5: with both
                            // checks 1.2.5 is chosen; with only isMajorCheck, 1.3.1; with neither,
                            // 2.0.0.
                            if (isMajorCheck && isMinorCheck)
                            {
                                if (item.StringVersion?.Version.Major == targetCdiNameVersion.Version.Major
                                    && item.StringVersion.Version.Minor == targetCdiNameVersion.Version.Minor
                                    && item.StringVersion.Version >= targetCdiNameVersion.Version)
                                {
                                    validFile = item.Path;
                                    break;
                                }
                            }
                            else if (isMajorCheck)
                            {
                                // Same major, any minor at or above the target's.
                                if (item.StringVersion.Version.Major == targetCdiNameVersion.Version.Major
                                    && item.StringVersion.Version.Minor >= targetCdiNameVersion.Version.Minor
                                    && item.StringVersion.Version >= targetCdiNameVersion.Version)
                                {
                                    validFile = item.Path;
                                    break;
                                }
                            }
                            else
                            {
                                // GETS LATEST VERSION FILE PATH
                                if (item.StringVersion.Version >= targetCdiNameVersion.Version)
                                {
                                    // No checks, or isMinorCheck without isMajorCheck, accept the
                                    // newest version at or above the target.
                                    validFile = item.Path;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        return Task.FromResult(validFile);
    }

    public Task<bool> IsRFUPackageDataValid(string rfuPath)
    {
        var result = false;
        // A null or empty path returns false without calling the serializer.
        if (!string.IsNullOrEmpty(rfuPath))
        {
            try
            {
                var fileData = Serializer.Deserialize<CyveZo.XPlatform.CommonDataFormatAPI.Models.FirmwareUpdatePackageData>(rfuPath);
                if (fileData != null)
                {
                    result = fileData.IsRFUPackageDataValid();
                }
            }
            catch (Exception ex)
            {
                // Any exception from deserializing or validating is logged if a logger exists and
                // yields false instead of propagating.
                _Logger?.LogException(ex);
            }
        }

        return Task.FromResult(result);
    }
}
