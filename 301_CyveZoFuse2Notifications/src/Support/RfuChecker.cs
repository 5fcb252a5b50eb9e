/*
 * Downloads RFU firmware packages from the cloud when an RfuCheck event arrives and the
 * EnableFirmwareUpdates preference is on. InitializeInstance creates one shared instance, whose
 * constructor subscribes to the event; the handler unsubscribes as soon as it first runs, so that
 * instance handles one check. A fetch first scans the download folder and deletes packages the RFU
 * client service rejects. It then asks the cloud agent for firmware names for one brand and
 * country, and saves them in concurrent batches, skipping names already installed or downloaded
 * and validating each new file. Errors are logged and not rethrown.
 */
using DRANOZA.Fitting.Preferences;
using DRANOZA.Rfu.Service.Client.Interfaces;
using Prism.Events;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse3.Collections;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.CloudAgentDesktop;
using CyveZo.XPlatform.CloudAgentDesktop.Models;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Unity;

namespace CyveZo.Fuse2.Notifications.Support
{
    using CyveZo.Fuse2.RemoteFineTuning;
    using CyveZo.Fuse2.UICommon;

    public class RfuChecker
    {
        /// <summary>
        /// Set only by InitializeInstance and stays null until that method succeeds.
        /// </summary>
        public static RfuChecker Instance { get; private set; }

        private readonly IRfuClientService _RfuClientService;
        private readonly IPreferenceService _PreferenceService;
        private readonly ICyveZoLogger _Logger;
        private readonly IConfigMan _ConfigMan;
        private readonly IEventAggregator _EventAggregator;
        /// <summary>
        /// Guards against overlapping fetches; it is set before the fetch and cleared in a finally
        /// block, so an exception cannot leave it stuck at true.
        /// </summary>
        private bool _IsFetching;

        public RfuChecker(IRfuClientService rfuClientService, IPreferenceService preferenceService, ICyveZoLogger logger, IConfigMan configMan, IEventAggregator eventAggregator)
        {
            _RfuClientService = rfuClientService;
            _PreferenceService = preferenceService;
            _Logger = logger;
            _ConfigMan = configMan;
            _EventAggregator = eventAggregator;
            // BackgroundThread delivery runs the handler off the publisher's thread, which matters
            // because the handler waits on the async work.
            _EventAggregator.GetEvent<RfuCheck>().Subscribe(RfuCheckExecuted, ThreadOption.BackgroundThread);
        }

        private void RfuCheckExecuted(string countryCode)
        {
            // The Prism subscription takes a synchronous callback, so the async work is bridged
            // here through the Await extension.
            RfuCheckExecutedAsync(countryCode).Await();
        }

        private async Task RfuCheckExecutedAsync(string countryCode)
        {
            // Unsubscribing comes first, so later RfuCheck publications are ignored by this
            // instance even when the fetch turns out not to be allowed.
            _EventAggregator.GetEvent<RfuCheck>().Unsubscribe(RfuCheckExecuted);
            if (!_IsFetching)
            {
                if (await AreRfuFetchAllowed().ConfigureAwait(false))
                {
                    LogInfo($"Fetch Allowed");
                    _IsFetching = true;
                    try
                    {
                        // The country code is upper-cased with invariant rules, and a null code
                        // stays null.
                        await StartFetchingRfus(countryCode?.ToUpperInvariant()).ConfigureAwait(false);
                        LogInfo($"Fetch Complete");
                    }
                    finally
                    {
                        _IsFetching = false;
                    }
                }
                else
                {
                    LogInfo($"Fetch Not Allowed");
                }
            }
        }

        private async Task StartFetchingRfus(string countryCode)
        {
            // The corruption sweep runs before downloading, so a deleted bad file counts as
            // missing below and is fetched again.
            await CheckAndRemoveInvalidRfus().ConfigureAwait(false);

            var brands = CyveZo.XPlatform.BleIdentifier.Brand.AlleRen;

            try
            {
                LogInfo($"Fetching RFUs for\nBleBrands {brands}\nCountryCode {countryCode}");
                var collection = await CloudAgent.GetFirmwareNames((byte) brands, countryCode).ConfigureAwait(false);
                LogInfo($"Fetched RFUs");
                if (collection?.FirmwareNames?.Count > 0)
                {
                    string[] distinctNames = collection.FirmwareNames.Distinct().ToArray();
                    // The argument is 10 when there are at least ten distinct names and 1
                    // otherwise; for example, 7 names pass 1. Each partition becomes one
                    // SaveRfusFromCloud task, and all of them run concurrently.
                    var partitions = distinctNames.Partition(distinctNames.Length >= 10 ? 10 : 1)
                        .Select(p => SaveRfusFromCloud(p))
                        .ToArray();
                    await Task.WhenAll(partitions).ConfigureAwait(false);
                }
            }
            catch (ServiceException e)
            {
                // ServiceException is logged through its own extension, and any other exception
                // goes to the injected logger.
                e.LogException();
            }
            catch (Exception e)
            {
                _Logger?.LogException(e);
            }
        }

        private async Task CheckAndRemoveInvalidRfus()
        {
            LogInfo($"Checking All Downloaded RFUs for Corruption");
            try
            {
                var path = _ConfigMan.GetRfuDownloadPath();
                if (Directory.Exists(path))
                {
                    // AllDirectories includes subfolders, and ToArray finishes the enumeration
                    // before any file is deleted.
                    var rfuFiles = Directory.EnumerateFiles(path, "*.rfu", SearchOption.AllDirectories).ToArray();
                    if (rfuFiles != null && rfuFiles.Length > 0)
                    {
                        var checkRfuTasks = new List<Task>();
                        for (var i = 0; i < rfuFiles.Length; i++)
                        {
                            checkRfuTasks.Add(CheckAndRemoveInvalidRfu(rfuFiles[i]));
                        }
                        await Task.WhenAll(checkRfuTasks).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception e)
            {
                _Logger?.LogException(e);
            }
        }

        private async Task CheckAndRemoveInvalidRfu(string rfuPath)
        {
            try
            {
                if (File.Exists(rfuPath))
                {
                    var packageContent = await File.ReadAllTextAsync(rfuPath).ConfigureAwait(false);
                    // Validity is decided by the RFU client service from the file's text content;
                    // a rejected file is deleted.
                    if (!await _RfuClientService.IsRFUPackageDataValid(packageContent).ConfigureAwait(false))
                    {
                        LogInfo($"Deleting Corrupted RFU {Path.GetFileName(rfuPath)}");
                        File.Delete(rfuPath);
                    }
                }
            }
            catch (Exception e)
            {
                _Logger?.LogException(e);
            }
        }

        private async Task SaveRfusFromCloud(IList<string> list)
        {
            if (list?.Count > 0)
            {
                var installFolders = _ConfigMan.GetRfuFolders(true, false);
                var downloadPath = _ConfigMan.GetRfuDownloadPath();
                // Names in one batch are processed one after another, and a failure on one name is
                // caught so the rest of the batch continues.
                foreach (var name in list)
                {
                    try
                    {
                        var found = false;
                        foreach (var folder in installFolders)
                        {
                            var installPath = Path.Combine(folder, name);
                            if (File.Exists(installPath))
                            {
                                found = true;
                                LogTrace($"Ignoring {name} - Found in Installed Directory");
                                break;
                            }
                        }
                        if (!found)
                        {
                            var rfuPath = Path.Combine(downloadPath, name);
                            // Path.Combine returns a rooted name unchanged and keeps ".."
                            // segments, so a name like "..\x.rfu" could point outside the download
                            // folder; such names are skipped.
                            if (!IsInsideFolder(downloadPath, rfuPath))
                            {
                                LogInfo($"Ignoring {name} - Not a Valid Package Name");
                                continue;
                            }
                            // An existing downloaded file is not fetched again; its validity was
                            // already checked by the earlier sweep.
                            if (!File.Exists(rfuPath))
                            {
                                var firmwareFile = await CloudAgent.GetFirmwareFile(name).ConfigureAwait(false);
                                if (firmwareFile != null)
                                {
                                    LogInfo($"Saving {firmwareFile.FirmwareName}");
                                    await File.WriteAllTextAsync(rfuPath, firmwareFile.PackageContent).ConfigureAwait(false);

                                    // Each newly written package is validated at once and removed
                                    // if the service rejects it.
                                    await CheckAndRemoveInvalidRfu(rfuPath).ConfigureAwait(false);
                                }
                            }
                            else
                            {
                                LogTrace($"Ignoring {name} - Found in Downloaded Directory");
                            }
                        }
                    }
                    catch (ServiceException e)
                    {
                        e.LogException();
                    }
                    catch (Exception e)
                    {
                        _Logger?.LogException(e);
                    }
                }
            }
        }

        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // An empty or null base folder resolves to the current directory.
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // The trailing separator stops a sibling prefix from matching; without it, base
            // "C:\dl" would wrongly accept "C:\dl2\a.rfu".
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar) && !baseFull.EndsWith(Path.AltDirectorySeparatorChar))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            var full = Path.GetFullPath(path);
            // The comparison ignores case, so "C:\DL\a.rfu" counts as inside "C:\dl\".
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        private Task<bool> AreRfuFetchAllowed()
        {
            // The result is computed synchronously; a missing preference service yields false.
            return Task.FromResult(_PreferenceService?.GetValue<bool>("EnableFirmwareUpdates") ?? false);
        }

        private void LogInfo(string message)
        {
            // Every message is logged under the EnableFirmwareUpdates preference name, at
            // Information level here and Trace level in LogTrace.
            _Logger?.Log(nameof(PreferenceIDs.EnableFirmwareUpdates), message, Category.Information);
        }

        private void LogTrace(string message)
        {
            _Logger?.Log(nameof(PreferenceIDs.EnableFirmwareUpdates), message, Category.Trace);
        }

        public static RfuChecker InitializeInstance(IUnityContainer container)
        {
            // The instance is created only once; later calls, or calls with a null container,
            // return the current Instance, which may still be null.
            if (Instance == null && container != null)
            {
                Instance = new RfuChecker(
                    container.Resolve<IRfuClientService>(),
                    container.Resolve<IPreferenceService>(),
                    container.Resolve<ICyveZoLogger>(),
                    container.Resolve<IConfigMan>(),
                    container.Resolve<IEventAggregator>()
                    );
            }
            return Instance;
        }
    }
}
