using System;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.FrameWorkController
{
    /// <summary>
    /// The connection flow's checks over the session, its active products and the detected
    /// devices; the controller hands out one per session (GetConnectionValidation).
    /// </summary>
    public class ConnectionValidation : IConnectionValidation
    {
        const int TRIAL_PERIOD_DAYS = 28;
        const short TRIAL_PERIOD = 1;
        const double MaxMPOdBSPL = 132;
        const string SpecIEC0 = "IEC118_0_1983";
        const string SpecIEC0_0 = "IEC118_0";
        const string WirelessCommDeviceId = "FittingDongle:0";

        private readonly ISession _Session;
        private readonly FrameWorkController _FrameWorkController;

        public ConnectionValidation(ISession session, FrameWorkController frameWorkController)
        {
            _Session = session;
            _FrameWorkController = frameWorkController;
        }

        #region Devices and sides

        private DetectedDeviceInformation? GetDetectedDevice(EarSide side)
        {
            return _FrameWorkController?.DeviceManager?.GetDetectedDevice(side);
        }

        private EarSide GetDetectedSide()
        {
            return _FrameWorkController?.DeviceManager?.GetDetectedSide() ?? EarSide.NO_EARS;
        }

        private static EarSide SideOf(DetectedDeviceInformation? rightDevice, DetectedDeviceInformation? leftDevice)
        {
            EarSide side = EarSide.NO_EARS;
            if (rightDevice.HasValue)
            {
                side = side.GetCombinedSide(EarSide.RIGHT_EAR);
            }
            if (leftDevice.HasValue)
            {
                side = side.GetCombinedSide(EarSide.LEFT_EAR);
            }
            return side;
        }

        private EarSide GetSessionSide()
        {
            EarSide side = EarSide.NO_EARS;
            if (_Session.GetActiveProduct(EarSide.RIGHT_EAR) != null)
            {
                side = side.GetCombinedSide(EarSide.RIGHT_EAR);
            }
            if (_Session.GetActiveProduct(EarSide.LEFT_EAR) != null)
            {
                side = side.GetCombinedSide(EarSide.LEFT_EAR);
            }
            return side;
        }

        /// <summary>
        /// The sides currently connected in the session are dropped: only sides not yet
        /// connected are reported.
        /// </summary>
        private EarSide FilterConnectedSide(EarSide side)
        {
            return side & ~_Session.GetConnectedSide();
        }

        private static EarSide ForEachSide(Func<EarSide, bool> check)
        {
            EarSide side = EarSide.NO_EARS;
            if (check(EarSide.RIGHT_EAR))
            {
                side = side.GetCombinedSide(EarSide.RIGHT_EAR);
            }
            if (check(EarSide.LEFT_EAR))
            {
                side = side.GetCombinedSide(EarSide.LEFT_EAR);
            }
            return side;
        }

        private Product GetDetectedProduct(EarSide side)
        {
            DetectedDeviceInformation? device = GetDetectedDevice(side);
            return device.HasValue ? Product.GetProductByDeviceName(device.Value, false) : null;
        }

        private object GetPreferenceValue(string key)
        {
            return _Session.FindPreference(key)?.Value;
        }

        #endregion

        #region Audiograms

        public EarSide AudiogramMismatch()
        {
            return ForEachSide(side => IsThereAGMismatch(GetHIAudiogram(side), side));
        }

        /// <summary>
        /// An instrument holding no air-conduction points never counts as mismatched; one that
        /// holds points mismatches when the session has no audiogram for the side or other curves.
        /// </summary>
        private bool IsThereAGMismatch(Audiogram instrumentAudiogram, EarSide side)
        {
            bool agMismatch = false;
            if (instrumentAudiogram != null && instrumentAudiogram.HasACData())
            {
                Audiogram sessionAudiogram = _Session.Audiograms[side];
                agMismatch = sessionAudiogram == null || !sessionAudiogram.AreCurvesEquals(instrumentAudiogram);
            }
            return agMismatch;
        }

        /// <summary>
        /// Only a detected instrument written at least once (DateModified not MinValue) is read.
        /// </summary>
        private Audiogram GetHIAudiogram(EarSide side)
        {
            Audiogram hiAudiogram = null;
            DetectedDeviceInformation? device = GetDetectedDevice(side);
            if (device.HasValue && device.Value.DateModified != DateTimeOffset.MinValue && !string.IsNullOrEmpty(device.Value.SerialNumber))
            {
                hiAudiogram = InfoSpace.GetAudiogram(device.Value.SerialNumber, side);
            }
            return hiAudiogram;
        }

        /// <summary>
        /// The detected sides whose session audiogram is missing or holds fewer than the
        /// minimum points.
        /// </summary>
        public EarSide AudiogramMissing()
        {
            EarSide detectedSide = GetDetectedSide();
            return ForEachSide(side => detectedSide.ContainsSide(side)
                && (_Session.Audiograms[side] == null || !_Session.Audiograms[side].HasMinimumPoints()));
        }

        #endregion

        #region Products

        public CanFitBinaural CanDevicesBeFitBinaurally(Product rightProduct, Product leftProduct)
        {
            return _Session.CanDevicesBeFitBinaurally(leftProduct, rightProduct);
        }

        /// <summary>
        /// Both sides detected with products that cannot be fitted together; a single side has
        /// nothing to compare.
        /// </summary>
        public bool IsBinauralMismatch(EarSide side)
        {
            bool isBinauralMismatch = false;
            if (side.IsBinaural())
            {
                Product rightProduct = GetDetectedProduct(EarSide.RIGHT_EAR);
                Product leftProduct = GetDetectedProduct(EarSide.LEFT_EAR);
                if (rightProduct != null && leftProduct != null)
                {
                    isBinauralMismatch = CanDevicesBeFitBinaurally(rightProduct, leftProduct) != CanFitBinaural.OK;
                }
            }
            return isBinauralMismatch;
        }

        public bool ProductsAreDisplayOnConnect()
        {
            return ForEachSide(side => GetDetectedProduct(side)?.DisplayMode == ProductSelectionDisplayMode.DisplayOnConnect) != EarSide.NO_EARS;
        }

        /// <summary>
        /// The sides whose product differs by product ID from the one fitted in the session,
        /// leaving out the sides already connected.
        /// </summary>
        public EarSide WrongProductId(Product rightProduct, Product leftProduct)
        {
            EarSide side = ForEachSide(s =>
            {
                Product product = s == EarSide.RIGHT_EAR ? rightProduct : leftProduct;
                Product sessionProduct = _Session.GetActiveProduct(s)?.ProductStore;
                return product != null && sessionProduct != null && sessionProduct.ProductID != product.ProductID;
            });
            return FilterConnectedSide(side);
        }

        /// <summary>
        /// The ref options gain the missing flags and are never cleared: an option the product
        /// offers that the instrument lacks.
        /// </summary>
        public EarSide MissingTelDAIOptions(ref DeviceOptions rightMissingOptions, ref DeviceOptions leftMissingOptions)
        {
            ActiveProduct rightActiveProduct = _Session.GetActiveProduct(EarSide.RIGHT_EAR);
            ActiveProduct leftActiveProduct = _Session.GetActiveProduct(EarSide.LEFT_EAR);
            foreach (DeviceOptions option in new[] { DeviceOptions.Telecoil, DeviceOptions.DAI })
            {
                if (IsOptionMismatched(rightActiveProduct, option))
                {
                    rightMissingOptions |= option;
                }
                if (IsOptionMismatched(leftActiveProduct, option))
                {
                    leftMissingOptions |= option;
                }
            }

            EarSide missingSide = EarSide.NO_EARS;
            if (rightMissingOptions != DeviceOptions.None)
            {
                missingSide = missingSide.GetCombinedSide(EarSide.RIGHT_EAR);
            }
            if (leftMissingOptions != DeviceOptions.None)
            {
                missingSide = missingSide.GetCombinedSide(EarSide.LEFT_EAR);
            }
            return missingSide;
        }

        private static bool IsOptionMismatched(ActiveProduct activeProduct, DeviceOptions option)
        {
            return activeProduct != null && activeProduct.ProductStore != null
                && (activeProduct.ProductStore.AvailableOptions & (int)option) > 0
                && !activeProduct.HasDeviceOption(option);
        }

        public bool ProductExceedsMaxMPO()
        {
            return ProductExceedsMaxMPO(GetDetectedDevice(EarSide.RIGHT_EAR), GetDetectedDevice(EarSide.LEFT_EAR));
        }

        public bool ProductExceedsMaxMPO(DetectedDeviceInformation? rightDevice, DetectedDeviceInformation? leftDevice)
        {
            return ProductExceedsMaxMPO(rightDevice) || ProductExceedsMaxMPO(leftDevice);
        }

        /// <summary>
        /// The product's one MaxMPO specification (IEC118_0_1983, else IEC118_0) at or above
        /// 132 dB SPL; none or several matching leave the result false.
        /// </summary>
        private static bool ProductExceedsMaxMPO(DetectedDeviceInformation? device)
        {
            bool exceedsMaxMPO = false;
            Product product = device.HasValue ? Product.GetProductByDeviceName(device.Value, false) : null;
            Specifications specifications = product?.Specifications;
            if (specifications != null)
            {
                var maxMPOSpecifications = specifications.Where(spec => spec.SpecType == SpecIEC0 && spec.IsMaxMPO).ToList();
                if (maxMPOSpecifications.Count == 0)
                {
                    maxMPOSpecifications = specifications.Where(spec => spec.SpecType == SpecIEC0_0 && spec.IsMaxMPO).ToList();
                }
                if (maxMPOSpecifications.Count == 1 && double.TryParse(maxMPOSpecifications[0].Value, System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out double maxMPO))
                {
                    exceedsMaxMPO = maxMPO >= MaxMPOdBSPL;
                }
            }
            return exceedsMaxMPO;
        }

        #endregion

        #region Reconfiguration

        /// <summary>
        /// For the sides not connected and already fitted in the session with another product:
        /// the new product's conversion back to the session's product is the one recommended.
        /// Custom products never need reconfiguration.
        /// </summary>
        public EarSide ReconfigurationNeeded(Product rightProduct, Product leftProduct, out ProductConversion rightConversion, out ProductConversion leftConversion)
        {
            EarSide connectedSide = _Session.GetConnectedSide();
            rightConversion = connectedSide.ContainsSide(EarSide.RIGHT_EAR) ? null : GetConversionToSessionProduct(EarSide.RIGHT_EAR, rightProduct);
            leftConversion = connectedSide.ContainsSide(EarSide.LEFT_EAR) ? null : GetConversionToSessionProduct(EarSide.LEFT_EAR, leftProduct);
            return SideOf(rightConversion != null, leftConversion != null);
        }

        private ProductConversion GetConversionToSessionProduct(EarSide side, Product product)
        {
            Product sessionProduct = _Session.GetActiveProduct(side)?.ProductStore;
            if (product == null || sessionProduct == null || !product.CanBeReconfigured || sessionProduct.ProductID == product.ProductID)
            {
                return null;
            }
            return product.Conversions.FirstOrDefault(conversion => conversion.Target != null && conversion.Target.ProductID == sessionProduct.ProductID);
        }

        private static EarSide SideOf(bool right, bool left)
        {
            return (right ? EarSide.RIGHT_EAR : EarSide.NO_EARS).GetCombinedSide(left ? EarSide.LEFT_EAR : EarSide.NO_EARS);
        }

        /// <summary>
        /// Fresh detected instruments that can be reconfigured and for which the session's
        /// audiogram recommends a configuration.
        /// </summary>
        public EarSide ReconfigurationRecommended()
        {
            return ForEachSide(side => GetIsReconfigurationAvailable(side) && GetIsFreshInstrument(side, false)
                && !string.IsNullOrEmpty(_Session.GetRecommendedReconfiguration(side, GetDetectedProduct(side))));
        }

        public EarSide ReconfigurationRecommendedExpressFit()
        {
            return ForEachSide(GetIsReconfigurationAvailable);
        }

        /// <summary>
        /// A detected non-custom product that lists conversions.
        /// </summary>
        private bool GetIsReconfigurationAvailable(EarSide side)
        {
            Product product = GetDetectedProduct(side);
            return product != null && product.CanBeReconfigured;
        }

        #endregion

        #region Serial numbers, dates and freshness

        /// <summary>
        /// A session serial and a detected serial that both exist and differ; sides already
        /// connected are left out.
        /// </summary>
        public EarSide DeviceHasWrongSerialNumber()
        {
            EarSide wrongSerialSide = ForEachSide(side =>
            {
                string sessionSerial = _Session.GetSerialNumber(side);
                string detectedSerial = GetDetectedDevice(side)?.SerialNumber;
                return !string.IsNullOrEmpty(sessionSerial) && !string.IsNullOrEmpty(detectedSerial) && sessionSerial != detectedSerial;
            });
            return FilterConnectedSide(wrongSerialSide);
        }

        /// <summary>
        /// One connected instrument holding the serial the session keeps for the other ear is
        /// enough. Without devices passed in, the detected ones are checked.
        /// </summary>
        public bool DeviceSwapped(DetectedDeviceInformation? rightDevice, DetectedDeviceInformation? leftDevice)
        {
            if (!rightDevice.HasValue && !leftDevice.HasValue)
            {
                rightDevice = GetDetectedDevice(EarSide.RIGHT_EAR);
                leftDevice = GetDetectedDevice(EarSide.LEFT_EAR);
            }

            string connectedRightSN = rightDevice?.SerialNumber;
            string connectedLeftSN = leftDevice?.SerialNumber;
            return (!string.IsNullOrEmpty(connectedRightSN) && connectedRightSN == _Session.GetSerialNumber(EarSide.LEFT_EAR))
                || (!string.IsNullOrEmpty(connectedLeftSN) && connectedLeftSN == _Session.GetSerialNumber(EarSide.RIGHT_EAR));
        }

        /// <summary>
        /// The sides fitted in the session with no instrument detected.
        /// </summary>
        public EarSide DeviceMissing()
        {
            return GetSessionSide() & ~GetDetectedSide();
        }

        public EarSide DeviceMissingWireless(DetectedDeviceInformation? rightDevice, DetectedDeviceInformation? leftDevice)
        {
            return GetSessionSide() & ~SideOf(rightDevice, leftDevice);
        }

        public EarSide DeviceUpdateNeeded(out bool deviceUpdateRequired)
        {
            deviceUpdateRequired = false;
            return _FrameWorkController?.DeviceManager?.DevicesNeedsDeviceUpdate(ref deviceUpdateRequired) ?? EarSide.NO_EARS;
        }

        public bool FirstFit()
        {
            return GetIsFreshInstrument(EarSide.RIGHT_EAR, false) || GetIsFreshInstrument(EarSide.LEFT_EAR, false);
        }

        /// <summary>
        /// A detected instrument never written (DateModified MinValue) is fresh; this is decided
        /// only when the side has no active product, or when checkSession is set, and then a
        /// session product with no instrument detected on its side also counts as fresh.
        /// </summary>
        public bool GetIsFreshInstrument(EarSide side, bool checkSession)
        {
            bool isFreshInstrument = false;
            DetectedDeviceInformation? device = GetDetectedDevice(side);
            ActiveProduct activeProduct = _Session.GetActiveProduct(side);
            if (checkSession || activeProduct == null)
            {
                if (device.HasValue && device.Value.DateModified == DateTimeOffset.MinValue)
                {
                    isFreshInstrument = true;
                }
                if (checkSession && activeProduct != null && !device.HasValue)
                {
                    isFreshInstrument = true;
                }
            }
            return isFreshInstrument;
        }

        /// <summary>
        /// The detected instruments whose date modified differs from the timestamp the session
        /// keeps for that ear; nothing is compared while the private label check is ignored.
        /// </summary>
        public EarSide ClientDataMismatch()
        {
            if (_Session.IgnorePrivateLabelCheck)
            {
                return EarSide.NO_EARS;
            }
            return ForEachSide(side =>
            {
                DetectedDeviceInformation? device = GetDetectedDevice(side);
                DateTimeOffset hostTimestamp = _Session.GetHITimestamp(side) ?? DateTimeOffset.MinValue;
                return device.HasValue && !hostTimestamp.Equals(device.Value.DateModified);
            });
        }

        /// <summary>
        /// The detected instruments whose date modified differs from the session's host
        /// timestamp; with no host timestamp no side is reported.
        /// </summary>
        public EarSide FittingDateChangeNeeded(bool reportError)
        {
            DateTimeOffset? hostTimestamp = _Session.TimestampHostData;
            EarSide mismatchSide = ForEachSide(side =>
            {
                DetectedDeviceInformation? device = GetDetectedDevice(side);
                return hostTimestamp.HasValue && device.HasValue && device.Value.DateModified != hostTimestamp.Value;
            });
            if (reportError && mismatchSide != EarSide.NO_EARS)
            {
                Logger.LogData($"{mismatchSide}: instrument date modified differs from the session's host timestamp {hostTimestamp}", false);
            }
            return mismatchSide;
        }

        /// <summary>
        /// The detected, already written instruments whose InfoSpace is not held yet.
        /// </summary>
        public EarSide InfoSpaceReadNeeded()
        {
            return ForEachSide(side =>
            {
                DetectedDeviceInformation? device = GetDetectedDevice(side);
                return device.HasValue && device.Value.DateModified != DateTimeOffset.MinValue
                    && !string.IsNullOrEmpty(device.Value.SerialNumber) && !InfoSpace.IsInfoSpaceValid(device.Value.SerialNumber);
            });
        }

        public EarSide FittingDataCorrupted()
        {
            return EarSide.NO_EARS;
        }

        public EarSide GetFactoryCorruptside()
        {
            return EarSide.NO_EARS;
        }

        public bool ShouldPromptForBassChange()
        {
            return false;
        }

        #endregion

        #region PIN code

        /// <summary>
        /// A locked instrument under the private label check is valid only when the PIN-code
        /// preference is on and its PIN is the instrument's.
        /// </summary>
        public bool IsClientPinCodeValid(EarSide side)
        {
            bool isPinCodeValid = true;
            if (IsDeviceLockedByPinCode(side) && !_Session.IgnorePrivateLabelCheck)
            {
                isPinCodeValid = false;
                if (GetPreferenceValue(PreferenceKeyNames.UsePinCode) is bool usePinCode && usePinCode)
                {
                    isPinCodeValid = IsPinCodeValid(Convert.ToInt16(GetPreferenceValue(PreferenceKeyNames.PinCode)), side);
                }
            }
            return isPinCodeValid;
        }

        /// <summary>
        /// For Both, one side matching is enough.
        /// </summary>
        private bool IsPinCodeValid(short pinCode, EarSide side)
        {
            if (side.IsBinaural())
            {
                return IsPinCodeValid(pinCode, EarSide.RIGHT_EAR) || IsPinCodeValid(pinCode, EarSide.LEFT_EAR);
            }
            short? devicePinCode = GetPinCode(side);
            return side.IsMonaural() && IsDeviceLockedByPinCode(side) && devicePinCode.HasValue && devicePinCode.Value == pinCode;
        }

        /// <summary>
        /// A stored PIN of 0 means unlocked; an expired trial PIN also counts as unlocked.
        /// </summary>
        public bool IsDeviceLockedByPinCode(EarSide side)
        {
            bool isLocked = false;
            if (side.IsBinaural())
            {
                isLocked = IsDeviceLockedByPinCode(EarSide.RIGHT_EAR) || IsDeviceLockedByPinCode(EarSide.LEFT_EAR);
            }
            else if (side.IsMonaural())
            {
                short? pinCode = GetPinCode(side);
                isLocked = pinCode.HasValue && pinCode.Value != 0 && !IsPinExpired(side);
            }
            return isLocked;
        }

        /// <summary>
        /// A PIN period of 1 marks a trial PIN; any other value is a permanent lock.
        /// </summary>
        public bool IsDeviceLockedByTrialPin(EarSide side)
        {
            bool isLockedByTrialPin = false;
            if (side.IsBinaural())
            {
                isLockedByTrialPin = IsDeviceLockedByTrialPin(EarSide.RIGHT_EAR) || IsDeviceLockedByTrialPin(EarSide.LEFT_EAR);
            }
            else if (side.IsMonaural() && IsDeviceLockedByPinCode(side))
            {
                isLockedByTrialPin = GetPinCodePeriod(side) == TRIAL_PERIOD;
            }
            return isLockedByTrialPin;
        }

        /// <summary>
        /// A trial PIN runs 28 days from the instrument's timestamp in the session.
        /// </summary>
        private bool IsPinExpired(EarSide side)
        {
            bool isPinExpired = false;
            if (GetPinCodePeriod(side) == TRIAL_PERIOD)
            {
                DateTimeOffset? hiTimestamp = _Session.GetHITimestamp(side);
                if (hiTimestamp.HasValue)
                {
                    isPinExpired = DateTimeOffset.UtcNow.Subtract(hiTimestamp.Value).TotalDays >= TRIAL_PERIOD_DAYS;
                }
            }
            return isPinExpired;
        }

        private short? GetPinCode(EarSide side)
        {
            object pinCode = _FrameWorkController?.GetFittingSoftWareDataItem(side, FittingSoftwareData.PinCode);
            return pinCode == null ? (short?)null : Convert.ToInt16(pinCode);
        }

        private short? GetPinCodePeriod(EarSide side)
        {
            object period = _FrameWorkController?.GetFittingSoftWareDataItem(side, FittingSoftwareData.PinCodePeriod);
            return period == null ? (short?)null : Convert.ToInt16(period);
        }

        #endregion

        #region Communication device

        public bool ValidateCommDevice()
        {
            return _FrameWorkController?.DeviceManager?.IsCommunicationDeviceAvailable() ?? false;
        }

        public bool WirelessConnection()
        {
            return _Session.CommDevicePreference?.Value?.ID == WirelessCommDeviceId;
        }

        public bool WirelessWizardNeeded()
        {
            return WirelessConnection();
        }

        #endregion
    }
}
