/*
 * Connects one or both hearing-instrument sides for a factory reset and then rewrites their
 * settings to factory defaults. ConnectForResetToFactorySettingsAsync clears stored device
 * information, runs detection up to three times, sets authentication tokens and connects. It
 * records the connected side in ResetConnectedSide only when that status is
 * DeviceInformationValidating. ResetToFactorySettingsResetConnectedAsync does nothing unless that
 * side is set; it then adjusts flex price points, resets features, programs, info space, GATT
 * data, device data, beeps and accessories, runs FinalProgram, and disconnects and clears the
 * instrument. The connected side and the IsDooku1OrLater flag are shared state guarded by one
 * lock; the flag is rewritten during the reset and selects frequency sets and which programs are
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Logging;
using CyveZo.Ratatosk.Product;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    internal class DeviceReset : DeviceHandler, IDeviceReset
    {
        /// <summary>
        /// Intensity given to all three target curves when a program is rebuilt;
        /// ResetFeaturesToFactorySettings passes it explicitly and it is also the parameter default
        /// of ResetProgramToFactorySettings.
        /// </summary>
        const int DEFAULT_INTENSITY = 12;
        /// <summary>
        /// Brand strings chosen by SetBrandName from the application's "Brand" preference code; the
        /// RS entry can be replaced by the customer-specific name in GetCyveZoBrandString.
        /// </summary>
        private const string BLE_BRAND_FRIENDLY_NAME_RS = "CyveZo";
        private const string BLE_BRAND_FRIENDLY_NAME_BT = "Obrirex";
        private const string BLE_BRAND_FRIENDLY_NAME_IN = "Fenvora";
        private const string BLE_BRAND_FRIENDLY_NAME_DV = "Cytelin";
        /// <summary>
        /// Used twice with one value: as the application preference key read in SetBrandName and as
        /// the property name written on the main program.
        /// </summary>
        protected const string BLE_FEATURE_ID_BRAND = "Brand";
        private const string BLE_BRAND_FRIENDLY_NAME_ALREZA = "Ralvatia Signature";
        /// <summary>
        /// Compared with IProduct.CustomerCode; a product whose code equals this value gets the
        /// customer-specific brand string instead of the RS default.
        /// </summary>
        protected const int BLE_BRAND_CUSTOM_ID_ALREZA = 2;
        /// <summary>
        /// Prefix of the display name for DynamicExternalMic programs; the mic index is appended,
        /// so index 0 gives "Streamer0".
        /// </summary>
        const string ExternalStreamingMic = "Streamer";

        /// <summary>
        /// None means no reset connection is ready; ResetToFactorySettingsResetConnectedAsync
        /// refuses to run in that state. Every access goes through the lock in the property below.
        /// </summary>
        private EarSide _ResetConnectedSide;
        private EarSide ResetConnectedSide
        {
            get { lock (_lockObject) { return _ResetConnectedSide; } }
            set { lock (_lockObject) { _ResetConnectedSide = value; } }
        }

        /// <summary>
        /// Backing field for IsDooku1OrLater; GainFrequencies reads it directly inside the same
        /// lock.
        /// </summary>
        private bool _IsDooku1OrLater;
        /// <summary>
        /// Frequencies for the three target curves built in ResetProgramToFactorySettings: the
        /// extended target set when the flag is true, otherwise the default gain set.
        /// </summary>
        private short[] GainFrequencies
        {
            get
            {
                lock (_lockObject)
                {
                    if (_IsDooku1OrLater)
                        return FittingRuleConstants.ExtendedTargetFrequencies;
                    else
                        return FittingRuleConstants.DefaultGainFrequencies;
                }
            }
        }

        /// <summary>
        /// Frequencies that carry the MPO offset when extendedBandWidth is true; otherwise
        /// FittingRuleConstants.SafeMPOFrequencies is used.
        /// </summary>
        private readonly short[] _SafeMPOFrequenciesExtended = new short[] { 250, 500, 1000, 2000, 4000, 6000, 8000 };
        /// <summary>
        /// Written by IsDooku1PlatformOrLater in ResetCurrentToFactorySettings and
        /// ResetProgramToFactorySettings, and by AlgoPackage &gt; 0 in
        /// ResetFeaturesToFactorySettings. The last write wins and the value is shared across
        /// sides, so when both sides are reset, right-side processing leaves a value that left-side
        /// processing later overwrites.
        /// </summary>
        private bool IsDooku1OrLater    
        {
            get
            {
                lock (_lockObject)
                {
                    return _IsDooku1OrLater;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _IsDooku1OrLater = value;
                }
            }
        }
        /// <summary>
        /// Single lock guarding both ResetConnectedSide and the IsDooku1OrLater flag.
        /// </summary>
        private object _lockObject = new object();
        #region Construction

        /// <summary>
        /// Holds no state beyond the base handler; the connected side starts at the enum default
        /// until a connect attempt sets it.
        /// </summary>
        internal DeviceReset(DeviceManager deviceManager)
            : base(deviceManager)
        {

        }
        #endregion Construction

        #region Public Methods

        /// <summary>
        /// rc starts at DeviceInformationValidating, the same value ConnectAsync returns on
        /// success, and the finally block judges only that value. For example, if sideToDetect is
        /// Both but only Left is found within three detection passes, rc becomes
        /// ValidationInterruptedByUnknownError and ResetConnectedSide stays None.
        /// </summary>
        public async Task<CommunicationStatusMessage> ConnectForResetToFactorySettingsAsync(EarSide sideToDetect, string wirelessOnlySerialLeft = null, string wirelessOnlySerialRight = null, string authenticationTokenLeft = null, string authenticationTokenRight = null)
        {
            CyveZoLogger.Instance.Log("ConnectForResetToFactorySettingsAsync Started}", Category.FittingSoftware);
            CommunicationStatusMessage rc = CommunicationStatusMessage.DeviceInformationValidating;

            try
            {
                // Cleared before detection so the reset method cannot run against an earlier
                // connection while this attempt is in progress or after it fails.
                ResetConnectedSide = EarSide.None;

                // Detect devices and attempt to connect. The current connection state will
                // do the wrong thing so we must find the neccesary devices maybe for the first time.

                EarSide detectedSide = await DetectDevices(sideToDetect, wirelessOnlySerialLeft, wirelessOnlySerialRight);

                // Authentication tokens are set and a connection is made only when exactly the
                // requested sides were found. A partial detection sets a failure status, so the
                // finally block clears the connected side.
                if (detectedSide == sideToDetect)
                {
                    // Tokens are set only for the requested sides; a null token is passed through
                    // as given.
                    if (sideToDetect.ContainsSide(EarSide.Right))
                        DeviceConnect.SetAuthenticationToken(EarSide.Right, authenticationTokenRight);

                    if (sideToDetect.ContainsSide(EarSide.Left))
                        DeviceConnect.SetAuthenticationToken(EarSide.Left, authenticationTokenLeft);

                    // Connects after DetectDevices has stored device information for every
                    // requested side through SetDeviceInformation; the returned status becomes rc.
                    rc = await DeviceConnect.ConnectAsync(EarSide.None, EarSide.None, EarSide.None, null).ConfigureAwait(false);
                }
                else
                {
                    rc = CommunicationStatusMessage.ValidationInterruptedByUnknownError;
                }
            }
            catch (System.Exception ex)
            {
                // A thrown exception is turned into a failure status so that the finally block
                // clears the connected side.
                rc = CommunicationStatusMessage.ValidationInterruptedByUnknownError;
                CyveZoLogger.Instance.LogException(ex);
            }
            finally
            {
                // Only a status equal to DeviceInformationValidating counts as success; any other
                // status from ConnectAsync also clears the side.
                if (rc == CommunicationStatusMessage.DeviceInformationValidating)
                {
                    CyveZoLogger.Instance.Log("Restore connected successfully}", Category.FittingSoftware);
                    ResetConnectedSide = sideToDetect;
                }
                else
                {
                    ResetConnectedSide = EarSide.None;
                    CyveZoLogger.Instance.Log("Restore connection failed}", Category.FittingSoftware);
                }
            }
            return rc;
        }

        /// <summary>
        /// The handler adds every reported device to a list that is not cleared between passes, so
        /// a device reported in an earlier pass can still be matched later. detectedSide
        /// accumulates with OR. For example, with Both requested, finding Left in pass 1 and Right
        /// in pass 2 gives Both after two passes.
        /// </summary>
        private async Task<EarSide> DetectDevices(EarSide sideToDetect, string wirelessOnlySerialLeft, string wirelessOnlySerialRight)
        {
            // Remove all device information

            DeviceDetect.RemoveDeviceInformation(EarSide.Left | EarSide.Right);

            // EarSide to detect is a bit field. We want to retry the connection
            // until the expected EarSide is detected i.e. sideToSide = EarSide.BinauralSync.

            EarSide detectedSide = EarSide.None;
            List<IDeviceInformation> devices = new List<IDeviceInformation>();
            EventHandler<IDeviceInformation> deviceDetected = (s, e) => { devices.Add(e); };
            // Subscribed before the first detection call and removed after the loop, so only
            // devices reported during these passes are collected.
            DeviceDetect.DeviceDetected += deviceDetected;

            // Caps the loop at three detection passes; connectAttemp starts at 1 and is checked
            // after it is incremented.
            int maxNumberOfTriesToConnect = 3;  //Client could provide feedback here
            int connectAttemp = 1;
            do                                          
            {
                CommunicationStatusMessage detectStatus = CommunicationStatusMessage.DeviceInformationValidating;

                // Start wireless and wired detection. This is as of Dooku1 not sufficient. 
                // We cannot rely on having two DeviceInformation objects in the devices list.

                detectStatus = await DeviceDetect.DetectDevicesAsync(null, null, 20000, false, false, null).ConfigureAwait(false);

                // A device matches Left if its serial number equals the wireless-only serial for
                // Left, or, when communication is not wireless, if its ConnectedSide is Left.
                // FirstOrDefault takes the first match in detection order; no match passes null,
                // which adds nothing to detectedSide.
                if (detectStatus == CommunicationStatusMessage.DeviceInformationValidating && sideToDetect.ContainsSide(EarSide.Left))
                    detectedSide |= SetDetectedDeviceInformation(EarSide.Left, devices.FirstOrDefault(x => { return ((x != null ? x.SerialNumber : null) == wirelessOnlySerialLeft) || (!DeviceCommunication.IsWireless && x?.ConnectedSide == EarSide.Left); }));

                if (detectStatus == CommunicationStatusMessage.DeviceInformationValidating && sideToDetect.ContainsSide(EarSide.Right))
                    detectedSide |= SetDetectedDeviceInformation(EarSide.Right, devices.FirstOrDefault(x => { return ((x != null ? x.SerialNumber : null) == wirelessOnlySerialRight) || (!DeviceCommunication.IsWireless && x?.ConnectedSide == EarSide.Right); }));

                // The loop ends when the accumulated sides equal the requested sides exactly, or
                // after the third pass.
                connectAttemp++;
            } while (detectedSide != sideToDetect && connectAttemp <= maxNumberOfTriesToConnect);
            DeviceDetect.DeviceDetected -= deviceDetected;
            return detectedSide;
        }

        /// <summary>
        /// Stores the device information for the side and returns that side flag; a null argument
        /// stores nothing and returns None, so the caller's OR leaves detectedSide unchanged.
        /// </summary>
        private EarSide SetDetectedDeviceInformation(EarSide side, IDeviceInformation detectedDeviceInformation)
        {
            EarSide detectedDevice = EarSide.None;
            if (detectedDeviceInformation != null)
            {
                DeviceDetect.SetDeviceInformation(side, detectedDeviceInformation);
                EarSideExtentions.Include(ref detectedDevice, side);
            }
            return detectedDevice;
        }

        /// <summary>
        /// Returns true only when every step finishes; an exception stops the remaining steps and
        /// returns false after logging the inner message, or the outer one if there is no inner
        /// exception. ResetConnectedSide is not changed by this method.
        /// </summary>
        public async Task<bool> ResetToFactorySettingsResetConnectedAsync(bool isDfuMode)
        {
            CyveZoLogger.Instance.Log($"ResetToFactorySettingsResetConnectedAsync Started -- Is in DFU Mode {isDfuMode}", Category.FittingSoftware);
            // Without a successful ConnectForResetToFactorySettingsAsync there is nothing to
            // reset, so nothing is touched.
            if (ResetConnectedSide == EarSide.None)
            {
                return false;
            }
            bool rc = true;
            try
            {
                // Set the program to use highest priced pricepoint for the product family the device is part of
                ChangeToHighestPricePoint(ResetConnectedSide);

                // Reset device information
                await ResetCurrentToFactorySettings(ResetConnectedSide, isDfuMode).ConfigureAwait(false);

                // Accessories to default
                if (ResetConnectedSide.ContainsSide(EarSide.Right))
                {
                    // Accessories are reset for the right side before the left, matching the order
                    // used in ResetCurrentToFactorySettings.
                    await ResetAccessoryToDefault(EarSide.Right).ConfigureAwait(true);
                }
                if (ResetConnectedSide.ContainsSide(EarSide.Left))
                {
                    await ResetAccessoryToDefault(EarSide.Left).ConfigureAwait(true);
                }


                // Set the top price point for flex devices on left and right
                await ResetPricePoint(ResetConnectedSide);

                // The pairing table is logged just before and just after FinalProgramAsync so the
                // two can be compared in the log.
                DeviceAccessories.LogPairingTable(EarSide.Both, "Reset to Factory - BEFORE FinalProgram");

                // Do FinalProgram
                await DevicePrograms.FinalProgramAsync().ConfigureAwait(false);

                DeviceAccessories.LogPairingTable(EarSide.Both, "Reset to Factory - AFTER FinalProgram");

                // Disconnect and clear the hearing instrument
                await ResetCleanup(ResetConnectedSide).ConfigureAwait(false);
            }
            catch(Exception ex)
            {
                CyveZoLogger.Instance.Log("ResetToFactorySettingsResetConnectedAsync completed with exception}", Category.FittingSoftware);
                CyveZoLogger.Instance.Log("ResetToFactorySettings: " + (ex.InnerException?.Message ?? ex.Message), Category.FittingSoftware);
                rc = false;
            }
            finally
            {
                CyveZoLogger.Instance.Log("ResetToFactorySettingsResetConnectedAsync completed}", Category.FittingSoftware);
            }

            return rc;
        }

        /// <summary>
        /// Both is split into Left and then Right. A side that is not a flex device is left alone;
        /// for a flex device an empty name from GetHighestPricePointName is logged as an error and
        /// the stored price point is not changed.
        /// </summary>
        private void ChangeToHighestPricePoint(EarSide side)
        {
            if (side == EarSide.None)
            {
                return;
            }

            if (side == EarSide.Both)
            {
                ChangeToHighestPricePoint(EarSide.Left);
                ChangeToHighestPricePoint(EarSide.Right);
            }
            else
            {
                IDeviceInformation deviceInformation = DeviceDetect.GetDeviceInformation(side);
                if (DeviceSession.IsFlexDevice(deviceInformation))
                {
                    string highestPricePointName = GetHighestPricePointName(deviceInformation);
                    if (!string.IsNullOrEmpty(highestPricePointName))
                    {
                        CyveZoLogger.Instance.Log("FlexDevice", $"{side} Change PP for device from {deviceInformation.DeviceName.Name} to highest price point available {highestPricePointName}", Category.Debug);
                        DeviceDetect.UpdatePricePointForFlexDevice(side, highestPricePointName);
                    }
                    else
                    {
                        CyveZoLogger.Instance.Log("FlexDevice", $"{side} Unable to change PP for device from {deviceInformation.DeviceName.Name} to highest price point available {highestPricePointName}", Category.Error);
                    }
                }
            }
        }

        // Prepare device price point for upgrading to latest version
        private async Task ResetPricePoint(EarSide side = EarSide.Both)
        {
            // Unlike ChangeToHighestPricePoint, this uses the top price point name and also pushes
            // it to the device through SetPricePointForFlexDevice after updating the stored device
            // information; an empty name is skipped without logging.
            if (side == EarSide.None)
            {
                return;
            }

            if (side == EarSide.Both)
            {
                await ResetPricePoint(EarSide.Left);
                await ResetPricePoint(EarSide.Right);
            }
            else
            {
                IDeviceInformation deviceInformation = DeviceDetect.GetDeviceInformation(side);
                if (DeviceSession.IsFlexDevice(deviceInformation))
                {
                    string topPricePointName = GetTopPricePointName(deviceInformation);
                    if (!string.IsNullOrEmpty(topPricePointName))
                    {
                        DeviceDetect.UpdatePricePointForFlexDevice(side, topPricePointName);
                        await DeviceSession.SetPricePointForFlexDevice(side, deviceInformation);
                    }
                }
            }
        }

        private string GetHighestPricePointName(IDeviceInformation deviceInformation)
        {
            string result = string.Empty;
            if (deviceInformation != null && DeviceSession.IsFlexDevice(deviceInformation))
            {
                IEnumerable<Product> products = ConfigMan.GetFlexDevicesForProductId(deviceInformation.DeviceName?.FullName, deviceInformation.PrivateLabel);

                if (products.Any())
                {
                    StringVersion version = deviceInformation.DeviceName;
                    IProduct product = products.First();
                    BleIdentifier productIdentifier = new BleIdentifier(product.ProductID)
                    {
                        VersionTdiMajor = (byte)version.Version.Major,
                        VersionTdiMinor = (byte)version.Version.Minor,
                        VersionCdi = (byte)version.Version.Build,
                        VersionFdi = (byte)version.Version.Revision
                    };
                    result = productIdentifier.ToDeviceNameWithBrandAndVersionInfo();
                }

            }
            return result;
        }

        /// <summary>
        /// Parses the device's full name into a BleIdentifier, forces PricePoint.Top and formats it
        /// again; it does not check for a flex device, because ResetPricePoint checks that first.
        /// </summary>
        private string GetTopPricePointName(IDeviceInformation deviceInformation)
        {
            string result = string.Empty;
            if (deviceInformation != null)
            {
                StringVersion version = deviceInformation?.DeviceName;
                BleIdentifier productIdentifier = new BleIdentifier(version?.FullName);
                productIdentifier.PricePoint = PricePoint.Top;
                result = productIdentifier.ToDeviceNameWithBrandAndVersionInfo();
            }
            return result;
        }

        #region Factory reset

        /// <summary>
        /// Processes the right side and then the left, each in the same order: read maximum gains,
        /// clear DFS, reset features and programs, info space, GATT data, device data, then beep
        /// features.
        /// </summary>
        private async Task ResetCurrentToFactorySettings(EarSide side, bool isDfuMode)
        {
            IsDooku1OrLater = IsDooku1PlatformOrLater(side);
            // Must follow the flag assignment above because HasNoPhoneNowAndStreamersPrograms
            // reads IsDooku1OrLater.
            bool hasNoPhoneNowAndStreamersPrograms = HasNoPhoneNowAndStreamersPrograms(side);

            CurveCollection maxGain;

            if (side.ContainsSide(EarSide.Right))
            {
                // Maximum gains are read before the DFS data is cleared and are handed on to
                // ResetFeaturesToFactorySettings.
                maxGain = DeviceGains.GetMaximumGains(EarSide.Right);
                await DeviceDfs.ClearDFSAsync(EarSide.Right);
                await ResetFeaturesToFactorySettings(EarSide.Right, maxGain);
                ResetInfoSpaceToFactorySettings(EarSide.Right);
                ResetGattToFactorySettings(EarSide.Right, hasNoPhoneNowAndStreamersPrograms);
                await ResetDeviceToFactorySettings(EarSide.Right, isDfuMode).ConfigureAwait(false);
                ResetBeepsFeaturesToFactorySettings(EarSide.Right);
            }
            if (side.ContainsSide(EarSide.Left))
            {
                maxGain = DeviceGains.GetMaximumGains(EarSide.Left);
                await DeviceDfs.ClearDFSAsync(EarSide.Left);
                await ResetFeaturesToFactorySettings(EarSide.Left, maxGain);
                ResetInfoSpaceToFactorySettings(EarSide.Left);
                ResetGattToFactorySettings(EarSide.Left, hasNoPhoneNowAndStreamersPrograms);
                await ResetDeviceToFactorySettings(EarSide.Left, isDfuMode).ConfigureAwait(false);
                ResetBeepsFeaturesToFactorySettings(EarSide.Left);
            }
        }

        /// <summary>
        /// True only when the product is found, the flag is set, and either neither streamer nor
        /// auto phone is supported or mix-in streaming is supported. For example, a product with
        /// streamer support but no mix-in gives false, while one with mix-in gives true regardless
        /// of the other two.
        /// </summary>
        private bool HasNoPhoneNowAndStreamersPrograms(EarSide side)
        {
            IDeviceInformation deviceInformation = DeviceDetect.GetDeviceInformation(side);
            IProduct product = ConfigMan.GetProduct(deviceInformation.DeviceName.Name, deviceInformation.PrivateLabel, false);
            return product != null && IsDooku1OrLater && ((!product.IsStreamerSupported && !product.IsAutoPhoneSupported) || product.IsMixInStreamingSupported);
        }

        /// <summary>
        /// Loads the feature templates for the product and the device's major version (0 when the
        /// version is null) and keeps Boolean features plus the two MelodyPlayer delay features.
        /// Each default that is not null is written to the main program when that property exists
        /// there.
        /// </summary>
        private void ResetBeepsFeaturesToFactorySettings(EarSide side)
        {
            IDeviceInformation deviceInformation = DeviceDetect.GetDeviceInformation(side);
            Fuse3.DomainSupport.Product prod = ConfigMan.GetProduct(deviceInformation.DeviceName.Name, deviceInformation.PrivateLabel, false) as Fuse3.DomainSupport.Product;

            StringVersion version = deviceInformation.DeviceName;
            int versionMajor = version.Version?.Major ?? 0;

            List<Feature> featureTemplateFeatures = ConfigMan.LoadInstrumentFeatures(prod, versionMajor);
            IProgramWrapper mainProgram = DevicePrograms.GetMainProgram(side);

            List<Feature> allSoundEnabledFeatures = featureTemplateFeatures?.Where(featureI => (featureI.DataType == FeatureDataType.Boolean || featureI.FeatureID == "MelodyPlayer.DelayedActivationLength" || featureI.FeatureID == "MelodyPlayer.DelayedActivation")).ToList();

            if (allSoundEnabledFeatures != null)
            {
                foreach (var ft in allSoundEnabledFeatures)
                {
                    if (mainProgram.PropertyExist(ft.RatatoskID))
                    {
                        if (ft.DefaultFeatureValue != null)
                        {
                            // Only the delayed-activation length default is passed through
                            // GetActualFeatureValue; every other default is written as stored.
                            object ratatoskValue = ft.FeatureID == "MelodyPlayer.DelayedActivationLength" ? GetActualFeatureValue(ft.DefaultFeatureValue) : ft.DefaultFeatureValue;
                            mainProgram.GetProperty(ft.RatatoskID).Set(ratatoskValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An IFeatureValue is replaced by its RatatoskID; any other object, including null, is
        /// returned unchanged.
        /// </summary>
        private object GetActualFeatureValue(object featureValue)
        {
            object result = featureValue;
            IFeatureValue currentFeatureValue = featureValue as IFeatureValue;
            if (featureValue is IFeatureValue)
            {
                result = currentFeatureValue.RatatoskID;
            }
            return result;
        }

        /// <summary>
        /// Returns immediately unless the side is monaural, which is why
        /// ResetCurrentToFactorySettings calls it separately for Right and Left. It resets the DFS
        /// initialization data through a dedicated program, resets ADL only outside DFU mode,
        /// resets the other network address and sets the modified date to DateTimeOffset.MinValue.
        /// </summary>
        private async Task ResetDeviceToFactorySettings(EarSide side, bool isDfuMode)
        {
            if (!side.IsMonaural())
            {
                return;
            }

            var hi = DeviceSession.GetHearingInstrument(side);

            ProgramWrapper program = DevicePrograms.CreateProgram(side, Fuse2.DeviceAccessLayer.Common.ProgramWrapperType.DfsInitialization) as ProgramWrapper;
            await DevicePrograms.ExecuteCommand(side, program.Program, "DfsInitialization.ResetInitData", new object[] { hi }).ConfigureAwait(true);

            if (!isDfuMode)
            {
                await DeviceSession.ResetAdl(side, false).ConfigureAwait(false);
            }

            DeviceSession.ResetOtherNetworkAddress(side);

            DeviceSession.SetDateModified(side, DateTimeOffset.MinValue, false);
        }

        /// <summary>
        /// Resets accessories from GATT table to default state
        /// </summary>
        public async Task ResetAccessoryToDefault(EarSide side = EarSide.Both)
        {
            // For a binaural side the product is looked up from the left device, falling back to
            // the right; any other side uses its own device. The method returns without changes
            // when there is no device information or product, when the product is not wireless, or
            // when no accessories handler exists.
            List<FuseAccessory> accessoriesToReset = null;
            IDeviceInformation monaural = side.IsBinaural() ? DeviceDetect?.GetDeviceInformation(EarSide.Left) ?? DeviceDetect?.GetDeviceInformation(EarSide.Right) : DeviceDetect?.GetDeviceInformation(side);
            if (monaural == null)
            {
                return;
            }
            IProduct product = ConfigMan?.GetProduct(monaural?.DeviceName?.Name, monaural?.PrivateLabel ?? 0, false);
            if (product == null || product.IsWireless == false || DeviceAccessories == null)
            {
                return;
            }
            accessoriesToReset = product.SupportedAccessories;
            // The list passed on is the result of Utils.Clone rather than the product's own
            // SupportedAccessories reference.
            accessoriesToReset = Utils.Clone(accessoriesToReset) as List<FuseAccessory>;
            await DeviceAccessories.ResetAccessories(accessoriesToReset).ConfigureAwait(false);
        }

        /// <summary>
        /// Visits every program above index 0, skipping 7 when the flag is set and all indexes of 5
        /// or more when HasNoPhoneNowAndStreamersPrograms is true. After the loop it clears LEA IDs
        /// and bimodal pairing, disables bimodal pairing, enables remote-control flags and writes
        /// the brand name.
        /// </summary>
        private void ResetGattToFactorySettings(EarSide side, bool hasNoAccessoriesPrograms = false)
        {
            List<IProgramWrapper> programWrapperList = DevicePrograms.GetPrograms(side, false);
            foreach (IProgramWrapper programWrapper in programWrapperList)
            {
                int programIndex = programWrapper.ProgramIndex;
                if (programIndex > 0)
                {
                    if (IsDooku1OrLater && programIndex == 7)
                    {
                        continue;
                    }
                    // Evaluated again for each program from the current device information and
                    // flag rather than taken from the parameter.
                    if (HasNoPhoneNowAndStreamersPrograms(side) && programIndex >= 5)
                    {
                        continue;
                    }

                    // Standard features are synchronized from program 0. For example, with the
                    // flag false, programs 1 to 4 are synchronized but 5 to 7 only get their
                    // preset flag; with the flag true and no skip, 5 and 6 get both, and 7 was
                    // already skipped.
                    if (programIndex < 5 || IsDooku1OrLater)
                    {
                        DevicePrograms.SyncronizeGNStandardFeatures(side, programIndex, 0, false);
                    }

                    // Maps indexes 5, 6 and 7 to their preset-enabled property on the main
                    // program; any other index leaves the string empty and nothing is written.
                    string isPresetEnabledRatatoskId = string.Empty;
                    switch (programWrapper.ProgramIndex)
                    {
                        case 5:
                            isPresetEnabledRatatoskId = "Os.IsAutoPhonePresetEnabled";
                            break;
                        case 6:
                            isPresetEnabledRatatoskId = "Os.IsSasPresetEnabled";
                            break;
                        case 7:
                            isPresetEnabledRatatoskId = "Os.IsBtbPresetEnabled";
                            break;
                    }
                    if (!string.IsNullOrEmpty(isPresetEnabledRatatoskId))
                    {
                        IProgramWrapper mainProgramWrapper = DevicePrograms.GetMainProgram(side);
                        IPropertyWrapper presetEnabledProp = mainProgramWrapper?.GetProperty(isPresetEnabledRatatoskId);
                        presetEnabledProp?.Set(true);
                    }
                }
            }

            DevicePrograms.ClearLeaIdsInGatt(side);
            DevicePrograms.ClearBimodalPairing(side);
            DeviceSession.DisableBimodalPairing(side);
            DevicePrograms.UpdateRemoteCtrlFlagsEnabledInGatt(side, true, true);
            SetBrandName(side);
        }

        /// <summary>
        /// The preference is matched case-insensitively through ToUpper; an unknown code leaves the
        /// name empty, so the brand property is not written.
        /// </summary>
        private void SetBrandName(EarSide side)
        {
            string brandName = string.Empty;
            string appBrandFeatureID = ConfigMan.GetApplicationPreference(BLE_FEATURE_ID_BRAND);
            switch (appBrandFeatureID.ToUpper())
            {
                case "RS":
                    brandName = GetCyveZoBrandString(side);
                    break;
                case "BT":
                    brandName = BLE_BRAND_FRIENDLY_NAME_BT;
                    break;
                case "IN":
                    brandName = BLE_BRAND_FRIENDLY_NAME_IN;
                    break;
                case "DV":
                    brandName = BLE_BRAND_FRIENDLY_NAME_DV;
                    break;
                default:
                    break;
            }
            if (!string.IsNullOrEmpty(brandName))
            {
                IProgramWrapper mainProgramWrapper = DevicePrograms.GetMainProgram(side);
                IPropertyWrapper brandProp = mainProgramWrapper?.GetProperty(BLE_FEATURE_ID_BRAND);
                brandProp?.Set(brandName);
            }
        }

        /// <summary>
        /// Starts from the RS brand string and keeps it when the device information or product is
        /// missing; only a customer code equal to BLE_BRAND_CUSTOM_ID_ALREZA switches to the
        /// customer-specific name.
        /// </summary>
        private string GetCyveZoBrandString(EarSide side)
        {
            string cyveZoBrand = BLE_BRAND_FRIENDLY_NAME_RS;
            IDeviceInformation deviceInformation = DeviceDetect?.GetDeviceInformation(side);
            if (deviceInformation == null)
            {
                return cyveZoBrand;
            }
            IProduct product = ConfigMan?.GetProduct(deviceInformation?.DeviceName?.Name, deviceInformation.PrivateLabel, false);
            if (product == null)
            {
                return cyveZoBrand;
            }
            if (product.CustomerCode == BLE_BRAND_CUSTOM_ID_ALREZA)
            {
                cyveZoBrand = BLE_BRAND_FRIENDLY_NAME_ALREZA;
            }
            return cyveZoBrand;
        }

        /// <summary>
        /// Resets the info-space data storage for the side to its defaults.
        /// </summary>
        private void ResetInfoSpaceToFactorySettings(EarSide side)
        {
            IInfoSpaceDataStorage infoSpace = DeviceInfoSpace.GetInfoSpaceDataStorage(side);
            infoSpace.ResetToDefault();
        }

        /// <summary>
        /// Overwrites the flag with AlgoPackage &gt; 0, applies the factory features to the main
        /// program where the property exists, then rebuilds each factory program. micNameIndex
        /// stays 0 for every program created here. For example, eight factory programs with the
        /// flag set and no mix-in streaming create programs 1 to 6 and 8.
        /// </summary>
        private async Task ResetFeaturesToFactorySettings(EarSide side, CurveCollection maxGain)
        {
            IDeviceInformation deviceInfo = DeviceDetect.GetDeviceInformation(side);
            IProduct product = ConfigMan.GetProduct(deviceInfo.DeviceName.Name, deviceInfo.PrivateLabel, false);
            IsDooku1OrLater = product.AlgoPackage > 0;
            FactorySetting factorySettings = ConfigMan.LoadFactorySettings(product);
            IProgramWrapper mainProgram = DevicePrograms.GetMainProgram(side);
            foreach (FactoryFeature factoryFeature in factorySettings.Features)
            {
                if (mainProgram.PropertyExist(factoryFeature.FeatureId))
                {
                    mainProgram.GetProperty(factoryFeature.FeatureId).Set(factoryFeature.RatatoskId);
                }
            }

            // programIndex is incremented before use, so the first factory program becomes index
            // 1; skipped entries still consume an index, so later programs keep their positions.
            int programIndex = 0;
            int micNameIndex = 0;
            foreach (FactoryProgram factoryProgram in factorySettings.FactoryPrograms)
            {
                programIndex++;

                if (product.IsMixInStreamingSupported && programIndex >= 5)
                {
                    continue;
                }
                if (IsDooku1OrLater && programIndex == 7)
                {
                    continue;
                }

                // The flag is passed as extendedBandWidth so that the MPO frequencies match the
                // frequencies used for the target gains.
                await ResetProgramToFactorySettings(side, maxGain, factoryProgram, programIndex, micNameIndex, IsDooku1OrLater, DEFAULT_INTENSITY);
            }
        }

        /// <summary>
        /// Creates the program at the given index, sets its input mode, optionally adjusts MPO,
        /// writes soft, medium and loud target curves at one intensity, applies program features,
        /// links a remote-streamer program to the main program and sets display names. The flag is
        /// recomputed first, so GainFrequencies reflects this side even when the method is called
        /// directly.
        /// </summary>
        public async Task<IProgramWrapper> ResetProgramToFactorySettings(EarSide side, CurveCollection maxGain, FactoryProgram factoryProgram, int programIndexToCreate, int micNameIndex, bool extendedBandWidth = false, int intensity = DEFAULT_INTENSITY)
        {
            IsDooku1OrLater = IsDooku1PlatformOrLater(side);

            IProgramWrapper program = DevicePrograms.CreateProgram(side, programIndexToCreate);
            program.GetProperty("InputMode").Set(factoryProgram.InputMode.ToString());
            // An offset of 0 leaves the program's MPO untouched.
            if (factoryProgram.MPOOffset != 0)
            {
                DomainCurve mpo = DeviceGains.GetProgramMPO(side, programIndexToCreate);

                short[] mpoFrequencies = extendedBandWidth ? this._SafeMPOFrequenciesExtended : FittingRuleConstants.SafeMPOFrequencies;
                // The offset curve at the chosen frequencies, seven when extended, is combined
                // into the existing MPO curve and written back for the same program index.
                mpo.Add(new DomainCurve(CurveType.MPO, mpoFrequencies, default(InputLevel), factoryProgram.MPOOffset));
                DeviceGains.SetProgramMPO(side, mpo, programIndexToCreate);
            }

            List<DomainCurve> curves = new List<DomainCurve>();
            CurveCollection curveCollection = null;
            // All three input levels use the same intensity, for example 12 at Soft, Medium and
            // Loud with the default.
            curves.Add(new DomainCurve(CurveType.Target, GainFrequencies, InputLevel.Soft, intensity));
            curves.Add(new DomainCurve(CurveType.Target, GainFrequencies, InputLevel.Medium, intensity));
            curves.Add(new DomainCurve(CurveType.Target, GainFrequencies, InputLevel.Loud, intensity));
            curveCollection = new CurveCollection(curves);
            CyveZoLogger.Instance.Log($"Reset Programs to Intensity {intensity}", Category.Debug);
            await DeviceGains.SetGains(side, curveCollection, programIndexToCreate, SatisfyCurves.EndNone);

            if (factoryProgram.Features != null)
            {
                foreach (FactoryFeature factoryFeature in factoryProgram.Features)
                {
                    if (program.PropertyExist(factoryFeature.FeatureId))
                    {
                        program.GetProperty(factoryFeature.FeatureId).Set(factoryFeature.RatatoskId);
                    }
                }
            }

            if (factoryProgram.InputMode == FactorySettingsInputMode.RemoteStreamer)
            {
                IProgramWrapper mainProgram = DevicePrograms.GetMainProgram(side);
                if (program.PropertyExist("Os.DaiPresetNumber") && mainProgram != null)
                {
                    // The main program stores the zero-based preset number, so a streamer program
                    // created at index 4 sets Os.DaiPresetNumber to 3.
                    mainProgram.GetProperty("Os.DaiPresetNumber")?.Set(programIndexToCreate - 1);
                }
            }

            if (program.PropertyExist("ProgramName"))
            {
                string[] displayNames = GetDisplayProgramName(programIndexToCreate, micNameIndex, factoryProgram);
                if (displayNames?.Length > 0)
                {
                    IPropertyWrapper displayNameProp = program.GetProperty("ProgramName");
                    displayNameProp.Set(displayNames);
                }
            }

            return program;
        }

        /// <summary>
        /// DynamicExternalMic programs are named from the mic index, for example "Streamer0"; all
        /// others from the program index, for example "Program3".
        /// </summary>
        private string[] GetDisplayProgramName(int programIndexToCreate, int micNameIndex, FactoryProgram factoryProgram)
        {
            string[] rc = new string[3];
            if (factoryProgram.InputMode == FactorySettingsInputMode.DynamicExternalMic)
            {
                rc = GetRemoteControlDisplayNames($"{ExternalStreamingMic}{micNameIndex}");
            }
            else
            {
                rc = GetRemoteControlDisplayNames("Program" + programIndexToCreate.ToString());
            }
            return rc;
        }

        /// <summary>
        /// Splits on ';', cuts each part to at most 10 characters, pads with three "Unused" entries
        /// and keeps the first three. For example, "LongProgramName;Quiet" gives ["LongProgra",
        /// "Quiet", "Unused"] and "Program3" gives ["Program3", "Unused", "Unused"].
        /// </summary>
        private string[] GetRemoteControlDisplayNames(string programName)
        {
            string fullProgramNames = programName ?? string.Empty;
            string[] names = fullProgramNames.Split(';');
            if (names?.Length > 0 && names[0] != null)
            {
                List<string> result = names.Select(p => p.Length >= 10 ? p.Substring(0, 10) : p).ToList();
                result.AddRange(new string[] { "Unused", "Unused", "Unused" });
                return result.Take(3).ToArray();
            }
            return names;
        }

        /// <summary>
        /// Runs last in the reset sequence, after FinalProgramAsync: disconnects the side with
        /// clearDevices set, then clears the hearing instrument.
        /// </summary>
        private async Task ResetCleanup(EarSide side)
        {
            await DeviceConnect.DisconnectAsync(side, clearDevices: true).ConfigureAwait(false);
            await DeviceSession.ClearHearingInstrument(side, true, true).ConfigureAwait(false);
        }

        #endregion Factory reset

        #endregion Public Methods

        /// <summary>
        /// Empty override: this handler releases nothing of its own and does not call the base
        /// Dispose.
        /// </summary>
        public override void Dispose()
        {

        }
    }
}
