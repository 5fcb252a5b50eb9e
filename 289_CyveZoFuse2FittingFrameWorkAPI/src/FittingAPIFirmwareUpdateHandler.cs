/*
 * Decides whether hearing-instrument firmware should be updated, and runs the update. A side has
 * an update available when four things hold: it has an active product name, configuration gives a
 * CDI name for it, there is an update package path that contains that name, and its connected
 * version is older than the version read from the RFU package. EvaluateFirmwareUpdateAction turns
 * several inputs into one action: DFU-mode state, whether left and right versions agree, half
 * connections, and CanUpdateFirmware. UpdateDeviceFirmware stops monitoring, runs the update and,
 * on success, records original and target versions on the active product.
 * LooseConnectionAfterFirmwareUpdate then waits, drops the connection and disables the affected
 * products.
 */
#region Using declarations

using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.FittingAPI.Interfaces.Support;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using DRANOZA.Fitting.Preferences;

#endregion

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal class FittingAPIFirmwareUpdateHandler : FittingAPIBase, IFittingAPIFirmwareUpdateHandler
    {
        #region Private fields
        /// <summary>
        /// Quoted literals keep the separators fixed, and the invariant culture is passed at the
        /// call site. The result is year-month-day, 'T', time with milliseconds, then the UTC
        /// offset.
        /// </summary>
        private const string DATE_FORMAT = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz";

        private readonly IDeviceUpdate _DeviceUpdate;
        private readonly IDeviceConnect _DeviceConnect;
        private readonly IDeviceMonitor _DeviceMonitor;
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPIConnectionValidation _ConnectionValidator;
        private readonly IConfigMan _ConfigMan;
        private readonly IPreferenceService _PreferenceService;

        private IDeviceSession DeviceSession { get; set; }

        public Version DeviceFirmwareVersion { get; set; }
        #endregion
        public FittingAPIFirmwareUpdateHandler(IDeviceUpdate deviceUpdate, IDeviceMonitor deviceMonitor, 
            IFittingAPISessionPropertiesHandler sessionProperties, IFittingAPIConnectionHandler connectionHandler, 
            IFittingAPIConnectionValidation connectionValidator, IDeviceConnect deviceConnect, FittingFrameWorkAPI fittingFrameworkAPI,IDeviceSession deviceSession,
            IConfigMan configMan) : base(fittingFrameworkAPI)
        {
            _SessionProperties = sessionProperties;
            _ConnectionHandler = connectionHandler;
            _ConnectionValidator = connectionValidator;
            _DeviceMonitor = deviceMonitor;
            _DeviceUpdate = deviceUpdate;
            _DeviceConnect = deviceConnect;
            _ConfigMan = configMan;
            // The preference service is read once here, so later calls to CanUpdateFirmware use
            // this same instance.
            _PreferenceService = _ConfigMan.PreferenceServiceNew;
            DeviceSession = deviceSession;
        }

        /// <inheritdoc cref="IFittingAPIFirmwareUpdateHandler.GetDeviceFirmwareVersion"/>
        public Version GetDeviceFirmwareVersion(EarSide side, bool ignoreConnected = false)
        {
            // With ignoreConnected false, a side that is not currently connected yields null.
            // Callers such as IsConnectedDevicesFirmwareMatching rely on that null.
            if (ignoreConnected || _DeviceConnect.ConnectedSide.ContainsSide(side))
            {
                // Only Right reads the right version; any other side value, including Both, reads
                // the left version.
                return side == EarSide.Right ? DeviceSession.RightDeviceVersion : DeviceSession.LeftDeviceVersion;
            }
            return null;
        }

        /// <inheritdoc cref="IFittingAPIFirmwareUpdateHandler.GetJALLERIXDeviceFirmwareVersion"/>
       public Task<Version> GetJALLERIXDeviceFirmwareVersion(EarSide side) => _DeviceUpdate.GetJALLERIXDeviceFirmwareVersionFromRFU(side);

       /// <inheritdoc cref="IFittingAPIFirmwareUpdateHandler.IsDeviceUpdateAvailable"/>
        public async Task<bool> IsDeviceUpdateAvailable(EarSide earSide)
        {
            bool isAvailable = false;
            if (earSide.IsBinaural())
            {
                // The non-short-circuit & means both sides are always queried. The result is true
                // only when each ear individually has an update available.
                isAvailable = await IsDeviceUpdateAvailable(EarSide.Right) &
                              await IsDeviceUpdateAvailable(EarSide.Left);
            }
            else if (earSide.IsMonaural())
            {
                // A monaural side first needs a matching RFU package for its product. Only then is
                // the connected version compared with the package version.
                bool isFittingSoftwareUpdateAvailable = await IsFirmwareUpdateAvailable(earSide);
                if (isFittingSoftwareUpdateAvailable)
                {
                    isAvailable = await IsDeviceFirmwareVersionOlder(earSide);
                }                              
            }
            return isAvailable;
        }

        /// <inheritdoc cref="IFittingAPIFirmwareUpdateHandler.GetFirmwareUpdateAvailableSide"/>
        public async Task<EarSide> GetFirmwareUpdateAvailableSide()
        {
            EarSide firmwareUpdateAvailableSide = EarSide.None;

            // Because of &&, the package availability check runs only for a side whose connected
            // firmware is already older.
            if (await IsDeviceFirmwareVersionOlder(EarSide.Left) && await IsFirmwareUpdateAvailable(EarSide.Left))
            {
                firmwareUpdateAvailableSide.Include(EarSide.Left);
            }
            if (await IsDeviceFirmwareVersionOlder(EarSide.Right) && await IsFirmwareUpdateAvailable(EarSide.Right))
            {
                firmwareUpdateAvailableSide.Include(EarSide.Right);
            }

            return firmwareUpdateAvailableSide;
        }

        /// <inheritdoc cref="IFittingAPIFirmwareUpdateHandler.GetMajorFirmwareUpdateAvailableSide"/>
        public async Task<EarSide> GetMajorFirmwareUpdateAvailableSide()
        {
            EarSide majorFirmwareUpdateSide = EarSide.None;

            // A major difference counts in either direction, so a package with a lower major
            // version also marks the side.
            if (await IsDeviceMajorFirmwareVersionDifferent(EarSide.Left) && await IsFirmwareUpdateAvailable(EarSide.Left))
            {
                majorFirmwareUpdateSide.Include(EarSide.Left);
            }
            if (await IsDeviceMajorFirmwareVersionDifferent(EarSide.Right) && await IsFirmwareUpdateAvailable(EarSide.Right))
            {
                majorFirmwareUpdateSide.Include(EarSide.Right);
            }
            return majorFirmwareUpdateSide;
        }

        private async Task<bool> IsFirmwareUpdateAvailable(EarSide side)
        {
            bool result = false;
            // Without an active product device name, the side has no update, and neither the CDI
            // name nor the package path is looked up.
            string deviceName = GetDeviceName(side);
            if (!String.IsNullOrEmpty(deviceName))
            {
                string cdiName = GetJALLERIXDeviceCDIName(side);

                // Safe guard while ensuring if product is available after import.
                string deviceUpdateFilePath = await GetDeviceUpdateFilePath(side);

                // The match ignores case because both strings are upper-cased. For example, CDI
                // name "abc" matches a path ending in "ABC_2.1.rfu", while a path without that
                // name logs the information message and returns false.
                if (!string.IsNullOrWhiteSpace(cdiName) && !string.IsNullOrWhiteSpace(deviceUpdateFilePath) &&
                    deviceUpdateFilePath.ToUpper().Contains(cdiName.ToUpper()))
                {
                    // The version check only logs a warning and never changes the result, so
                    // availability stays true even on a mismatch.
                    await CheckIfRFUPackageVersionMatchHighestCDIVersion(side, deviceUpdateFilePath);
                    result = true;
                }
                else
                {
                    CyveZoLogger.Instance.Log($"No RFU package is available for CDI {cdiName} for {side}", Category.Information);
                }
            }
            return result;
        }

        private async Task CheckIfRFUPackageVersionMatchHighestCDIVersion(EarSide side, string deviceUpdateFilePath)
        {
            var product = _SessionProperties.GetActiveProduct(side)?.ProductStore;
            if (product != null && !string.IsNullOrWhiteSpace(deviceUpdateFilePath))
            {
                // When the product reports no CDI version, it is treated as 0.0, so the warning is
                // effectively driven only by the package version.
                Version latestCDIVersion = product.GetLatestCDIVersion() ?? new Version();
                string deviceUpdateFileName = Path.GetFileNameWithoutExtension(deviceUpdateFilePath);
                // The package version is first parsed from the file name without extension. If
                // that gives no version, the version read from the RFU package itself is used
                // instead.
                var rfuPackageVersion = new StringVersion(deviceUpdateFileName).Version;
                if (rfuPackageVersion == null)
                {
                    rfuPackageVersion = await _DeviceUpdate.GetJALLERIXDeviceFirmwareVersionFromRFU(side);
                }
                // For example, a package named 1.4 against a latest CDI version of 1.5 logs the
                // warning; 1.5 or higher does not.
                bool rfuPackageVersionMismatchesHighestCDIVersion = rfuPackageVersion < latestCDIVersion;
                if (rfuPackageVersionMismatchesHighestCDIVersion)
                {
                    CyveZoLogger.Instance.Log($"FirmwareUpdate:: Version mismatch between latest CDI version {latestCDIVersion} and RFU package {deviceUpdateFileName}.rfu for {side} device {product.ModelName}", Category.Warning);
                }
            }
        }

        private string GetDeviceName(EarSide side)
        {
            // Binaural and None sides yield null, which makes every caller treat them as having no
            // package.
            return side.IsMonaural() ? _SessionProperties.GetActiveProductDeviceName(side) : null;
        }

        private string GetJALLERIXDeviceCDIName(EarSide side)
        {
            if (!side.IsMonaural())
            {
                return null;
            }

            string deviceName = GetDeviceName(side);
            if (string.IsNullOrWhiteSpace(deviceName))
            {
                return null;
            }

            IDeviceInformation deviceInfo = _SessionProperties.GetDeviceInfoFromActiveProduct(side);
            // The CDI name depends on both the device name and the private label from the active
            // product's device information.
            return _ConfigMan.GetProductCdiName(deviceName, deviceInfo.PrivateLabel);
        }

        private async Task<string> GetDeviceUpdateFilePath(EarSide side)
        {
            string deviceName = GetDeviceName(side);
            if (string.IsNullOrWhiteSpace(deviceName))
            {
                return null;
            }

            IDeviceInformation deviceInfo =  _SessionProperties.GetDeviceInfoFromActiveProduct(side);

            // A missing device name object passes a null name, and a missing private label
            // defaults to 0.
            var product = _ConfigMan.GetProduct(deviceInfo.DeviceName?.Name, deviceInfo?.PrivateLabel ?? 0, false);
            return await _ConfigMan.GetProductUpdatePackageAsync(product);
        }

        public async Task<CommunicationStatusMessage> UpdateDeviceFirmware(EarSide side)
        {
            var result = CommunicationStatusMessage.GeneralError;
            // When updating is not allowed, the method returns GeneralError without touching the
            // devices.
            if (CanUpdateFirmware())
            {
                LogBatteryLevel();

                // Monitoring is stopped for both ears even if only one side is updated, so polling
                // does not run during the update.
                _DeviceMonitor.Stop(EarSide.Both);

                // ConfigureAwait(false) means the rest of this method may continue on a
                // thread-pool thread.
                result = await _DeviceUpdate.UpdateFirmware(side).ConfigureAwait(false);

                if (result == CommunicationStatusMessage.Success)
                {
                    // Update data is recorded only after a Success status; any other status leaves
                    // the products unchanged.
                    await CreateFirmwareUpdateData(side);
                }
            }
            return result;
        }

        public async Task LooseConnectionAfterFirmwareUpdate(EarSide side)
        {
            await Task.Delay(6000).ConfigureAwait(false); //need to wait for hearing instrument to start after update has finished
            // Each side included in the request is then marked Disabled on its active product, if
            // one exists.
            await _DeviceConnect.LoseConnection(side, true).ConfigureAwait(false);

            if (side.ContainsSide(EarSide.Left))
            {
                _SessionProperties.GetActiveProduct(EarSide.Left)?.SetConnectionStatus(ActiveProductState.Disabled);
            }

            if (side.ContainsSide(EarSide.Right))
            {
                _SessionProperties.GetActiveProduct(EarSide.Right)?.SetConnectionStatus(ActiveProductState.Disabled);
            }
        }

        public bool IsConnectedDevicesFirmwareMatching()
        {
            Version rightVersion = GetDeviceFirmwareVersion(EarSide.Right);
            Version leftVersion = GetDeviceFirmwareVersion(EarSide.Left);

            // If either side is not connected, there is nothing to compare and the firmware counts
            // as matching.
            if (rightVersion == null || leftVersion == null)
            {
                return true;
            }
            // Only major and minor numbers are compared. For example, 2.3.1 and 2.3.7 match, while
            // 2.3 and 2.4 do not.
            var rightFW = new Version(rightVersion.Major, rightVersion.Minor);
            var leftFW = new Version(leftVersion.Major, leftVersion.Minor);
            return rightFW == leftFW;
        }

        public EarSide GetFirmwareUpdateFailedSide()
        {
            return _DeviceUpdate.GetFirmwareUpdateFailedSide();
        }

        public bool CanUpdateFirmware()
        {
            // A missing preference service or a false preference both block updating.
            var offlineFirmwareUpdateJallerix = _PreferenceService?.GetValue<bool>("OfflineFirmwareUpdateJallerix") ?? false;
            var canUpdateBasedOnConnectionType = CanUpdateBasedOnConnectionType();
            var result = offlineFirmwareUpdateJallerix && canUpdateBasedOnConnectionType;
            // This is logged on every call, and EvaluateFirmwareUpdateAction may call it during
            // its evaluation.
            CyveZoLogger.Instance.Log($"FirmwareUpdate:: CanUpdateFirmware={result}, preference={offlineFirmwareUpdateJallerix} && connectionType={canUpdateBasedOnConnectionType}", Category.Information);
            return result;
        }

        /// <inheritdoc cref="IFittingAPIFirmwareUpdateHandler.EvaluateFirmwareUpdateAction"/>
        public async Task<FirmwareUpdateActionResult> EvaluateFirmwareUpdateAction()
        {
            FirmwareUpdateActionResult firmwareUpdateActionResult = FirmwareUpdateActionResult.Undefined;

            // Branches are checked in priority order: a device in DFU mode first, then a
            // left/right version mismatch, then the normal update-available check.
            EarSide connectedDeviceInDFUMode = _ConnectionHandler.GetConnectedDeviceInDFUModeSide();
            bool isAnyDeviceInDFU = connectedDeviceInDFUMode != EarSide.None;

            var isMatchingVersion = IsConnectedDevicesFirmwareMatching();

            if (isAnyDeviceInDFU)
            {
                // rfu available and device in DFU mode, but no software update available
                EarSide connectedDeviceInDFUModeWithoutUpdateAvailable = await _ConnectionValidator.ConnectedDeviceInDFUModeWithoutFirmwareUpdateAvailableSide();
                var isAnyDeviceInDFUWithoutUpdateAvailable = connectedDeviceInDFUModeWithoutUpdateAvailable != EarSide.None;

                if (isAnyDeviceInDFUWithoutUpdateAvailable)
                {
                    // A DFU-mode device without an installable package is reported as an error
                    // even when updating is allowed.
                    firmwareUpdateActionResult = FirmwareUpdateActionResult.DFUModeWithoutUpdateError;
                }
                else if (CanUpdateFirmware())
                {
                    firmwareUpdateActionResult = FirmwareUpdateActionResult.ForceUpdate;
                }
                else
                {
                    firmwareUpdateActionResult = FirmwareUpdateActionResult.Undefined;
                }
            }
            else if (!isMatchingVersion)
            {
                // When versions differ between ears, an allowed update is forced; otherwise the
                // result stays Undefined instead of continuing to fitting.
                if (CanUpdateFirmware())
                {
                    firmwareUpdateActionResult = FirmwareUpdateActionResult.ForceUpdate;
                }
                else
                {
                    firmwareUpdateActionResult = FirmwareUpdateActionResult.Undefined;
                }
            }
            else
            {
                bool isHalfConnection = _SessionProperties.IsOneSideConnectedOneSideSimulated();

                EarSide firmwareUpdateAvailableSide = await GetFirmwareUpdateAvailableSide();
                bool isFirmwareUpdateAvailable = firmwareUpdateAvailableSide != EarSide.None;

                // With one side simulated, or no side older than its package, fitting continues
                // without offering an update.
                if (isHalfConnection || !isFirmwareUpdateAvailable)
                {
                    firmwareUpdateActionResult = FirmwareUpdateActionResult.ContinueToFitting;
                }
                else
                {
                    if (CanUpdateFirmware())
                    {
                        // Here the update is offered but not forced, because both ears already
                        // share the same major and minor version.
                        firmwareUpdateActionResult = FirmwareUpdateActionResult.AllowUpdate;
                    }
                    else
                    {
                        firmwareUpdateActionResult = FirmwareUpdateActionResult.ContinueToFitting;
                    }
                }
            }

            CyveZoLogger.Instance.Log($"FirmwareUpdate:: FirmwareUpdateActionResult={firmwareUpdateActionResult}", Category.Information);
            return firmwareUpdateActionResult;
        }

        private bool CanUpdateBasedOnConnectionType()
        {
            // Updating is allowed only when IsTAInSession is false.
            return !_SessionProperties.IsTAInSession;
        }

        private async Task CreateFirmwareUpdateData(EarSide side)
        {
            // For Both, the method recurses into each ear. The recursion then reaches the monaural
            // branch below once per ear.
            if (side.IsBinaural())
            {
                await CreateFirmwareUpdateData(EarSide.Left);
                await CreateFirmwareUpdateData(EarSide.Right);
            }

            if (side.IsMonaural())
            {
                CyveZoLogger.Instance.Log($"CreateFirmwareUpdateData for {side}");
                // The original version comes from the device session and is null if the side is
                // not connected. The target version is read from the RFU package, and each is
                // stored as a string or null.
                Version originalVersion = GetDeviceFirmwareVersion(side);
                Version targetVersion = await GetJALLERIXDeviceFirmwareVersion(side);

                var product = _SessionProperties.GetActiveProduct(side);
                if (product != null)
                {
                    product.FirmwareUpdateData = new FirmwareUpdateData()
                    {
                        OriginalFirmwareVersion = originalVersion?.ToString(),
                        TargetFirmwareVersion = targetVersion?.ToString(),
                        FirmwareUpdateDate = DateTime.Now.ToString(DATE_FORMAT, CultureInfo.InvariantCulture)
                    };
                }
            }
        }

        /// <summary>
        /// Is Device Firmware Version Older Than the latest firmware version in RFU package 
        /// </summary>
        /// <param name="side">Earside to fetch device firmware version</param>
        /// <returns></returns>
        private async Task<bool> IsDeviceFirmwareVersionOlder(EarSide side)
        {
            bool isDeviceOlderVersion = false;

            if (side.IsBinaural())
            {
                // For binaural input, the two ears are combined with OR, so one older ear is
                // enough.
                isDeviceOlderVersion |= await IsDeviceFirmwareVersionOlder(EarSide.Right);
                isDeviceOlderVersion |= await IsDeviceFirmwareVersionOlder(EarSide.Left);
            }

            if (side.IsMonaural())
            {
                Version connectedDeviceVersion = GetDeviceFirmwareVersion(side);
                Version rfuPackageDeviceVersion = await GetJALLERIXDeviceFirmwareVersion(side);

                if (connectedDeviceVersion != null && rfuPackageDeviceVersion != null)
                {
                    // If either version is missing, the result stays false. For example, a
                    // connected 1.4.2 against a package 1.5.0 is older.
                    isDeviceOlderVersion = connectedDeviceVersion < (rfuPackageDeviceVersion);
                }
            }
            return isDeviceOlderVersion;
        }

        /// <summary>
        /// Is Device MajorFirmware Version Different Than the latest firmware version in RFU package 
        /// </summary>
        /// <param name="side">Earside to fetch device firmware version</param>
        /// <returns></returns>
        private async Task<bool> IsDeviceMajorFirmwareVersionDifferent(EarSide side)
        {
            bool isDeviceMajorVersionDifferent = false;

            if (side.IsBinaural())
            {
                isDeviceMajorVersionDifferent |= await IsDeviceMajorFirmwareVersionDifferent(EarSide.Right);
                isDeviceMajorVersionDifferent |= await IsDeviceMajorFirmwareVersionDifferent(EarSide.Left);
            }

            if (side.IsMonaural())
            {
                Version connectedDeviceVersion = GetDeviceFirmwareVersion(side);
                Version rfuPackageDeviceVersion = await GetJALLERIXDeviceFirmwareVersion(side);

                if (connectedDeviceVersion != null && rfuPackageDeviceVersion != null)
                {
                    // Only the major number is compared. For example, 2.9 against 3.0 differs,
                    // while 3.1 against 3.4 does not.
                    isDeviceMajorVersionDifferent = connectedDeviceVersion.Major != (rfuPackageDeviceVersion.Major);
                }
            }
            return isDeviceMajorVersionDifferent;
        }

        internal Task SetDeviceFirmwareVersion(EarSide side)
        {
            return _DeviceUpdate.SetDeviceFirmwareVersionAsync(side);
        }

        private async Task<bool> IsMajorOrMinorFirmwareMismatchAsync()
        {
            bool isMismatch = false;
            // These versions come from the device update layer rather than the device session used
            // by IsConnectedDevicesFirmwareMatching. Both results are logged together.
            var leftHIVersion = await _DeviceUpdate.GetFirmwareVersionForConnectedDeviceAsync(EarSide.Left);
            var rightHIVersion = await _DeviceUpdate.GetFirmwareVersionForConnectedDeviceAsync(EarSide.Right);

            if (leftHIVersion != null && rightHIVersion != null)
            {
                // A mismatch needs both versions; for example, 2.3 and 2.4 mismatch, while 2.3.0
                // and 2.3.5 do not.
                isMismatch = (leftHIVersion.Major != rightHIVersion.Major) ||
                             (leftHIVersion.Minor != rightHIVersion.Minor);
            }
            var isConnectedDevicesFirmwareMatching = IsConnectedDevicesFirmwareMatching();
            CyveZoLogger.Instance.Log($"FirmwareUpdate:: isConnectedDevicesFirmwareMisMatching={!isConnectedDevicesFirmwareMatching} isMismatch={isMismatch}", Category.Information);
            return isMismatch;
        }

        private void LogBatteryLevel(EarSide side = EarSide.Both)
        {
            if (side == EarSide.None)
            {
                return;
            }

            // Both is split into two single-ear calls. None logs nothing, and sides that are not
            // connected are skipped below.
            if (side == EarSide.Both)
            {
                LogBatteryLevel(EarSide.Left);
                LogBatteryLevel(EarSide.Right);
                return;
            }

            if (_DeviceConnect.ConnectedSide.ContainsSide(side))
            {
                bool batteryIsOK = _SessionProperties.IsBatteryOK(side);
                int? batteryLevel = _SessionProperties.GetBatteryLevel(side);
                string batteryLevelStrPostfix = batteryLevel.HasValue ? $" BatteryLevel={batteryLevel.Value}" : string.Empty;

                // A battery reported as not OK is logged as a warning; the level is appended only
                // when one is known.
                Category category = batteryIsOK ? Category.Information : Category.Warning;
                CyveZoLogger.Instance.Log($"FirmwareUpdate:: Battery Level for {side} IsOK={batteryIsOK}{batteryLevelStrPostfix}", category);
            }
        }
    }
}
