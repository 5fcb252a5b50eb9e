/*
 * Finds firmware update package files in folders named in configuration, reads them, checks their
 * certificate and data, and returns accessory or device update packages or their versions.
 * Accessory lookups search the install and download folders together, then check the package
 * against a BleIdentifier built from the accessory name. Device lookups first ask the product
 * catalog for the latest firmware image, search the install folders, then search the download
 * folders and prefer a hit there. Errors while reading or checking a file, and any error in the
 * device lookup, are logged and give a null result instead of being thrown.
 */
using DRANOZA.Markets.Products;
using DRANOZA.ProductCatalog.Interfaces;
using DRANOZA.Rfu.Service.Client.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CyveZo.Ratatosk.Communication.Accessories.Ble;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.Transform.Parsers;

namespace DRANOZA.Updates.FW.Services.Common
{
    /// <summary>
    /// Holds only injected services and a disposed flag, so calls share no mutable lookup state.
    /// </summary>
    internal class RfuPackageService : IRfuPackageService, IDisposable
    {
        #region private attributes
        private readonly IConfiguration _Configuration;
        private readonly IProductCatalog _ProductCatalog;
        private readonly IRfuClientService _RfuClientService;
        private readonly ILogger<RfuPackageService> _Logger;
        /// <summary>
        /// Lets the body of Dispose(bool) run only once; no other member reads it.
        /// </summary>
        private bool _Disposed;
        #endregion

        #region constructor
        /// <summary>
        /// Each null dependency is rejected with ArgumentException before any field is set.
        /// </summary>
        public RfuPackageService(IConfiguration configuration, IProductCatalog productCatalog, IRfuClientService rfuClientService, ILogger<RfuPackageService> logger) {

            if (configuration == null) { throw new ArgumentException("Configuration cannot be null"); }
            if (productCatalog == null) { throw new ArgumentException("ProductCatalog cannot be null"); }
            if (rfuClientService == null) { throw new ArgumentException("RfuClientService cannot be null"); }
            if (logger == null) { throw new ArgumentException("Logger cannot be null"); }

            _Configuration = configuration;
            _ProductCatalog = productCatalog;
            _RfuClientService = rfuClientService;
            _Logger = logger;
        }
        #endregion

        #region IRfuPackageService
        /// <summary>
        /// Returns an accessory Rfu package version
        /// </summary>
        /// <returns>System.Version</returns>
        public async Task<Version> GetAccessoryRfuPackageVersion(string accessoryName) {
            Version version = null;
            // A missing file and a package that fails validation both give null here, so callers
            // cannot tell them apart.
            var updatePackage = await this.GetAccessoryRfuPackage(accessoryName);
            if (updatePackage != null) { version = updatePackage.Version; }
            return version;
        }

        /// <summary>
        /// Returns an accessory Rfu package
        /// </summary>
        /// <returns>AccessoryUpdatePackage</returns>
        public async Task<AccessoryUpdatePackage> GetAccessoryRfuPackage(string accessoryName) {
            AccessoryUpdatePackage updatePackage = null;
            // Install folders come first, then download folders, with duplicates removed; null if
            // either setting is missing.
            IList<string> folders = this.GetRfuFolders("Rfu:AllFolders");
            if (folders != null) {
                // Both flags are false here, as in the install-folder search of the device path;
                // the download search passes true for the first.
                var rfuFile = await _RfuClientService.GetProductUpdatePackageAsync(folders, accessoryName, false, false);
                if (rfuFile != null) {
                    updatePackage = await this.ReadAccessoryRfuPackage(rfuFile, accessoryName);
                }
            }
            return updatePackage;
        }

        /// <summary>
        /// Returns a device rfu package version
        /// </summary>
        /// <returns>Version</returns>
        public async Task<Version> GetDeviceRfuPackageVersion(string cdiName) {
            Version version = null;
            var updatePackage = await this.GetDeviceRfuPackage(cdiName);
            if (updatePackage != null) {
                var firmwareVersion = updatePackage.FirmwareVersion;
                if (!string.IsNullOrEmpty(firmwareVersion)) {
                    // A null or empty FirmwareVersion leaves the result null instead of calling
                    // the parser.
                    version = DeviceFirmwareVersionParser.ParseFirmwareVersionString(firmwareVersion);
                }
            }
            return version;
        }


        /// <summary>
        /// Returns a device rfu package
        /// </summary>
        /// <returns>DeviceUpdatePackage</returns>
        public async Task<DeviceUpdatePackage> GetDeviceRfuPackage(string cdiName) {
            DeviceUpdatePackage updatePackage = null;
            try {
                // Null when cdiName is empty or the catalog has no image for it.
                var stringVersion = await this.GetLatestCDI(cdiName);

                // The catalog's Name with .0.0.0.0 appended is passed through StringVersion, and
                // its FullName becomes the name searched in the install folders; if the catalog
                // returned nothing, only the suffix is passed.
                cdiName = new StringVersion(stringVersion?.Name + ".0.0.0.0")?.FullName; //Get The Latest CDI e.g RIC3005E 
                IList<string> folders = this.GetRfuFolders("Rfu:InstallFolders");
                if (folders != null && cdiName != null) {
                    var rfuFile = await _RfuClientService.GetProductUpdatePackageAsync(folders, cdiName, false, false);


                    if (!string.IsNullOrWhiteSpace(rfuFile)) {
                        // The install hit's file name without extension becomes the name for the
                        // download search, so a file at folder/name.ext makes the download search
                        // look for name.
                        cdiName = Path.GetFileNameWithoutExtension(rfuFile);
                    }
                    else {
                        _Logger.LogWarning($"No rfu file found in the install folder for {stringVersion?.FullName}. Start looking for highest minor CDI update download folder");
                        // Falls back to the catalog's full name so the download folders can still
                        // be searched.
                        cdiName = stringVersion?.FullName;//if no rfu if found try the download folder
                    }


                    // Runs even after an install hit, so a newer download can take the install
                    // file's place.
                    folders = this.GetRfuFolders("Rfu:DownloadFolders");
                    if (folders != null && cdiName != null) {
                        var downloadFile = await _RfuClientService.GetProductUpdatePackageAsync(folders, cdiName, true, false);
                        if (!string.IsNullOrWhiteSpace(downloadFile)) {
                            // A download hit replaces the install hit; an empty result keeps the
                            // install file.
                            rfuFile = downloadFile;
                        }
                    }

                    // cdiName here is the name from the install hit or the catalog fallback, and
                    // is used only for logging inside the reader.
                    if (!string.IsNullOrWhiteSpace(rfuFile) && cdiName != null) {
                        updatePackage = await this.ReadDeviceRfuPackage(rfuFile, cdiName);
                    }
                }



            }
            catch (Exception ex) {
                // Catches every failure in the device path; the logged cdiName may already be the
                // rewritten name, not the caller's argument.
                _Logger.LogError($"Unable to get package for {cdiName} {ex}");
            }


            return updatePackage;
        }



        #endregion

        #region helpers
        /// <summary>
        /// Returns the RfuFoolders from app setting.
        /// </summary>
        /// <returns>all, install or download folders, else null</returns>
        private IList<string> GetRfuFolders(string folderType) {
            IList<string> folders = null;
            // Reads a comma-separated setting and drops blank entries without trimming the others,
            // so "A,,B" gives A and B but "A, B" keeps " B"; a missing key gives null.
            var installfolders = _Configuration?.GetSection("Rfu:InstallFolders")?.Value?.Split(',')?.Where(s => !string.IsNullOrWhiteSpace(s))?.ToList();
            var downloadfolders = _Configuration?.GetSection("Rfu:DownloadFolders")?.Value?.Split(',')?.Where(s => !string.IsNullOrWhiteSpace(s))?.ToList();

            // If either setting is missing, the combined list is null even when the other one has
            // folders.
            if (folderType == "Rfu:AllFolders" && installfolders != null && downloadfolders != null) { folders = installfolders.Concat(downloadfolders).ToList(); }
            if (folderType == "Rfu:InstallFolders") { folders = installfolders; }
            if (folderType == "Rfu:DownloadFolders") { folders = downloadfolders; }
            // Removes duplicate paths; any folderType other than the three keys falls through to
            // null.
            folders = folders?.Distinct().ToList();
            return folders;
        }

        /// <summary>
        /// Read specific Accessory Rfu package from file
        /// </summary>
        /// <returns>AccessoryUpdatePackage</returns>
        private async Task<AccessoryUpdatePackage> ReadAccessoryRfuPackage(string rfuFile, string deviceName) {
            AccessoryUpdatePackage updatePackage = null;
            try {
                if (!string.IsNullOrEmpty(rfuFile)) {
                    // A path that does not exist returns null without a log entry.
                    if (File.Exists(rfuFile)) {

                        using StreamReader sr = new(rfuFile);
                        string packageContent = await sr.ReadToEndAsync();  //get the json file
                        // The raw JSON is parsed once for the signature checks and then again by
                        // the factory into the accessory package.
                        var deviceUpdatePackageData = this.GetDeviceUpdatePackageData(packageContent);
                        if (this.IsValidFirmwareUpdatePackage(deviceUpdatePackageData)) {
                            var accessoryUpdatePackages = new AccessoryUpdatePackageFactory();
                            var accessoryRfuPackage = accessoryUpdatePackages.CreateFromJson(packageContent);
                            var bleIdentifier = new BleIdentifier(deviceName);
                            // Only ValidUpdate is accepted; any other result returns null without
                            // a log entry.
                            var validationResult = accessoryRfuPackage.CheckIfPackageIsValidUpdateForDevice(bleIdentifier);
                            if (validationResult == AccessoryUpdatePackageValidationResult.ValidUpdate) {
                                updatePackage = accessoryRfuPackage;
                                _Logger.LogInformation($"Successfully validated package for {deviceName} from {rfuFile}");
                            }
                        }
                        else {
                            // Logged only when the certificate or data check fails, not when the
                            // device check rejects the package.
                            _Logger.LogWarning($"Cannot create/validate package for {deviceName} from {rfuFile}");
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Read, parse and factory errors all end here and give null.
                _Logger.LogError($"Cannot create/validate package for {deviceName} from {rfuFile} {ex}");
            }
            return updatePackage;
        }

        /// <summary>
        /// Returns true if FirmwareUpdatePackageData has Valid Signature
        /// </summary>
        private bool IsValidFirmwareUpdatePackage(FirmwareUpdatePackageData firmwareUpdatePackageData) {
            // Short-circuits in order: null data, then certificate, then RFU data, so later checks
            // never see null.
            return firmwareUpdatePackageData != null && firmwareUpdatePackageData.IsPackageCertificateValid() && firmwareUpdatePackageData.IsRFUPackageDataValid();
        }

        /// <summary>
        /// Returns device update package data the package content
        /// </summary>
        private FirmwareUpdatePackageData GetDeviceUpdatePackageData(string packageContent) {
            FirmwareUpdatePackageData deviceFirmwareUpdatePackageData = null;
            if (!string.IsNullOrEmpty(packageContent)) {
                // Empty content gives null, which the validity check then treats as invalid.
                deviceFirmwareUpdatePackageData = new FirmwareUpdatePackageData(packageContent);
            }
            return deviceFirmwareUpdatePackageData;
        }

        /// <summary>
        /// Read specific device Rfu package from file
        /// </summary>
        /// <returns>DeviceUpdatePackage</returns>
        private async Task<DeviceUpdatePackage> ReadDeviceRfuPackage(string rfuFile, string cdiName) {
            DeviceUpdatePackage updatePackage = null;
            try {
                if (!string.IsNullOrEmpty(rfuFile)) {
                    if (File.Exists(rfuFile)) {
                        using StreamReader sr = new(rfuFile);
                        string packageContent = await sr.ReadToEndAsync();  //get the json file 
                        var deviceUpdatePackageData = this.GetDeviceUpdatePackageData(packageContent);
                        if (this.IsValidFirmwareUpdatePackage(deviceUpdatePackageData)) {
                            // The device package is built only from FirmwareData; the rest of the
                            // parsed data is discarded.
                            updatePackage = new(deviceUpdatePackageData?.FirmwareData);
                        }
                    }
                }
            }
            catch (Exception ex) {
                // cdiName is used only in this message.
                _Logger.LogError($"Cannot create/validate package for {cdiName} from {rfuFile} {ex}");
            }



            return updatePackage;
        }

        /// <summary>
        /// Get Latest CDI version 
        /// </summary>
        private async Task<StringVersion?> GetLatestCDI(string cdiName) {
            StringVersion? latestStringVersion = null;
            if (!string.IsNullOrEmpty(cdiName)) {
                // Asks the catalog for the newest firmware image matching cdiName; null means none
                // was found.
                var latestDevice = await _ProductCatalog.GetLatestDeviceFirmwareImage(cdiName);
                if (latestDevice != null) {

                    // Wraps the image's Firmware value so the caller can read its Name and
                    // FullName.
                    latestStringVersion = new StringVersion(latestDevice.Firmware); //Get The Latest CDI e.g RIC3005E 
                }

            }
            return latestStringVersion;
        }
        #endregion


        #region dispose
        public void Dispose() {
            this.Dispose(true);
            // Called after Dispose(true) so the finalizer is skipped for an object already
            // disposed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only sets the flag; the injected services are not disposed here, since the container
        /// that created them owns them.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!_Disposed) {
                _Disposed = true;
            }
        }
        #endregion
    }

}
