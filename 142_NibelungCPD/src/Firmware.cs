/*
 * Decides whether a NoahLINK Wireless firmware package applies to a device and runs the update.
 * Both the checks and the update first require a BLE-capable PIC. An update is applicable when it
 * is newer than the PIC firmware or repairs a PIC/nRF version mismatch; DoUpdate also proceeds
 * when AllowDowngrade is set. DoUpdate closes the device, runs the updater against its path while
 * passing progress to the user callback, then reopens the device if it was open and invalidates
 * the device info.
 */
using System;
using System.Diagnostics;
using System.IO;
using NLog;
using Nibelung.CPD.Exceptions;
using Nibelung.CPD.Helpers;

namespace Nibelung.CPD
{
    /// <inheritdoc />
    internal class Firmware : IFirmware
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IPicInfo _picInfo;
        private readonly DeviceInfo _deviceInfo;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CyveZo.Nibelung.Core.Device.IDevice _device;

        internal bool AllowDowngrade { get; set; }

        /// <summary>
        /// A null PIC info counts as incompatible, so each public method stops early without one.
        /// </summary>
        private bool IsCompatibleAirLink => _picInfo?.IsBle == true;

        internal Firmware(IPicInfo picInfo, DeviceInfo deviceInfo, CyveZo.Nibelung.Core.Device.IDevice device)
        {
            if (deviceInfo == null)
            {
                throw new ArgumentNullException(nameof(deviceInfo));
            }
            //_picInfo can be null
            _picInfo = picInfo;
            _deviceInfo = deviceInfo;
            _device = device ?? throw new ArgumentNullException(nameof(device));
        }

        public bool ShouldUpdateTo(string updFilename)
        {
            if (updFilename == null)
            {
                throw new ArgumentNullException(nameof(updFilename));
            }

            // Returns false before the file is read, so no file access happens for an incompatible
            // device.
            if (!IsCompatibleAirLink)
            {
                return false;
            }
            return ShouldUpdateTo(File.ReadAllBytes(updFilename));
        }

        public bool ShouldUpdateTo(byte[] updManifest)
        {
            if (updManifest == null)
            {
                throw new ArgumentNullException(nameof(updManifest));
            }
            if (!IsCompatibleAirLink)
            {
                return false;
            }

            // Unpacking may throw for content that fails its checks; only the version is used
            // here.
            var upd = UpdFileLoader.UnpackUpd(updManifest);
            return IsUpdateApplicable(_picInfo, _deviceInfo, upd.Version);
        }

        public void DoUpdate(string updFilename, UpdateProgressCallback updateCallback)
        {
            if (updFilename == null)
            {
                throw new ArgumentNullException(nameof(updFilename));
            }
            CheckCompatibleAirLink();
            DoUpdate(File.ReadAllBytes(updFilename), updateCallback);
        }

        public void DoUpdate(byte[] updContent, UpdateProgressCallback updateCallback)
        {
            // A null callback becomes a no-op, so the progress handler can always invoke it.
            updateCallback = updateCallback ?? ((p, s) => {});
            if (updContent == null)
            {
                throw new ArgumentNullException(nameof(updContent));
            }
            CheckCompatibleAirLink();
            var upd = UpdFileLoader.UnpackUpd(updContent);
            if (!IsUpdateApplicable(_picInfo, _deviceInfo, upd.Version) && !AllowDowngrade &&
                !IsFirmwareMismatchUpgrade(_picInfo, _deviceInfo, upd.Version))
            {
                throw new FirmwareUpdateException("Update not applicable");
            }

            var wasInitialized = _device.IsInitialized;
            // The device is closed before the updater runs, because the updater receives only the
            // device path. The finally block reopens it only if it was open before.
            _device.Close();
            var horn2Updater = new CyveZo.Nibelung.Updater.Horn2Updater(upd.UpdateData, null, _device.DevicePath);
            EventHandler<CyveZo.Nibelung.Updater.Airlink2UpdateProgressEventArgs> progressHandler = (sender, args) =>
            {
                // Status codes passed to the user: -1 for an error, 0 while in progress, 1 once
                // 100 percent or more is reached.
                int statusCode;
                if (args.IsError)
                {
                    statusCode = -1;
                }
                else if (args.PercentageComplete < 100)
                {
                    statusCode = 0;
                }
                else
                {
                    statusCode = 1;
                }
                InvokeUserCallback(updateCallback, args.PercentageComplete, statusCode);
            };
            horn2Updater.Progress += progressHandler;
            try
            {
                // ReSharper disable once UnusedVariable
                const bool wait = true;
                horn2Updater.RunHorn2ToHorn2Updater(wait, false);
            }
            catch (Exception exception)
            {
                // Any failure is rethrown wrapped in UpdaterException; the finally block still
                // detaches the handler and restores the device state.
                throw new CyveZo.Nibelung.Updater.UpdaterException("Update failed", exception);
            }
            finally
            {
                horn2Updater.Progress -= progressHandler;
                if (wasInitialized)
                {
                    _device.Initialize();
                }
                // Invalidated after every attempt, whether it succeeded or not.
                _deviceInfo.Invalidate();
            }
        }

        private static void InvokeUserCallback(UpdateProgressCallback callback, int percentage, int statusCode)
        {
            try
            {
                // Completion is always reported as 100 percent, whatever figure the updater gave.
                if (statusCode == 1)
                {
                    percentage = 100;
                }
                callback(percentage, statusCode);
            }
            catch (Exception exception)
            {
                // Exceptions from the user callback are logged and swallowed so they cannot break
                // off the update.
                Logger.Error(exception, "Exception in User Updater-Callback handler : {0}", exception.Message);
            }
        }

        private static bool IsUpdateApplicable(IPicInfo picInfo, DeviceInfo deviceInfo, Version updateVersion)
        {
            // Example: with PIC at 2.0, an update to 2.1 gives true; an update to 2.0 with nRF
            // also at 2.0 gives false.
            return picInfo == null || updateVersion > picInfo.Version ||
                   IsFirmwareMismatchUpgrade(picInfo, deviceInfo, updateVersion);
        }

        private static bool IsFirmwareMismatchUpgrade(IPicInfo picInfo, DeviceInfo deviceInfo, Version updateVersion)
        {
            if (picInfo == null || deviceInfo == null)
            {
                return true;
            }

            // True only when PIC and nRF disagree and the update matches one of them. Example: PIC
            // 1.4 with nRF 1.5 accepts 1.5 or 1.4 but rejects 1.6 here, though 1.6 still passes
            // IsUpdateApplicable because it is newer than 1.4.
            return  picInfo.Version != deviceInfo.NrfVersion &&
                   (picInfo.Version == updateVersion ||
                   deviceInfo.NrfVersion == updateVersion);
        }

        private void CheckCompatibleAirLink()
        {
            if (!IsCompatibleAirLink)
            {
                Logger.Error("Not a compatible NoahLINK Wireless");
                throw new FirmwareUpdateException("Not a compatible NoahLINK Wireless");
            }
        }
    }
}
