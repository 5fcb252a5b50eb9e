/*
 * Answers yes/no and which-ear questions asked while hearing instruments connect to a fitting
 * session. These cover whether the session, the saved host data and the detected devices agree on
 * audiogram, serial number, network address, product ID, configuration, CROS mode and options, and
 * whether pin locks, MPO limits, reconfiguration or compression choices apply. Most public checks
 * run a per-side private helper for Right and Left and gather the failing sides into an EarSide,
 * sometimes then dropping the sides the session reports as connected. Data comes from the Session
 * and its active products, the HostHandler's saved session information and timestamps, and
 * services fetched from DeviceManager on each call. Some checks change shared state as a side
 * effect: the session audiogram curve, a product's RecommendedDeviceConfig and a calibration's
 * specification path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse2.HostData;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.FittingAPI.Interfaces;

using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using DRANOZA.Fitting.Preferences;
using Prism.Ioc;

using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.XPlatform.CloudCommonData;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Helpers;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// Keeps no per-call state besides the preference service and the streamer name tables, so each
    /// answer reflects whatever the session, host data and device services hold at the moment of
    /// the call.
    /// </summary>
    class FittingAPIConnectionValidation : FittingAPIBase, IFittingAPIConnectionValidation
    {
        /// <summary>
        /// Level in dB SPL at or above which the adjusted maximum MPO from the specification file
        /// counts as exceeding the limit.
        /// </summary>
        const double MaxMPOdBSPL = 132;
        /// <summary>
        /// Specification type used for products whose algorithm package is neither of the two ANSI
        /// packages; when no max-MPO entry has this type, SpecIEC0_0 is tried instead.
        /// </summary>
        const string SpecIEC0 = "IEC118_0_1983";
        const string SpecIEC0_0 = "IEC118_0";
        const string SpecANSI = "ANSI";
        /// <summary>
        /// Fixed tolerance added, together with the MPOTolerance preference, to the max-MPO value
        /// of products whose AlgoPackage is Ansi or above.
        /// </summary>
        const double MPOTolerance = 3;
        /// <summary>
        /// Days after the instrument timestamp at which a trial pin expires when no usable trial
        /// saved timestamp exists or the lock toggle is hidden.
        /// </summary>
        const int TRIAL_PERIOD_DAYS = 28;
        const string UNASSIGNED_NETWORKADDRESS = "0";
        /// <summary>
        /// Trial-period value reported by the lock handler that marks a pin as a trial pin.
        /// </summary>
        const byte TRIAL_PERIOD = 1;
        /// <summary>
        /// A path containing ".spec" is rewritten from the first ".spec" onwards to end with
        /// "_LongTube.spec".
        /// </summary>
        const string SpecFileExtension = ".spec";
        const string LongTubeSpecFileExtension = "_LongTube.spec";

        readonly IPreferenceService _PreferenceService;
        /// <summary>
        /// Matched as a whole ordered sequence by ValidateStreamerNames; only an exact match of all
        /// three names in this order is replaced by _NEW_STREAMER_NAMES.
        /// </summary>
        readonly string[] _STREAMER_NAMES_TO_REPLACE = { "TV", "Stereo", "Bedroom TV" };
        readonly string[] _NEW_STREAMER_NAMES = { "TV/Micro-Multi Mic A", "TV/Micro-Multi Mic B", "TV/Micro-Multi Mic C" };

        /// <summary>
        /// The preference service supplies the UsePinCode, PinCode, ShowLockToggle,
        /// PinCodeTrialDays and MPOTolerance values read by the pin and MPO checks.
        /// </summary>
        internal FittingAPIConnectionValidation(FittingFrameWorkAPI fittingFrameworkAPI, IPreferenceService preferenceService)
        : base(fittingFrameworkAPI)
        {
            _PreferenceService = preferenceService;
        }
        /// <summary>
        /// Reports each side whose instrument has a stored audiogram that differs from the session
        /// audiogram, using Include on the accumulator; a side with no readable instrument
        /// audiogram never counts.
        /// </summary>
        public EarSide AudiogramMismatch()
        {
            EarSide mismatchedAudiogram = EarSide.None;

            Audiogram leftHIAudiogram = GetHIAudiogram(EarSide.Left);
            if (IsThereAGMismatch(leftHIAudiogram, EarSide.Left))
            {
                mismatchedAudiogram.Include(EarSide.Left);
            }

            Audiogram rightHIAudiogram = GetHIAudiogram(EarSide.Right);
            if (IsThereAGMismatch(rightHIAudiogram, EarSide.Right))
            {
                mismatchedAudiogram.Include(EarSide.Right);
            }

            return mismatchedAudiogram;
        }

        /// <summary>
        /// Only an instrument audiogram with at least one point is compared, so an empty or null
        /// one gives false; a missing session audiogram against a non-empty instrument audiogram
        /// counts as a mismatch.
        /// </summary>
        private bool IsThereAGMismatch(Audiogram instrumentAudiogram, EarSide side)
        {
            bool agMismatch = false;
            if (Fuse3.Shared.Common.AudiogramHelpers.HasAnyPoints(instrumentAudiogram))
            {
                var sessionAudiogram = Session.Audiograms[side];
                if (sessionAudiogram == null)
                {
                    agMismatch = true;
                }
                else
                {
                    // The session air conduction curve is replaced in place with one keeping only
                    // points strictly between 125 and 10000 Hz, so 125 Hz and 10000 Hz points are
                    // removed from the session itself. For example, points at 125, 250 and 8000 Hz
                    // leave 250 and 8000.
                    sessionAudiogram.AirConduction = new AudiogramCurve(sessionAudiogram.AirConduction.Type)
                    {
                        CurvePoints = new ObservableCollection<IPoint>(sessionAudiogram.AirConduction.CurvePoints.Where(x => x.Frequency > 125 && x.Frequency < 10000))
                    };

                    agMismatch = !Fuse3.Shared.Common.AudiogramHelpers.HasSameCurvesAs(instrumentAudiogram, sessionAudiogram);
                }
            }

            return agMismatch;
        }

        /// <summary>
        /// Reads the audiogram from the instrument info space only when the side is detected and
        /// its device session has a modified date other than MinValue; a fresh instrument, or an
        /// info space entry that is not an Audiogram, yields null.
        /// </summary>
        private Audiogram GetHIAudiogram(EarSide side)
        {
            Audiogram hiAudiogram = null;
            if (DeviceManager.Get<IDeviceDetect>().GetDetectedSide().ContainsSide(side) && DeviceManager.Get<IDeviceSession>().GetDateModified(side) != DateTimeOffset.MinValue)
            {
                IDeviceInfoSpace deviceInfoSpace = DeviceManager.Get<IDeviceInfoSpace>();
                hiAudiogram = deviceInfoSpace.GetInfoSpaceDataStorage(side)?.Audiogram as Audiogram;
            }

            return hiAudiogram;
        }

        private bool SideDoesnotContainMinimumAudiogramPoints(EarSide side, int minimum)
        {
            return !FittingFramework.SessionProperties.SideHasAudiogramWithMinimumPoints(side, minimum);
        }

        /// <summary>
        /// Flags a side as missing when its session audiogram is null or the session properties say
        /// it lacks the given number of points; with neither audiogram present both sides are
        /// flagged.
        /// </summary>
        public EarSide GetMissingAudiogramMinimumPointsSide(int minimum)
        {
            EarSide missingSide = EarSide.None;

            var rightAudiogram = Session.Audiograms[EarSide.Right];
            var leftAudiogram = Session.Audiograms[EarSide.Left];

            bool rightMissing = rightAudiogram == null || SideDoesnotContainMinimumAudiogramPoints(EarSide.Right, minimum);
            bool leftMissing = leftAudiogram == null || SideDoesnotContainMinimumAudiogramPoints(EarSide.Left, minimum);

            if (rightMissing)
            {
                missingSide.Include(EarSide.Right);
            }

            if (leftMissing)
            {
                missingSide.Include(EarSide.Left);
            }

            return missingSide;
        }

        /// <summary>
        /// Pairs of PP1 CROS-transmitter products follow the dedicated transmitter rules; every
        /// other pair is judged by the configuration manager.
        /// </summary>
        public CanFitBinaural CanDevicesBeFitBinaurally(IProduct productRight, IProduct productLeft)
        {
            if (ArePP1TransmitterDevices(productRight, productLeft))
            {
                return CanFitTransmitterDevices(productRight, productLeft);
            }

            return Session.ConfigMan.CanDevicesBeFitBinaurally(productRight, productLeft);
        }

        /// <summary>
        /// Both products must support a detectable receiver. When host data has saved products for
        /// both sides, those saved products must also support a detectable receiver and CROS
        /// transmitting. Otherwise the result is OK only when there is no fitting data task and the
        /// detected devices address each other.
        /// </summary>
        private CanFitBinaural CanFitTransmitterDevices(IProduct productRight, IProduct productLeft)
        {
            if (!AreRIECrosSupportedProducts(productRight, productLeft))
            {
                return CanFitBinaural.MisMatchCROSTransmitters;
            }

            bool bothSidesFitted = HostHandler?.LeftSessionInformation?.Product != null && HostHandler.RightSessionInformation?.Product != null;
            if (bothSidesFitted)
            {
                if (!HostHandler.LeftSessionInformation.Product.IsDetectableReceiverSupported
                    || !HostHandler.RightSessionInformation.Product.IsDetectableReceiverSupported
                    || !HostHandler.LeftSessionInformation.Product.IsCrosTxSupported
                    || !HostHandler.RightSessionInformation.Product.IsCrosTxSupported)
                {
                    return CanFitBinaural.MisMatchCROSTransmitters;
                }

                return CanFitBinaural.OK;
            }

            // HasFittingData is compared with null, so this holds when the HostHandler is missing
            // or its fitting data task is null, not when that task would yield false.
            if (HostHandler?.HasFittingData == null && ArePP1FittedDevices())
            {
                return CanFitBinaural.OK;
            }

            return CanFitBinaural.MisMatchCROSTransmitters;
        }

        /// <summary>
        /// Two detected devices count as fitted together when the right device's NetworkAddress
        /// equals the left device's OtherNetworkAddress; an undetected side gives false.
        /// </summary>
        private bool ArePP1FittedDevices()
        {
            var rightDeviceInformation = DeviceManager.Get<IDeviceDetect>().RightDeviceInformation;
            var leftDeviceInformation = DeviceManager.Get<IDeviceDetect>().LeftDeviceInformation;

            return rightDeviceInformation != null && leftDeviceInformation != null && rightDeviceInformation.NetworkAddress == leftDeviceInformation.OtherNetworkAddress;
        }

        /// <summary>
        /// Both arguments must be concrete Product instances at price point PP1 that support CROS
        /// transmitting; products known only through the interface never qualify.
        /// </summary>
        private bool ArePP1TransmitterDevices(IProduct productRight, IProduct productLeft)
        {
            return productRight is Product rightProduct && rightProduct.PricePoint == PricePoint.PP1
                && productLeft is Product leftProduct && leftProduct.PricePoint == PricePoint.PP1
                && productRight.IsCrosTxSupported
                && productLeft.IsCrosTxSupported;
        }

        private bool AreRIECrosSupportedProducts(IProduct productRight, IProduct productLeft)
        {
            return productRight != null && productRight.IsDetectableReceiverSupported
                && productLeft != null && productLeft.IsDetectableReceiverSupported;
        }

        public EarSide GetConnectedReceiverSide()
        {
            EarSide receiverSide = EarSide.None;
            if (IsReceiverConnectedToSide(EarSide.Right))
            {
                receiverSide.Include(EarSide.Right);
            }

            if (IsReceiverConnectedToSide(EarSide.Left))
            {
                receiverSide.Include(EarSide.Left);
            }

            return receiverSide;
        }

        /// <summary>
        /// Only a single side is checked; Both or None returns false, as does a side with no device
        /// information or receiver data.
        /// </summary>
        private bool IsReceiverConnectedToSide(EarSide side)
        {
            bool isReceiverConnected = false;
            if (side.IsMonaural())
            {
                var deviceInformation = DeviceManager.Get<IDeviceDetect>().GetDeviceInformation(side);
                isReceiverConnected = deviceInformation?.ReceiverData?.IsValidReceiverAttached() ?? false;
            }

            return isReceiverConnected;
        }

        /// <summary>
        /// Sides whose saved host timestamp differs from the instrument's modified date; nothing is
        /// reported when the session ignores the private label check.
        /// </summary>
        public EarSide GetDatabaseToHiMismatchSide()
        {
            EarSide mismatchSide = EarSide.None;
            if (ShouldEvaluateDataMismatch(EarSide.Right) && GetIsDataMismatchHostAndHearingInstrument(EarSide.Right))
            {
                mismatchSide.Include(EarSide.Right);
            }

            if (ShouldEvaluateDataMismatch(EarSide.Left) && GetIsDataMismatchHostAndHearingInstrument(EarSide.Left))
            {
                mismatchSide.Include(EarSide.Left);
            }

            return mismatchSide;
        }

        private bool GetIsDataMismatchHostAndHearingInstrument(EarSide side)
        {
            // A missing host timestamp or device session falls back to MinValue, so two missing
            // values compare equal. A saved timestamp against a fresh instrument dated MinValue
            // counts as a mismatch, while no saved timestamp against a fresh instrument does not.
            DateTimeOffset hostTimestamp = HostHandler.GetHostTimeStamp(side) ?? DateTimeOffset.MinValue;
            DateTimeOffset deviceTimestamp = DeviceManager.Get<IDeviceSession>()?.GetDateModified(side) ?? DateTimeOffset.MinValue;

            return side.IsMonaural()
                   && DeviceManager.Get<IDeviceDetect>().GetDetectedSide().ContainsSide(side)
                   && !hostTimestamp.Equals(deviceTimestamp);
        }

        private bool GetIsLegacyTransfer(EarSide side)
        {
            bool isLegacyTransfer = false;
            if (side.IsMonaural() && HostHandler.GetFittedSide().ContainsSide(side))
            {
                isLegacyTransfer = side == EarSide.Right
                    ? HostHandler.RightSessionInformation.Product.IsLegacy
                    : HostHandler.LeftSessionInformation.Product.IsLegacy;
            }

            return isLegacyTransfer;
        }

        /// <summary>
        /// Accessories are reset whenever the session goes from monaural to binaural, when both
        /// devices are detected but exactly one side has an active product, and when no side has an
        /// active product and a detected side is fresh or the two detected devices do not address
        /// each other.
        /// </summary>
        internal bool ResetAccessories()
        {
            if (Session.IsMonauralToBinaural)
            {
                return true;
            }

            bool resetAccessories = false;
            var rightDeviceInformation = DeviceManager.Get<IDeviceDetect>().RightDeviceInformation;
            var leftDeviceInformation = DeviceManager.Get<IDeviceDetect>().LeftDeviceInformation;

            // The XOR holds only when exactly one of the two active products is null.
            if (rightDeviceInformation != null && leftDeviceInformation != null && ((Session.RightActiveProduct == null) ^ (Session.LeftActiveProduct == null)))
            {
                resetAccessories = true;
            }

            if (Session.RightActiveProduct == null && Session.LeftActiveProduct == null)
            {
                if (rightDeviceInformation != null && GetIsFreshInstrument(EarSide.Right))
                {
                    resetAccessories = true;
                }

                if (leftDeviceInformation != null && GetIsFreshInstrument(EarSide.Left))
                {
                    resetAccessories = true;
                }

                if (rightDeviceInformation != null && leftDeviceInformation != null && rightDeviceInformation.NetworkAddress != leftDeviceInformation.OtherNetworkAddress)
                {
                    resetAccessories = true;
                }
            }

            return resetAccessories;
        }

        /// <summary>
        /// Compares each detected side's modified date with the single
        /// HostHandler.TimestampHostData; both sides are measured against that same value, and
        /// without a saved timestamp no side is reported.
        /// </summary>
        public EarSide FindDeviceSessionDataMismatchSide()
        {
            EarSide mismatchSide = EarSide.None;
            EarSide detectedSide = DeviceManager.Get<IDeviceDetect>().GetDetectedSide();

            if (detectedSide.ContainsSide(EarSide.Right))
            {
                DateTimeOffset rightDateModified = DeviceManager.Get<IDeviceSession>().GetDateModified(EarSide.Right);
                if (HostHandler.TimestampHostData.HasValue && rightDateModified != HostHandler.TimestampHostData)
                {
                    mismatchSide.Include(EarSide.Right);
                }
            }

            if (detectedSide.ContainsSide(EarSide.Left))
            {
                DateTimeOffset leftDateModified = DeviceManager.Get<IDeviceSession>().GetDateModified(EarSide.Left);
                if (HostHandler.TimestampHostData.HasValue && leftDateModified != HostHandler.TimestampHostData)
                {
                    mismatchSide.Include(EarSide.Left);
                }
            }

            return mismatchSide;
        }

        /// <summary>
        /// True when the accessories handler lists at least one cleared accessory; a null list
        /// counts as none.
        /// </summary>
        public bool IsAnyAccessoriesUnpaired()
        {
            var clearedAccessories = AccessoriesHandler.GetClearedAccessoriesList();
            return clearedAccessories != null && clearedAccessories.Any();
        }

        /// <summary>
        /// Gives the same answer for every side: false whenever the session ignores the private
        /// label check, which turns the database-to-instrument mismatch check off.
        /// </summary>
        private bool ShouldEvaluateDataMismatch(EarSide side)
        {
            return !Session.IgnorePrivateLabelCheck;
        }

        /// <summary>
        /// Sides whose session serial differs from the detected serial, after removing the sides
        /// the session properties report as connected.
        /// </summary>
        public EarSide GetDeviceWrongSerialSide()
        {
            EarSide wrongSerialSide = EarSide.None;
            if (!VerifySerialNumber(EarSide.Right))
            {
                wrongSerialSide.Include(EarSide.Right);
            }

            if (!VerifySerialNumber(EarSide.Left))
            {
                wrongSerialSide.Include(EarSide.Left);
            }

            wrongSerialSide = FilterConnectedSide(wrongSerialSide);
            return wrongSerialSide;
        }

        /// <summary>
        /// A comparison happens only when both serials are non-empty; otherwise the result is the
        /// opposite of mustExist. Example: session "A1" with an empty detected serial gives true
        /// when mustExist is false and false when it is true; "A1" against "B2" gives false either
        /// way and logs both values.
        /// </summary>
        private bool VerifySerialNumber(EarSide earSide, bool mustExist = false)
        {
            bool serialNumberVerified = !mustExist;
            string sessionSerial = GetSessionSerial(earSide);
            if (!string.IsNullOrEmpty(sessionSerial))
            {
                string detectedSerial = GetDetectedSerial(earSide);
                if (!string.IsNullOrEmpty(detectedSerial))
                {
                    serialNumberVerified = sessionSerial == detectedSerial;
                    if (!serialNumberVerified)
                    {
                        CyveZoLogger.Instance.Log($"{earSide}: session serial number '{sessionSerial}' doesn't match detected serial number '{detectedSerial}'", Category.Info);
                    }
                }
            }

            return serialNumberVerified;
        }

        /// <summary>
        /// Sides where both serials exist and are equal.
        /// </summary>
        public EarSide SerialNumberExistsAndSameSide()
        {
            EarSide sameSerialSide = EarSide.None;
            if (VerifySerialNumber(EarSide.Right, true))
            {
                sameSerialSide.Include(EarSide.Right);
            }

            if (VerifySerialNumber(EarSide.Left, true))
            {
                sameSerialSide.Include(EarSide.Left);
            }

            return sameSerialSide;
        }

        /// <summary>
        /// True when the serials exist and match and, unless a TA is in session, the network
        /// addresses also match.
        /// </summary>
        internal bool SameSerialNumberAndNetworkAddress()
        {
            bool isTAInSession = FittingFramework.SessionProperties.IsTAInSession;
            return SerialNumberExistsAndSame() && (isTAInSession || SameNetworkAddress());
        }

        /// <summary>
        /// A binaural session needs both sides to match; otherwise only one side is checked, Right
        /// when it has an active product and Left in every other case.
        /// </summary>
        private bool SerialNumberExistsAndSame()
        {
            bool serialNumberExistsAndSame = false;
            if (Session.IsBinaural)
            {
                serialNumberExistsAndSame = VerifySerialNumber(EarSide.Right, true) && VerifySerialNumber(EarSide.Left, true);
            }
            else
            {
                EarSide side = Session.GetActiveProduct(EarSide.Right) != null ? EarSide.Right : EarSide.Left;
                serialNumberExistsAndSame = VerifySerialNumber(side, true);
            }

            return serialNumberExistsAndSame;
        }

        private bool SameNetworkAddress()
        {
            bool sameNetworkAddress = false;
            if (Session.IsBinaural)
            {
                sameNetworkAddress = SameNetworkAddress(EarSide.Right) && SameNetworkAddress(EarSide.Left);
            }
            else
            {
                EarSide side = Session.GetActiveProduct(EarSide.Right) != null ? EarSide.Right : EarSide.Left;
                sameNetworkAddress = SameNetworkAddress(side);
            }

            return sameNetworkAddress;
        }

        /// <summary>
        /// Missing information on either end reads as an empty string, so a side with neither a
        /// session product nor a detected device compares equal; letter case is ignored.
        /// </summary>
        private bool SameNetworkAddress(EarSide earSide)
        {
            bool sameNetworkAddress = earSide.IsMonaural();
            if (sameNetworkAddress)
            {
                string inSessionNetworkAddress = GetInSessionNetworkAddress(earSide);
                string detectedNetworkAddress = GetDetectedNetworkAddress(earSide);
                sameNetworkAddress = string.Equals(inSessionNetworkAddress, detectedNetworkAddress, StringComparison.OrdinalIgnoreCase);
                if (!sameNetworkAddress)
                {
                    CyveZoLogger.Instance.Log($"{earSide}: session network address '{inSessionNetworkAddress}' doesn't match detected network address '{detectedNetworkAddress}'", Category.Info);
                }
            }

            return sameNetworkAddress;
        }

        private string GetDetectedNetworkAddress(EarSide earSide)
        {
            string networkAddress = string.Empty;
            var deviceInformation = DeviceManager.Get<IDeviceDetect>().GetDeviceInformation(earSide);
            if (deviceInformation != null)
            {
                networkAddress = deviceInformation.NetworkAddress;
            }

            return networkAddress;
        }

        private string GetInSessionNetworkAddress(EarSide earSide)
        {
            string networkAddress = string.Empty;
            IActiveProduct activeProduct = Session.GetActiveProduct(earSide);
            if (activeProduct != null)
            {
                networkAddress = activeProduct.NetworkAddress;
            }

            return networkAddress;
        }

        /// <summary>
        /// Checks only that the session holds serial numbers, choosing sides as
        /// SerialNumberExistsAndSame does, without looking at detected devices.
        /// </summary>
        internal bool SerialNumberExists()
        {
            bool serialNumberExists = false;
            if (Session.IsBinaural)
            {
                serialNumberExists = !string.IsNullOrEmpty(GetSessionSerial(EarSide.Right)) && !string.IsNullOrEmpty(GetSessionSerial(EarSide.Left));
            }
            else
            {
                EarSide side = Session.GetActiveProduct(EarSide.Right) != null ? EarSide.Right : EarSide.Left;
                serialNumberExists = !string.IsNullOrEmpty(GetSessionSerial(side));
            }

            return serialNumberExists;
        }

        private string GetSessionSerial(EarSide earSide)
        {
            return FittingFramework.SessionProperties.GetSerialNumber(earSide);
        }

        private string GetDetectedSerial(EarSide earSide)
        {
            string serialNumber = string.Empty;
            var deviceInformation = DeviceManager.Get<IDeviceDetect>().GetDeviceInformation(earSide);
            if (deviceInformation != null)
            {
                serialNumber = deviceInformation.SerialNumber;
            }

            return serialNumber;
        }

        /// <summary>
        /// True when either side passes the fresh-instrument check with validation.
        /// </summary>
        public bool FirstFit()
        {
            return GetIsFreshInstrument(EarSide.Right) || GetIsFreshInstrument(EarSide.Left);
        }

        /// <summary>
        /// In a binaural session, reports the one side that is not connected while the other is,
        /// unless that side is simulated; when both or neither are connected the result is None.
        /// Both active products are dereferenced, so a binaural session must have both.
        /// </summary>
        public EarSide GetBinauralDisconnectedSide()
        {
            EarSide disconnectedSide = EarSide.None;
            if (Session.IsBinaural)
            {
                if (Session.RightActiveProduct.IsConnected && !Session.LeftActiveProduct.IsConnected && Session.LeftActiveProduct.State != ActiveProductState.Simulated)
                {
                    disconnectedSide = EarSide.Left;
                }
                else if (Session.LeftActiveProduct.IsConnected && !Session.RightActiveProduct.IsConnected && Session.RightActiveProduct.State != ActiveProductState.Simulated)
                {
                    disconnectedSide = EarSide.Right;
                }
            }

            return disconnectedSide;
        }

        public EarSide GetFactoryCorruptside()
        {
            return EarSide.None;
        }

        /// <summary>
        /// Without skipValidation only a side with no active product can be fresh, and then only if
        /// it is detected with a modified date of MinValue. With skipValidation that test ignores
        /// the active product, and a side with an active product that is not detected also counts.
        /// Example: active product present, device absent gives true with skipValidation and false
        /// without.
        /// </summary>
        public bool GetIsFreshInstrument(EarSide earSide, bool skipValidation = false)
        {
            bool isFreshInstrument = false;
            bool isDetected = DeviceManager.Get<IDeviceDetect>().GetDetectedSide().ContainsSide(earSide);
            var activeProduct = Session?.GetActiveProduct(earSide) as ActiveProduct;

            if (skipValidation || activeProduct == null)
            {
                if (isDetected && DeviceManager.Get<IDeviceSession>().GetDateModified(earSide) == DateTimeOffset.MinValue)
                {
                    isFreshInstrument = true;
                }

                if (skipValidation && activeProduct != null && !isDetected)
                {
                    isFreshInstrument = true;
                }
            }

            if (isDetected)
            {
                // Logs only for detected sides; the model name is empty when there is no active
                // product.
                CyveZoLogger.Instance.Log($"{earSide} instrument Model={activeProduct?.Name} IsFreshInstrument={isFreshInstrument}", Category.Info);
            }

            return isFreshInstrument;
        }

        public EarSide GetFreshInstrumentSide(bool skipValidation = false)
        {
            EarSide freshSide = EarSide.None;
            if (GetIsFreshInstrument(EarSide.Left, skipValidation))
            {
                freshSide.Include(EarSide.Left);
            }

            if (GetIsFreshInstrument(EarSide.Right, skipValidation))
            {
                freshSide.Include(EarSide.Right);
            }

            return freshSide;
        }

        /// <summary>
        /// Uses only the device session's modified date; a missing device session gives a null
        /// date, which never equals MinValue, so the result is false.
        /// </summary>
        public bool IsSessionDeviceFresh(EarSide earSide)
        {
            bool isSessionDeviceFresh = false;
            var deviceSession = DeviceManager.Get<IDeviceSession>();
            DateTime? dateModified = deviceSession?.GetDateModified(earSide).DateTime;
            if (dateModified == DateTime.MinValue)
            {
                isSessionDeviceFresh = true;
            }

            return isSessionDeviceFresh;
        }

        /// <summary>
        /// Looks up each detected device's product by name and private label, falling back to the
        /// session's product, and returns true when either product is wireless with dual
        /// microphones; both devices must be detected.
        /// </summary>
        public bool IsBinauralWirelessDualMicConnection()
        {
            bool isWirelessDualMic = false;
            var rightDeviceInformation = FittingFramework.Connection.GetDeviceInformation(EarSide.Right);
            var leftDeviceInformation = FittingFramework.Connection.GetDeviceInformation(EarSide.Left);

            if (rightDeviceInformation != null && leftDeviceInformation != null)
            {
                IProduct rightProduct = Session.ConfigMan.GetProduct(rightDeviceInformation.DeviceName.Name, rightDeviceInformation.PrivateLabel, false)
                                        ?? FittingFramework.SessionProperties.GetProduct(EarSide.Right);
                IProduct leftProduct = Session.ConfigMan.GetProduct(leftDeviceInformation.DeviceName.Name, leftDeviceInformation.PrivateLabel, false)
                                       ?? FittingFramework.SessionProperties.GetProduct(EarSide.Left);

                if ((rightProduct != null && rightProduct.IsWireless && rightProduct.IsDualMicroPhoneDevices)
                    || (leftProduct != null && leftProduct.IsWireless && leftProduct.IsDualMicroPhoneDevices))
                {
                    isWirelessDualMic = true;
                }
            }

            return isWirelessDualMic;
        }

        /// <summary>
        /// False when host fitting data exists or the side is fresh under skipValidation; otherwise
        /// true only when a single side is detected and the device on the given side exists and is
        /// not network paired. The detected side need not be the side passed in.
        /// </summary>
        public async Task<bool> IsMonauralReadFromBinaurallyPairedDevice(EarSide side)
        {
            bool hasFittingData = await HostHandler.HasFittingData;
            if (hasFittingData)
            {
                return false;
            }

            if (GetIsFreshInstrument(side, true))
            {
                return false;
            }

            var deviceInformation = FittingFramework.Connection.GetDeviceInformation(side);
            EarSide detectedSide = FittingFramework.DeviceDetect.GetDetectedSide();
            return detectedSide.IsMonaural() && deviceInformation != null && deviceInformation.NetworkPairedState != PairedState.Paired;
        }

        /// <summary>
        /// An unlocked device, or any device when the private label check is ignored, is valid; a
        /// locked one is valid only when the UsePinCode preference is on and the stored PinCode
        /// preference matches its pin.
        /// </summary>
        public bool IsClientPinCodeValid(EarSide side)
        {
            bool isPinCodeValid = true;
            if (IsDeviceLockedByPinCode(side) && !Session.IgnorePrivateLabelCheck)
            {
                isPinCodeValid = false;
                bool usePinCode = _PreferenceService.GetValue<bool>("UsePinCode");
                if (usePinCode)
                {
                    short pinCode = _PreferenceService.GetValue<short>("PinCode");
                    isPinCodeValid = IsPinCodeValid(pinCode, side);
                }
            }

            return isPinCodeValid;
        }

        /// <summary>
        /// Needs both the device info space and the saved session information for the side; the
        /// device CROS mode must then equal the saved mode or the given mode. Missing data gives
        /// false, which the caller reports as a mismatch.
        /// </summary>
        private bool IsCrosSideMatching(EarSide side, CrosBiCrosModes crosBiCrosModes)
        {
            var deviceInfoSpace = DeviceManager.Get<IDeviceInfoSpace>();
            if (deviceInfoSpace != null)
            {
                IInfoSpaceDataStorage infoSpaceDataStorage = deviceInfoSpace.GetInfoSpaceDataStorage(side);
                IExistingSessionInformation sessionInformation = side == EarSide.Right ? HostHandler.RightSessionInformation : HostHandler.LeftSessionInformation;
                if (infoSpaceDataStorage != null && sessionInformation != null)
                {
                    return infoSpaceDataStorage.CrosMode == sessionInformation.CrosBiCrosMode || infoSpaceDataStorage.CrosMode == crosBiCrosModes;
                }
            }

            return false;
        }

        /// <summary>
        /// Only evaluated in a CROS fitting with connected and saved products present on both
        /// sides. If both saved products support CROS/BiCROS and neither connected one does, the
        /// result is Both; if both connected ones do, each side whose device mode matches neither
        /// its saved mode nor Transmitter is reported. Mixed support returns None.
        /// </summary>
        public EarSide GetCrosMismatchingSide()
        {
            EarSide mismatchSide = EarSide.None;
            if (Session.FittingType != FittingTypes.CROS)
            {
                return mismatchSide;
            }

            var connectedRightProduct = FittingFramework.Connection.GetProductFromDeviceInformation(EarSide.Right);
            var connectedLeftProduct = FittingFramework.Connection.GetProductFromDeviceInformation(EarSide.Left);
            var fittedRightProduct = HostHandler.GetFittedProduct(EarSide.Right);
            var fittedLeftProduct = HostHandler.GetFittedProduct(EarSide.Left);

            if (connectedRightProduct == null || connectedLeftProduct == null || fittedRightProduct == null || fittedLeftProduct == null)
            {
                return mismatchSide;
            }

            if (fittedRightProduct.IsCrosBiCrosSupported && fittedLeftProduct.IsCrosBiCrosSupported)
            {
                if (!connectedRightProduct.IsCrosBiCrosSupported && !connectedLeftProduct.IsCrosBiCrosSupported)
                {
                    mismatchSide = EarSide.Both;
                }
                else if (connectedRightProduct.IsCrosBiCrosSupported && connectedLeftProduct.IsCrosBiCrosSupported)
                {
                    if (!IsCrosSideMatching(EarSide.Right, CrosBiCrosModes.Transmitter))
                    {
                        mismatchSide = EarSide.Right;
                    }

                    if (!IsCrosSideMatching(EarSide.Left, CrosBiCrosModes.Transmitter))
                    {
                        mismatchSide.Include(EarSide.Left);
                    }
                }
            }

            return mismatchSide;
        }

        /// <summary>
        /// Outside CROS fittings reading is allowed. For Both, devices paired to each other are
        /// readable, otherwise each side is checked alone. For one side, reading is allowed when
        /// either the saved or the device mode is Off or the two are equal; missing info also
        /// allows it. Example: saved Transmitter against device Receiver gives false.
        /// </summary>
        public bool CanReadCrosDevices(EarSide fittingDataMismatchSide)
        {
            if (Session.FittingType != FittingTypes.CROS)
            {
                return true;
            }

            if (fittingDataMismatchSide == EarSide.Both)
            {
                bool arePairedToEachOther = FittingFramework.DeviceRead?.AreHIsPairedToEachOther() ?? false;
                return arePairedToEachOther || (CanReadCrosDevices(EarSide.Right) && CanReadCrosDevices(EarSide.Left));
            }

            if (fittingDataMismatchSide.IsMonaural())
            {
                IExistingSessionInformation sessionInformation = fittingDataMismatchSide == EarSide.Right ? HostHandler.RightSessionInformation : HostHandler.LeftSessionInformation;
                IInfoSpaceDataStorage infoSpaceDataStorage = DeviceManager.Get<IDeviceInfoSpace>()?.GetInfoSpaceDataStorage(fittingDataMismatchSide);
                if (infoSpaceDataStorage != null && sessionInformation != null)
                {
                    return sessionInformation.CrosBiCrosMode == CrosBiCrosModes.Off
                           || infoSpaceDataStorage.CrosMode == CrosBiCrosModes.Off
                           || sessionInformation.CrosBiCrosMode == infoSpaceDataStorage.CrosMode;
                }
            }

            return true;
        }

        /// <summary>
        /// Requires CROS in the session or saved data; then true when no connected product supports
        /// CROS/BiCROS, with a missing product counted as unsupporting, or when CROS is off on the
        /// requested connected sides.
        /// </summary>
        public bool ConnectedDevicesHaveNoCrosWhileSessionHasCros(EarSide side = EarSide.Both)
        {
            var connectedRightProduct = FittingFramework.Connection.GetProductFromDeviceInformation(EarSide.Right);
            var connectedLeftProduct = FittingFramework.Connection.GetProductFromDeviceInformation(EarSide.Left);
            bool hasSessionCros = HasSessionOrSavedCROS();

            return hasSessionCros
                   && (((connectedRightProduct == null || !connectedRightProduct.IsCrosBiCrosSupported)
                        && (connectedLeftProduct == null || !connectedLeftProduct.IsCrosBiCrosSupported))
                       || CrosNotEnabledOnConnectedDevices(side));
        }

        /// <summary>
        /// For Both, each side's info space must show a CROS mode other than Off; for one side only
        /// that side is checked; None gives false.
        /// </summary>
        public bool ConnectedDevicesCrosEnabled(EarSide side)
        {
            if (side.IsBinaural())
            {
                return CrosEnabledOnConnectedSide(EarSide.Left) && CrosEnabledOnConnectedSide(EarSide.Right);
            }

            return side.IsMonaural() && CrosEnabledOnConnectedSide(side);
        }

        /// <summary>
        /// Left when left transmits and right receives, Right for the reverse; every other
        /// combination, or missing info, gives None.
        /// </summary>
        public EarSide GetValidTxSide()
        {
            var deviceInfoSpace = DeviceManager.Get<IDeviceInfoSpace>();
            if (deviceInfoSpace != null)
            {
                IInfoSpaceDataStorage leftInfoSpace = deviceInfoSpace.GetInfoSpaceDataStorage(EarSide.Left);
                IInfoSpaceDataStorage rightInfoSpace = deviceInfoSpace.GetInfoSpaceDataStorage(EarSide.Right);
                if (leftInfoSpace != null && rightInfoSpace != null)
                {
                    if (leftInfoSpace.CrosMode == CrosBiCrosModes.Transmitter && rightInfoSpace.CrosMode == CrosBiCrosModes.Receiver)
                    {
                        return EarSide.Left;
                    }

                    if (leftInfoSpace.CrosMode == CrosBiCrosModes.Receiver && rightInfoSpace.CrosMode == CrosBiCrosModes.Transmitter)
                    {
                        return EarSide.Right;
                    }

                    return EarSide.None;
                }
            }

            return EarSide.None;
        }

        /// <summary>
        /// Mirrors ConnectedDevicesCrosEnabled but requires CROS to be off, on both sides for Both;
        /// a missing info space counts as off.
        /// </summary>
        private bool CrosNotEnabledOnConnectedDevices(EarSide side)
        {
            if (side.IsBinaural())
            {
                return !CrosEnabledOnConnectedSide(EarSide.Left) && !CrosEnabledOnConnectedSide(EarSide.Right);
            }

            return side.IsMonaural() && !CrosEnabledOnConnectedSide(side);
        }

        /// <summary>
        /// A missing info space service or side entry counts as CROS disabled.
        /// </summary>
        private bool CrosEnabledOnConnectedSide(EarSide side)
        {
            var deviceInfoSpace = DeviceManager.Get<IDeviceInfoSpace>();
            if (deviceInfoSpace != null)
            {
                IInfoSpaceDataStorage infoSpaceDataStorage = deviceInfoSpace.GetInfoSpaceDataStorage(side);
                return infoSpaceDataStorage != null && infoSpaceDataStorage.CrosMode != CrosBiCrosModes.Off;
            }

            return false;
        }

        /// <summary>
        /// With active products on both sides the session fitting type decides; otherwise both
        /// saved session entries must exist and each be in Transmitter or Receiver mode.
        /// </summary>
        public bool HasSessionOrSavedCROS()
        {
            if (Session.LeftActiveProduct != null && Session.RightActiveProduct != null)
            {
                return Session.FittingType == FittingTypes.CROS;
            }

            return HostHandler.LeftSessionInformation != null
                   && HostHandler.RightSessionInformation != null
                   && (HostHandler.LeftSessionInformation.CrosBiCrosMode == CrosBiCrosModes.Transmitter || HostHandler.LeftSessionInformation.CrosBiCrosMode == CrosBiCrosModes.Receiver)
                   && (HostHandler.RightSessionInformation.CrosBiCrosMode == CrosBiCrosModes.Transmitter || HostHandler.RightSessionInformation.CrosBiCrosMode == CrosBiCrosModes.Receiver);
        }

        /// <summary>
        /// A session with both active products that is not going from monaural to binaural checks
        /// both sides and forces accessories if either qualifies. A non-binaural session checks its
        /// single active side. With no active product, or a binaural session going from monaural,
        /// the result is false.
        /// </summary>
        internal bool ForceAccessoriesFromSession()
        {
            bool forceAccessories = false;
            if (Session.RightActiveProduct != null && Session.LeftActiveProduct != null && !Session.IsMonauralToBinaural)
            {
                forceAccessories = ForceAccessoriesFromSession(EarSide.Both);
            }
            else if (!Session.IsBinaural)
            {
                EarSide side = Session.RightActiveProduct != null
                    ? EarSide.Right
                    : (Session.LeftActiveProduct != null ? EarSide.Left : EarSide.None);
                if (side.IsMonaural())
                {
                    forceAccessories = ForceAccessoriesFromSession(side);
                }
            }

            return forceAccessories;
        }

        /// <summary>
        /// A side qualifies when its session serial equals the detected serial, it is fresh or the
        /// session is to be used, it has no paired accessory or the session is to be used, and it
        /// is not both fresh and unpaired with the session to be used. Then the saved serial must
        /// also match, unless the session is to be used.
        /// </summary>
        private bool ForceAccessoriesFromSession(EarSide side)
        {
            if (side == EarSide.Both)
            {
                return ForceAccessoriesFromSession(EarSide.Right) || ForceAccessoriesFromSession(EarSide.Left);
            }

            if (GetSessionSerial(side) == GetDetectedSerial(side)
                && (GetIsFreshInstrument(side, true) || IsUseSessionOnConnect())
                && (!HasPairedAccessory(side) || IsUseSessionOnConnect())
                && !IsFreshInstrumentUseSessionOnConnect(side))
            {
                return SessionSerialSameAsSaved(side) || IsUseSessionOnConnect();
            }

            return false;
        }

        private bool IsFreshInstrumentUseSessionOnConnect(EarSide side)
        {
            return !HasPairedAccessory(side) && GetIsFreshInstrument(side, true) && IsUseSessionOnConnect();
        }

        /// <summary>
        /// Uses the connection status of the connected side when exactly one side is connected;
        /// otherwise the Left side's status decides.
        /// </summary>
        private bool IsUseSessionOnConnect()
        {
            EarSide side = FittingFramework.SessionProperties.GetConnectedSide().IsMonaural()
                ? FittingFramework.SessionProperties.GetConnectedSide()
                : EarSide.Left;
            return FittingFramework.SessionProperties.GetInstrumentConnectionStatus(side).HasFlag(InstrumentConnectionStatus.UseSession);
        }

        /// <summary>
        /// True only in a binaural session whose Left side status asks to read the device.
        /// </summary>
        private bool IsBinauralReadDeviceOnConnect()
        {
            return FittingFramework.SessionProperties.IsBinaural
                   && FittingFramework.SessionProperties.GetInstrumentConnectionStatus(EarSide.Left).HasFlag(InstrumentConnectionStatus.ReadDevice);
        }

        /// <summary>
        /// No fitting data task, no session serial or no saved device information all count as the
        /// same. For Both, each side must match, or the two devices must be the same pair with
        /// their sides swapped while the session reads devices on connect.
        /// </summary>
        internal bool SessionSerialSameAsSaved(EarSide side = EarSide.Both)
        {
            if (HostHandler.HasFittingData == null)
            {
                return true;
            }

            if (side == EarSide.Both)
            {
                return (SessionSerialSameAsSaved(EarSide.Right) && SessionSerialSameAsSaved(EarSide.Left)) || SameDevicesReceiverSideSwappedReadDeviceOnConnect();
            }

            string sessionSerial = GetSessionSerial(side);
            if (string.IsNullOrEmpty(sessionSerial))
            {
                return true;
            }

            var deviceInformation = GetDeviceInfoForSide(side);
            if (deviceInformation == null)
            {
                return true;
            }

            return sessionSerial == deviceInformation.SerialNumber;
        }

        private bool SameDevicesReceiverSideSwappedReadDeviceOnConnect()
        {
            return SameDevicesWithReceiverSideSwapped() && IsBinauralReadDeviceOnConnect();
        }

        /// <summary>
        /// Both active products must support a detectable receiver, and the serials must
        /// cross-match: the right saved serial equals the left session serial and the left saved
        /// serial equals the right session serial.
        /// </summary>
        private bool SameDevicesWithReceiverSideSwapped()
        {
            if ((Session.GetActiveProduct(EarSide.Left)?.ProductStore.IsDetectableReceiverSupported ?? false)
                && (Session.GetActiveProduct(EarSide.Right)?.ProductStore.IsDetectableReceiverSupported ?? false)
                && GetDeviceInfoForSide(EarSide.Right).SerialNumber == GetSessionSerial(EarSide.Left))
            {
                return GetDeviceInfoForSide(EarSide.Left).SerialNumber == GetSessionSerial(EarSide.Right);
            }

            return false;
        }

        /// <summary>
        /// Returns the device information saved in host data, not the detected device, or null when
        /// that side has no saved entry.
        /// </summary>
        private IDeviceInformation GetDeviceInfoForSide(EarSide side)
        {
            return side == EarSide.Left
                ? HostHandler.LeftSessionInformation?.DeviceInformation
                : HostHandler.RightSessionInformation?.DeviceInformation;
        }

        /// <summary>
        /// True when any accessory listed for the side is paired; a null list gives false.
        /// </summary>
        private bool HasPairedAccessory(EarSide side)
        {
            var sideAccessories = FittingFramework.Accessories.GetSideAccessory(side);
            return sideAccessories != null && sideAccessories.Any(acc => acc.IsPaired);
        }

        private IDeviceInformation GetDeviceInformation(EarSide side)
        {
            return DeviceManager.Get<IDeviceDetect>().GetDeviceInformation(side);
        }

        /// <summary>
        /// Reports addedSide for pin entry when validation is on and the client pin does not unlock
        /// it, provided the lock is a trial pin, or a side was read and the saved session differs
        /// from the device. Otherwise None.
        /// </summary>
        public EarSide GetValidatePinCodeSide(EarSide readSide, EarSide addedSide)
        {
            EarSide validatePinCodeSide = EarSide.None;
            if (ShouldValidatePinCode() && !IsClientPinCodeValid(addedSide))
            {
                if (IsDeviceLockedByTrialPin(addedSide))
                {
                    validatePinCodeSide = addedSide;
                }
                else if (ShouldValidateForPermanentPin(addedSide, readSide))
                {
                    validatePinCodeSide = addedSide;
                }
            }

            return validatePinCodeSide;
        }

        /// <summary>
        /// Validation is off only when trial days are set above zero and the lock toggle is hidden.
        /// </summary>
        private bool ShouldValidatePinCode()
        {
            bool shouldValidatePinCode = true;
            bool showLockToggle = _PreferenceService.GetValue<bool>("ShowLockToggle");
            short pinCodeTrialDays = _PreferenceService.GetValue<short>("PinCodeTrialDays");
            if (pinCodeTrialDays > 0 && !showLockToggle)
            {
                shouldValidatePinCode = false;
            }

            return shouldValidatePinCode;
        }

        private bool ShouldValidateForPermanentPin(EarSide detectedSide, EarSide readSide)
        {
            return readSide != EarSide.None && IsSessionDifferent(detectedSide);
        }

        /// <summary>
        /// No saved host timestamp counts as different; otherwise any detected side whose modified
        /// date differs from that timestamp does.
        /// </summary>
        private bool IsSessionDifferent(EarSide detectedSide)
        {
            return !HostHandler.TimestampHostData.HasValue || FindDeviceSessionDataMismatchSide() != EarSide.None;
        }

        /// <summary>
        /// A side is locked when its stored pin is present, non-zero and not expired; for Both
        /// either side suffices; None gives false.
        /// </summary>
        public bool IsDeviceLockedByPinCode(EarSide side)
        {
            bool isLocked = false;
            if (side.IsBinaural())
            {
                isLocked = IsDeviceLockedByPinCode(EarSide.Right) || IsDeviceLockedByPinCode(EarSide.Left);
            }
            else if (side.IsMonaural())
            {
                short? pinCode = FittingFramework.LockUnlockHandler.GetPinCode(side);
                isLocked = pinCode.HasValue && pinCode.Value != 0 && !IsPinExpired(side);
            }

            return isLocked;
        }

        /// <summary>
        /// Locked sides whose trial period value equals TRIAL_PERIOD; for Both either side
        /// suffices.
        /// </summary>
        public bool IsDeviceLockedByTrialPin(EarSide side)
        {
            bool isLockedByTrialPin = false;
            if (side.IsBinaural())
            {
                isLockedByTrialPin = IsDeviceLockedByTrialPin(EarSide.Right) || IsDeviceLockedByTrialPin(EarSide.Left);
            }
            else if (side.IsMonaural() && IsDeviceLockedByPinCode(side))
            {
                if (FittingFramework.LockUnlockHandler.GetPinCode(side).HasValue)
                {
                    byte? trialPeriod = FittingFramework.LockUnlockHandler.GetPinCodeTrialPeriod(side);
                    isLockedByTrialPin = trialPeriod.HasValue && trialPeriod.Value == TRIAL_PERIOD;
                }
            }

            return isLockedByTrialPin;
        }

        /// <summary>
        /// The text must parse as a short: "1234" is checked, while "abc" or "40000" returns false
        /// without checking.
        /// </summary>
        public bool IsPinCodeValid(string pincode, EarSide side)
        {
            return short.TryParse(pincode, out short pinCode) && IsPinCodeValid(pinCode, side);
        }

        /// <summary>
        /// Only a locked side can accept a pin, and the pin must equal the stored one; for Both a
        /// match on either side is enough.
        /// </summary>
        public bool IsPinCodeValid(short pincode, EarSide side)
        {
            bool isPinCodeValid = false;
            if (side.IsBinaural())
            {
                isPinCodeValid = IsPinCodeValid(pincode, EarSide.Right) || IsPinCodeValid(pincode, EarSide.Left);
            }
            else if (side.IsMonaural() && IsDeviceLockedByPinCode(side))
            {
                short? devicePinCode = FittingFramework.LockUnlockHandler.GetPinCode(side);
                isPinCodeValid = devicePinCode.HasValue && devicePinCode.Value == pincode;
            }

            return isPinCodeValid;
        }

        /// <summary>
        /// Only a trial pin can expire, and only when the instrument has a timestamp. A sold device
        /// expires at once. Otherwise, with the PinCodeTrialDays preference present, a saved trial
        /// timestamp other than MinValue and the lock toggle shown, days count from that timestamp
        /// against the preference; else from the instrument timestamp against TRIAL_PERIOD_DAYS.
        /// Example: saved 30 days ago with 28 preference days expires; an instrument timestamp 10
        /// days old without the toggle does not.
        /// </summary>
        private bool IsPinExpired(EarSide side)
        {
            bool isPinExpired = false;
            short? trialPeriod = FittingFramework.LockUnlockHandler.GetPinCodeTrialPeriod(side);
            if (trialPeriod.HasValue)
            {
                DateTimeOffset? trialSavedTimestamp = FittingFramework.LockUnlockHandler.GetPinCodeTrialSavedTimestamp(side);
                Preference trialDaysPreference = _PreferenceService.GetPreference("PinCodeTrialDays");
                short trialDays = _PreferenceService.GetValue<short>("PinCodeTrialDays");

                if (trialPeriod.Value == TRIAL_PERIOD)
                {
                    DateTimeOffset? hiTimestamp = Session.GetHITimestamp(side);
                    if (hiTimestamp.HasValue)
                    {
                        if (IsSold(side))
                        {
                            isPinExpired = true;
                        }
                        else
                        {
                            bool showLockToggle = _PreferenceService.GetValue<bool>("ShowLockToggle");
                            bool hasTrialSavedTimestamp = trialDaysPreference != null
                                                          && trialSavedTimestamp.HasValue
                                                          && trialSavedTimestamp.Value != DateTimeOffset.MinValue;

                            if (hasTrialSavedTimestamp && showLockToggle)
                            {
                                isPinExpired = DateTimeOffset.UtcNow.Subtract(trialSavedTimestamp.Value).TotalDays >= trialDays;
                            }
                            else
                            {
                                isPinExpired = DateTimeOffset.UtcNow.Subtract(hiTimestamp.Value).TotalDays >= TRIAL_PERIOD_DAYS;
                            }
                        }
                    }
                }
            }

            return isPinExpired;
        }

        /// <summary>
        /// Adds Telecoil and DAI bits to each side's options when the product store offers the
        /// option but the device lacks it. Bits already set by the caller also count, so a side is
        /// reported whenever its options end up non-zero.
        /// </summary>
        public EarSide MissingTelDAIOptions(ref DeviceOptions rightHIOptions, ref DeviceOptions leftHIOptions)
        {
            EarSide missingSide = EarSide.None;
            IActiveProduct leftActiveProduct = Session.LeftActiveProduct;
            IActiveProduct rightActiveProduct = Session.RightActiveProduct;

            if (rightActiveProduct != null)
            {
                if (IsOptionMismatched(rightActiveProduct, DeviceOptions.Telecoil))
                {
                    rightHIOptions |= DeviceOptions.Telecoil;
                }

                if (IsOptionMismatched(rightActiveProduct, DeviceOptions.DAI))
                {
                    rightHIOptions |= DeviceOptions.DAI;
                }
            }

            if (leftActiveProduct != null)
            {
                if (IsOptionMismatched(leftActiveProduct, DeviceOptions.Telecoil))
                {
                    leftHIOptions |= DeviceOptions.Telecoil;
                }

                if (IsOptionMismatched(leftActiveProduct, DeviceOptions.DAI))
                {
                    leftHIOptions |= DeviceOptions.DAI;
                }
            }

            if (rightHIOptions != 0)
            {
                missingSide = EarSide.Right;
            }

            if (leftHIOptions != 0)
            {
                missingSide.Include(EarSide.Left);
            }

            return missingSide;
        }

        /// <summary>
        /// Same test as MissingTelDAIOptions without returning which options differ; a missing
        /// active product never mismatches.
        /// </summary>
        public EarSide GetMismatchedTelDAIOptionsSide()
        {
            IActiveProduct leftActiveProduct = Session.LeftActiveProduct;
            IActiveProduct rightActiveProduct = Session.RightActiveProduct;
            EarSide mismatchedSide = EarSide.None;

            if (IsOptionMismatched(leftActiveProduct, DeviceOptions.Telecoil) || IsOptionMismatched(leftActiveProduct, DeviceOptions.DAI))
            {
                mismatchedSide = EarSide.Left;
            }

            if (IsOptionMismatched(rightActiveProduct, DeviceOptions.Telecoil) || IsOptionMismatched(rightActiveProduct, DeviceOptions.DAI))
            {
                mismatchedSide.Include(EarSide.Right);
            }

            return mismatchedSide;
        }

        /// <summary>
        /// Reduces to: the store offers the option and the device does not have it. An option the
        /// device has but the store does not offer is no mismatch. Example: AvailableOptions
        /// contains the Telecoil bit and the device lacks Telecoil gives true.
        /// </summary>
        private bool IsOptionMismatched(IActiveProduct activeProduct, DeviceOptions option)
        {
            bool isOptionMismatched = false;
            if (activeProduct != null)
            {
                bool hasDeviceOption = activeProduct.HasDeviceOption(option);
                bool isOptionAvailable = (activeProduct.ProductStore.AvailableOptions & (int)option) > 0;
                isOptionMismatched = isOptionAvailable && hasDeviceOption != isOptionAvailable;
            }

            return isOptionMismatched;
        }

        /// <summary>
        /// True when either side exceeds; each side is checked with its own calibration, which may
        /// be null.
        /// </summary>
        public bool ProductExceedsMaxMPO(IDeviceCalibration leftDeviceCalibration, IDeviceCalibration rightDeviceCalibration)
        {
            return ProductExceedsMaxMPO(EarSide.Left, leftDeviceCalibration) || ProductExceedsMaxMPO(EarSide.Right, rightDeviceCalibration);
        }

        /// <summary>
        /// Only connected sides are checked. The calibration for the detected configuration is used
        /// unless one is passed in, and specifications are loaded from a passed calibration. The
        /// single max-MPO entry of the product's spec type is parsed and adjusted; zero or several
        /// entries give false. Example: "128", preference tolerance 1, ANSI package: 128 + 3 + 1 =
        /// 132, which reaches MaxMPOdBSPL. A non-ANSI product keeps 128 and stays below.
        /// </summary>
        private bool ProductExceedsMaxMPO(EarSide side, IDeviceCalibration deviceCalibration = null)
        {
            bool exceedsMaxMPO = false;
            if (DeviceManager.Get<IDeviceConnect>().ConnectedSide.ContainsSide(side))
            {
                var deviceDetected = GetDeviceInformation(side);
                var product = Session.ConfigMan.GetProduct(deviceDetected.DeviceName.Name, deviceDetected.PrivateLabel, false) as Product;
                if (product != null && product.DevicePowerLevels != null)
                {
                    try
                    {
                        DeviceCalibration calibration = product.DevicePowerLevels.FirstOrDefault(dc => dc.DeviceConfig == deviceDetected.CurrentConfiguration);
                        if (deviceCalibration != null)
                        {
                            calibration = deviceCalibration as DeviceCalibration;
                        }

                        if (calibration != null)
                        {
                            if (IsLongTubeDevice(deviceDetected))
                            {
                                SwitchToLongTubeSpecFile(calibration);
                            }

                            if (deviceCalibration != null)
                            {
                                Session.ConfigMan.LoadSpecifications(calibration, product);
                            }

                            if (calibration.Specifications == null)
                            {
                                // Product specifications are loaded only when the chosen
                                // calibration has none yet.
                                Session.ConfigMan.LoadSpecifications(product);
                            }

                            var maxMPOSpecifications = GetMaxMPOSpecification(product, calibration.Specifications);
                            if (maxMPOSpecifications != null && maxMPOSpecifications.Count() == 1)
                            {
                                var maxMPOSpecification = maxMPOSpecifications.FirstOrDefault();
                                if (maxMPOSpecification != null && !string.IsNullOrEmpty(maxMPOSpecification.Value))
                                {
                                    if (double.TryParse(maxMPOSpecification.Value, out double maxMPO))
                                    {
                                        double tolerance = _PreferenceService.GetValue<double>("MPOTolerance");
                                        maxMPO = AdjustedValueWithTolerance(product, maxMPO, MPOTolerance + tolerance);
                                        if (maxMPO >= MaxMPOdBSPL)
                                        {
                                            exceedsMaxMPO = true;
                                        }
                                    }
                                    else
                                    {
                                        // An unparseable value throws here and is caught below, so
                                        // it is only logged and the side is reported as not
                                        // exceeding.
                                        throw new Exception("UnKnown MaxMPO Value defined in the Sepcification File");
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        CyveZoLogger.Instance.LogException(ex);
                    }
                }
            }

            return exceedsMaxMPO;
        }

        /// <summary>
        /// Tests the bit with value 2048 in OptionsForDevice; a null device information makes the
        /// expression null, which compares as false.
        /// </summary>
        private bool IsLongTubeDevice(IDeviceInformation deviceInformation)
        {
            return (deviceInformation?.OptionsForDevice & 2048) > 0;
        }

        /// <summary>
        /// Skipped when the path is null or already contains "_LongTube.spec". Example:
        /// "Model.spec" becomes "Model_LongTube.spec"; the calibration is changed in place.
        /// </summary>
        private void SwitchToLongTubeSpecFile(DeviceCalibration calibration)
        {
            if (calibration?.SpecificationFilePath?.Contains(LongTubeSpecFileExtension) == false)
            {
                int extensionIndex = calibration.SpecificationFilePath.IndexOf(SpecFileExtension);
                calibration.SpecificationFilePath = calibration.SpecificationFilePath.Substring(0, extensionIndex) + LongTubeSpecFileExtension;
            }
        }

        /// <summary>
        /// Returns null for a missing product or specification list. Keeps max-MPO entries of the
        /// product's spec type and, only for the IEC 1983 type, falls back to the plain IEC type
        /// when none match.
        /// </summary>
        private IEnumerable<Specification> GetMaxMPOSpecification(IProduct prod, List<Specification> specifications)
        {
            if (prod == null || specifications == null)
            {
                return null;
            }

            string specificationType = GetSpecificationTypeFromProduct(prod);
            IEnumerable<Specification> maxMPOSpecifications = specifications.Where(spec => spec.SpecType == specificationType && spec.IsMaxMPO);
            if (maxMPOSpecifications == null || !maxMPOSpecifications.Any())
            {
                if (specificationType == SpecIEC0)
                {
                    maxMPOSpecifications = specifications.Where(spec => spec.SpecType == SpecIEC0_0 && spec.IsMaxMPO);
                }
            }

            return maxMPOSpecifications;
        }

        /// <summary>
        /// The ANSI and ANSI-extended algorithm packages use the ANSI spec type; every other
        /// product, including null, uses the IEC 1983 type.
        /// </summary>
        private string GetSpecificationTypeFromProduct(IProduct product)
        {
            string specificationType = SpecIEC0;
            if (product != null && (product.AlgoPackage == AlgoPackage.Ansi || product.AlgoPackage == AlgoPackage.AnsiExtended))
            {
                specificationType = SpecANSI;
            }

            return specificationType;
        }

        /// <summary>
        /// Relies on enum order: packages at or above Ansi get the tolerance added, lower ones are
        /// returned unchanged.
        /// </summary>
        private double AdjustedValueWithTolerance(IProduct product, double value, double tolerance)
        {
            if (product != null && product.AlgoPackage >= AlgoPackage.Ansi)
            {
                value += tolerance;
            }

            return value;
        }

        /// <summary>
        /// This method is to find the exact side which needs to be reconfigured.
        /// </summary>
        /// <param name="leftProduct"></param>
        /// <param name="rightProduct"></param>
        /// <returns>EarSide - Side to be reconfigured.</returns>
        public EarSide ReconfigurationNeeded(IProduct rightProduct, IProduct leftProduct)
        {
            // Only sides not currently connected are considered.
            var connectedSide = FittingFramework.SessionProperties.GetConnectedSide();
            EarSide side = EarSide.None;

            if (!connectedSide.ContainsSide(EarSide.Right) && ReconfigurationNeeded(EarSide.Right, rightProduct))
            {
                side.Include(EarSide.Right);
            }

            if (!connectedSide.ContainsSide(EarSide.Left) && ReconfigurationNeeded(EarSide.Left, leftProduct))
            {
                side.Include(EarSide.Left);
            }
            return side;
        }

        /// <summary>
        /// Sets product.RecommendedDeviceConfig as a side effect: the session product's
        /// configuration when the side's active product has the same ProductID, else the product's
        /// own. Reconfiguration is needed only for a non-custom product whose recommendation
        /// differs from its current configuration, which can only arise in the first case.
        /// </summary>
        private bool ReconfigurationNeeded(EarSide side, IProduct product)
        {
            if (product != null)
            {
                if (Session.GetActiveProduct(side) != null) //only reconfigure sides already fitted in session
                {
                    if (Session.GetActiveProduct(side).ProductStore.ProductID == product.ProductID)
                    {
                        product.RecommendedDeviceConfig = Session.GetActiveProduct(side).ProductStore.CurrentDeviceConfig;
                    }
                    else
                    {
                        product.RecommendedDeviceConfig = product.CurrentDeviceConfig;
                    }
                }
                else
                {
                    product.RecommendedDeviceConfig = product.CurrentDeviceConfig;
                }
                return !product.IsCustomDevice() && product.RecommendedDeviceConfig != product.CurrentDeviceConfig;
            }

            return false;
        }

        /// <summary>
        /// Sides where reconfiguration is available and the instrument is fresh or the side is in
        /// initialFitSide.
        /// </summary>
        public EarSide ReconfigurationRecommended(EarSide initialFitSide)
        {
            EarSide side = EarSide.None;
            if (GetIsReconfigurationAvailable(EarSide.Right))
            {
                if (GetIsFreshInstrument(EarSide.Right) || initialFitSide.ContainsSide(EarSide.Right))
                {
                    side.Include(EarSide.Right);
                }
            }
            if (GetIsReconfigurationAvailable(EarSide.Left))
            {
                if (GetIsFreshInstrument(EarSide.Left) || initialFitSide.ContainsSide(EarSide.Left))
                {
                    side.Include(EarSide.Left);
                }
            }
            return side;
        }

        /// <summary>
        /// Skipped entirely when either product supports a detectable receiver. Otherwise the
        /// database-to-instrument timestamp mismatch is computed once and shared by both sides.
        /// </summary>
        public EarSide GetShouldReconfigureSide(IProduct leftProduct, IProduct rightProduct)
        {
            EarSide reconfigureSide = EarSide.None;

            bool isRecevierDeviceConnected = rightProduct != null && rightProduct.IsDetectableReceiverSupported || ((leftProduct != null) ? leftProduct.IsDetectableReceiverSupported : false);

            if (!isRecevierDeviceConnected)
            {
                EarSide mismatchSide = GetDatabaseToHiMismatchSide();

                if (ShouldReconfigureSide(EarSide.Left, leftProduct, mismatchSide))
                {
                    reconfigureSide.Include(EarSide.Left);
                }

                if (ShouldReconfigureSide(EarSide.Right, rightProduct, mismatchSide))
                {
                    reconfigureSide.Include(EarSide.Right);
                }
            }

            return reconfigureSide;
        }

        /// <summary>
        /// Throws for Both. A side is reconfigured when reconfiguration is available and the device
        /// is fresh, configurations differ within the same aid type, product IDs differ, or the
        /// saved timestamp differs from the device.
        /// </summary>
        private bool ShouldReconfigureSide(EarSide side, IProduct product, EarSide mismatchSide)
        {
            if (side.IsBinaural())
            {
                throw new ArgumentException("Side argument is not monaural");
            }

            var shouldReconfigureSide = false;
            if (product != null && GetIsReconfigurationAvailable(side))
            {
                var isLegacyTransfer = FittingFramework.TransferSettings?.IsLegacyTransfer() ?? false;
                // The saved product is the active product's store when there is one, else the
                // product fitted in host data.
                IProduct existingFittedProduct =  Session.GetActiveProduct(side)?.ProductStore ?? HostHandler.GetFittedProduct(side);
                shouldReconfigureSide = IsFreshInstrumentOnSide(side)
                                     || IsConfigurationMismatchBetween(product, existingFittedProduct)
                                     || !IsSameProductIDBetweenSessionAndDetected(side, product, isLegacyTransfer) 
                                     || mismatchSide.ContainsSide(side);
            }

            return shouldReconfigureSide;
        }

        public EarSide GetShouldSetupPhysicalPropertiesSide(IProduct leftProduct, IProduct rightProduct)
        {
            EarSide setupSide = EarSide.None;

            if (ShouldSetupPhysicalPropertiesSide(EarSide.Left, leftProduct))
            {
                setupSide.Include(EarSide.Left);
            }

            if (ShouldSetupPhysicalPropertiesSide(EarSide.Right, rightProduct))
            {
                setupSide.Include(EarSide.Right);
            }

            return setupSide;
        }

        /// <summary>
        /// Throws for Both. Custom devices qualify only when more than one vent configuration value
        /// exists; then the fresh, configuration and product ID triggers of the reconfiguration
        /// check apply, without the timestamp mismatch.
        /// </summary>
        private bool ShouldSetupPhysicalPropertiesSide(EarSide side, IProduct product)
        {
            if (side.IsBinaural())
            {
                throw new ArgumentException("Side argument is not monaural");
            }

            var shouldSetupPhysicalPropertiesSide = false;
            if (product != null)
            {
                var isLegacyTransfer = FittingFramework.TransferSettings?.IsLegacyTransfer() ?? false;

                IProduct existingFittedProduct = Session.GetActiveProduct(side)?.ProductStore ?? HostHandler.GetFittedProduct(side);

                bool hasMultipleVentsAvailable = HasMultipleVentsAvailable(side, product);

                bool WouldDisplayCustomPhysicalProperties = !product.IsCustomDevice() ||
                                                                    (product.IsCustomDevice() & hasMultipleVentsAvailable);

                shouldSetupPhysicalPropertiesSide = WouldDisplayCustomPhysicalProperties &&
                                                            (    IsFreshInstrumentOnSide(side) 
                                                              || IsConfigurationMismatchBetween(product, existingFittedProduct)
                                                              || !IsSameProductIDBetweenSessionAndDetected(side, product, isLegacyTransfer)
                                                            );
            }
            return shouldSetupPhysicalPropertiesSide;
        }

        /// <summary>
        /// Looks up the VentConfiguration feature among the regular-vent physical property features
        /// for the product's current configuration; more than one value means multiple vents.
        /// </summary>
        private bool HasMultipleVentsAvailable(EarSide side, IProduct product)
        {
            var features = FittingFramework.PhysicalPropertiesHandler.GetPhysicalPropertyFeatures(side, product, product.CurrentDeviceConfig, VentTypes.Regular);
            var ventConfigurationFeature = features?.OfType<VentFeature>()?.Where(feature => feature.FeatureID == "VentConfiguration")?.FirstOrDefault();
            var ventConfigurationValues = ventConfigurationFeature?.FeatureValues;
            return ventConfigurationValues != null && ventConfigurationValues.Count > 1;
        }

        /// <summary>
        /// True only when both products have the same aid type and different current
        /// configurations; differing aid types never count.
        /// </summary>
        private bool IsConfigurationMismatchBetween(IProduct firstProduct, IProduct secondProduct)
        {
            return firstProduct?.AidType == secondProduct?.AidType && firstProduct?.CurrentDeviceConfig != secondProduct?.CurrentDeviceConfig;
        }

        public EarSide PlatformForSpeechTargetSupportChangedSide(IProduct rightProduct, IProduct leftProduct)
        {
            var mismatchedSide = EarSide.None;
            if (rightProduct != null && PlatformForSpeechTargetSupportChanged(EarSide.Right, rightProduct))
            {
                mismatchedSide.Include(EarSide.Right);
            }

            if (leftProduct != null && PlatformForSpeechTargetSupportChanged(EarSide.Left, leftProduct))
            {
                mismatchedSide.Include(EarSide.Left);
            }

            return mismatchedSide;
        }

        /// <summary>
        /// A change means the session's product for that side and the new product disagree on
        /// whether the fitting rule manager uses speech stimulus.
        /// </summary>
        private bool PlatformForSpeechTargetSupportChanged(EarSide side, IProduct newProduct)
        {
            bool isPlatformForSpeechTargetSupportChanged = false;
            if (newProduct != null)
            {
                bool isPlatformSupportingSpeechTargets = CanSessionPlatformSupportSpeechTargets(side);
                bool doesProductSupportSpeechTargets = Session.FittingRuleManager.ShouldUseSpeechStimulus(newProduct);
                isPlatformForSpeechTargetSupportChanged = isPlatformSupportingSpeechTargets != doesProductSupportSpeechTargets;
            }

            return isPlatformForSpeechTargetSupportChanged;
        }

        /// <summary>
        /// None gives false; Both is true when either side's session product supports speech
        /// targets.
        /// </summary>
        public bool CanSessionPlatformSupportSpeechTargets(EarSide side = EarSide.Both)
        {
            bool canSupportSpeechTargets = false;
            if (side == EarSide.None)
            {
                return canSupportSpeechTargets;
            }

            if (side == EarSide.Both)
            {
                canSupportSpeechTargets |= CanSessionPlatformSupportSpeechTargets(EarSide.Left);
                canSupportSpeechTargets |= CanSessionPlatformSupportSpeechTargets(EarSide.Right);
            }
            else
            {
                IProduct product = FittingFramework.SessionProperties.GetProduct(side);
                canSupportSpeechTargets = Session.FittingRuleManager.ShouldUseSpeechStimulus(product);
            }

            return canSupportSpeechTargets;
        }

        public bool CanSessionFittingRuleSupportSpeechTargets()
        {
            RulePrefValue targetRule = FittingFramework.SessionProperties.GetTargetRule();
            return Session.FittingRuleManager.CanFittingRuleSupportSpeechTargets(targetRule);
        }

        /// <summary>
        /// Throws for Both. Uses the detected and MinValue test of GetIsFreshInstrument without its
        /// active product conditions.
        /// </summary>
        public bool IsFreshInstrumentOnSide(EarSide side)
        {
            if (side.IsBinaural())
            {
                throw new ArgumentException("Side argument is not monaural");
            }

            var isConnected = DeviceManager.Get<IDeviceDetect>().GetDetectedSide().ContainsSide(side);
            return isConnected && DeviceManager.Get<IDeviceSession>().GetDateModified(side) == DateTimeOffset.MinValue;
        }

        /// <summary>
        /// Every side where reconfiguration is available, without the freshness condition.
        /// </summary>
        public EarSide ReconfigurationRecommendedExpressFit()
        {
            EarSide side = EarSide.None;
            if (GetIsReconfigurationAvailable(EarSide.Right))
            {
                side.Include(EarSide.Right);
            }
            if (GetIsReconfigurationAvailable(EarSide.Left))
            {
                side.Include(EarSide.Left);
            }
            return side;
        }

        public EarSide GetReconfigurationAvailableSide()
        {
            EarSide reconfigSide = EarSide.None;
            if (GetIsReconfigurationAvailable(EarSide.Left))
            {
                reconfigSide.Include(EarSide.Left);
            }
            if (GetIsReconfigurationAvailable(EarSide.Right))
            {
                reconfigSide.Include(EarSide.Right);
            }
            return reconfigSide;
        }

        /// <summary>
        /// The detected device's product must be known and non-custom, the device must not support
        /// a detectable receiver, and the product must have more than one device power level to
        /// choose from.
        /// </summary>
        private bool GetIsReconfigurationAvailable(EarSide side)
        {
            var reconfigurationAvailable = false;
            var deviceDetected = GetDeviceInformation(side);

            if (deviceDetected != null)
            {
                var product = Session.ConfigMan.GetProduct(deviceDetected.DeviceName.Name, deviceDetected.PrivateLabel) as Product;

                var isReceiverDeviceConnected = deviceDetected.IsDetectableReceiverSupported;

                if (!isReceiverDeviceConnected &&
                    product != null &&
                    !product.IsCustomDevice() &&
                    product.DevicePowerLevels.Count > 1)
                {
                    reconfigurationAvailable = true;
                }
            }

            return reconfigurationAvailable;
        }

        /// <summary>
        /// Sides whose given product differs in ProductID or CustomerCode from the session or saved
        /// product; by default sides reported as connected are removed.
        /// </summary>
        public EarSide WrongProductId(IProduct rightProduct, IProduct leftProduct, bool checkConnecteSide = true)
        {
            EarSide side = EarSide.None;

            var isLegacyTransfer = FittingFramework.TransferSettings?.IsLegacyTransfer() ?? false;

            if (rightProduct != null && !IsSameProductIDBetweenSessionAndDetected(EarSide.Right, rightProduct, isLegacyTransfer))
            {
                side.Include(EarSide.Right);
            }
            if (leftProduct != null && !IsSameProductIDBetweenSessionAndDetected(EarSide.Left, leftProduct, isLegacyTransfer))
            {
                side.Include(EarSide.Left);
            }
            if(checkConnecteSide)
            {
                side = FilterConnectedSide(side);
            }
            return side;
        }

        /// <summary>
        /// This method returns the sides whose connected device differs from the session, either by product ID
        /// (ignoring the simulating side) or by serial number.
        /// </summary>
        /// <param name="leftProduct"></param>
        /// <param name="rightProduct"></param>
        /// <param name="simulatingSide">Side that is being simulated</param>
        /// <returns>EarSide - Sides with a different device.</returns>
        public EarSide GetDeviceDifferentSide(IProduct leftProduct, IProduct rightProduct, EarSide simulatingSide)
        {            
            // The simulated side is removed from product ID differences only; serial differences
            // still count for every side.
            var differentProductIDSide =  WrongProductId(rightProduct, leftProduct).ReturnExcluding(simulatingSide);
            return GetDeviceWrongSerialSide().GetCombinedSide(differentProductIDSide);
        }

        /// <summary>
        /// Only checked for non-wireless communication devices. Swapped when a connected serial
        /// equals the opposite side's session serial. Example: right device serial "B2" with left
        /// session serial "B2" gives true.
        /// </summary>
        public bool AreDevicesSwapped(IDeviceInformation leftDeviceInformation, IDeviceInformation rightDeviceInformation)
        {
            bool devicesSwapped = false;
            if (!FittingFramework.Connection.IsCommunicationDeviceWireless)
            {
                var connectedLeftSN = leftDeviceInformation?.SerialNumber;
                var connectedRightSN = rightDeviceInformation?.SerialNumber;

                var sessionLeftSN = FittingFramework.SessionProperties.GetSerialNumber(EarSide.Left);
                var sessionRightSN = FittingFramework.SessionProperties.GetSerialNumber(EarSide.Right);

                devicesSwapped = (!string.IsNullOrEmpty(connectedRightSN) && connectedRightSN == sessionLeftSN)
                              || (!string.IsNullOrEmpty(connectedLeftSN) && connectedLeftSN == sessionRightSN);
            }
            return devicesSwapped;
        }

        /// <summary>
        /// Both values fall back to "0", so a missing device serial and a missing opposite session
        /// serial compare equal and give true. Only single sides on non-wireless connections are
        /// checked.
        /// </summary>
        public bool IsDeviceSwapped(EarSide side)
        {
            var devicesSame = false;
            if (side.IsMonaural() && !FittingFramework.Connection.IsCommunicationDeviceWireless)
            {
                var connectedDeviceSerialNumber = FittingFramework.Connection?.GetDeviceInformation(side)?.SerialNumber ?? "0";
                var storedSerialNumber = FittingFramework?.SessionProperties?.GetSerialNumber(side.ReturnOppositeSide()) ?? "0";
                devicesSame = connectedDeviceSerialNumber == storedSerialNumber;
            }

            return devicesSame;
        }

        /// <summary>
        /// This method is to find whether on clicking simulation the configuration change.
        /// </summary>
        /// <param name="leftProduct"></param>
        /// <param name="rightProduct"></param>
        /// <returns>EarSide</returns>
        public EarSide ConfigurationChangedinSimulation(IProduct leftProduct, IProduct rightProduct)
        {
            var mismatchedSide = EarSide.None;

            var isLegacyTransfer = FittingFramework.TransferSettings?.IsLegacyTransfer() ?? false;

            if (rightProduct != null && !VerifyConfiguration(EarSide.Right, rightProduct, isLegacyTransfer))
            {
                mismatchedSide.Include(EarSide.Right);
            }
            if (leftProduct != null && !VerifyConfiguration(EarSide.Left, leftProduct, isLegacyTransfer))
            {
                mismatchedSide.Include(EarSide.Left);
            }
            // Sides reported as connected are removed before returning.
            mismatchedSide = FilterConnectedSide(mismatchedSide);
            return mismatchedSide;
        }

        /// <summary>
        /// Both ProductID and CustomerCode must match. With no session or saved product the IDs
        /// count as the same, except in a legacy transfer, where the saved fitted product must not
        /// be legacy.
        /// </summary>
        private bool IsSameProductIDBetweenSessionAndDetected(EarSide earSide, IProduct product, bool isLegacyTransfer)
        {
            var sameProductId = true;
            if (product != null)
            {
                IProduct sessionProduct = Session.GetActiveProduct(earSide)?.ProductStore
                                          ?? HostHandler.GetFittedProduct(earSide);
                if (sessionProduct != null)
                {
                    string productIDDetected = sessionProduct.ProductID;
                    string productIDSession = product.ProductID;
                    sameProductId = productIDDetected == productIDSession && product.CustomerCode == sessionProduct.CustomerCode;
                }
                else if (isLegacyTransfer)
                {
                    // In case of legacy transfer, there is no session product so it doesn't make sense to do comparison.
                    // Instead check whether the product from the fitting data is a legacy product.
                    var fittedProduct = earSide == EarSide.Right ? HostHandler.RightSessionInformation.Product : HostHandler.LeftSessionInformation.Product;
                    sameProductId = fittedProduct == null || fittedProduct.IsLegacy == false;
                }
            }

            return sameProductId;
        }

        /// <summary>
        /// Sides where product ID, customer code and current configuration all match the session or
        /// saved product; a missing product never matches.
        /// </summary>
        public EarSide SameProductIDAndConfigurationSideBetweenSessionAndDetected(IProduct leftProduct, IProduct rightProduct)
        {
            EarSide earSide = EarSide.None;
            if (leftProduct != null && IsSameProductIDAndConfigurationBetweenSessionAndDetected(leftProduct, EarSide.Left))
            {
                earSide = EarSide.Left;
            }

            if (rightProduct != null && IsSameProductIDAndConfigurationBetweenSessionAndDetected(rightProduct, EarSide.Right))
            {
                earSide.Include(EarSide.Right);
            }

            return earSide;
        }

        private bool IsSameProductIDAndConfigurationBetweenSessionAndDetected(IProduct product, EarSide side)
        {
            bool isSameProductIDAndConfiguration = false;

            if (product != null)
            {
                IProduct sessionProduct = Session.GetActiveProduct(side)?.ProductStore
                                          ?? HostHandler.GetFittedProduct(side);

                if (sessionProduct != null)
                {
                    string sessionProductId = sessionProduct.ProductID;
                    string productId = product.ProductID;
                    isSameProductIDAndConfiguration = sessionProductId == productId
                                                       && sessionProduct.CustomerCode == product.CustomerCode
                                                       && sessionProduct.CurrentDeviceConfig == product.CurrentDeviceConfig;
                }
            }
            return isSameProductIDAndConfiguration;
        }

        /// <summary>
        /// Fails only when not a legacy transfer, product IDs match, and the side's active product
        /// can be reconfigured, is not connected and has a different current configuration.
        /// </summary>
        private bool VerifyConfiguration(EarSide earSide, IProduct product, bool isLegacyTransfer)
        {
            var configurationMatch = true;

            if (!isLegacyTransfer && IsSameProductIDBetweenSessionAndDetected(earSide, product, isLegacyTransfer) && product != null)
            {
                IActiveProduct activeProduct = Session.GetActiveProduct(earSide);
                if (activeProduct != null && activeProduct.CanBeReconfigured &&
                    !activeProduct.IsConnected && activeProduct.ProductStore.CurrentDeviceConfig != product.CurrentDeviceConfig)
                {
                    configurationMatch = false;
                }
            }

            return configurationMatch;
        }

        /// <summary>
        /// Removes the sides the session properties report as connected.
        /// </summary>
        private EarSide FilterConnectedSide(EarSide audiogramMismatchedSide)
        {
            var connectedSide = FittingFramework.SessionProperties.GetConnectedSide();
            return audiogramMismatchedSide.ReturnExcluding(connectedSide);
        }

        private bool HasSameAccessories(IProduct productLeft, IProduct productRight)
        {
            bool hasSameAccessories = false;
            if (productLeft != null && productRight != null
                && productLeft.IsWireless && productRight.IsWireless
                && productLeft.SupportedAccessories.Count == productRight.SupportedAccessories.Count)
            {
                hasSameAccessories = true;
                for (int i = 0; i < productLeft.SupportedAccessories.Count; i++)
                {
                    if (productLeft.SupportedAccessories[i].Type != productRight.SupportedAccessories[i].Type
                        || productLeft.SupportedAccessories[i].IsValid != productRight.SupportedAccessories[i].IsValid)
                    {
                        hasSameAccessories = false;
                        break;
                    }
                }
            }

            return hasSameAccessories;
        }

        /// <summary>
        /// A sold device is marked by a trial saved timestamp equal to the extension's sold date.
        /// </summary>
        private bool IsSold(EarSide side)
        {
            DateTimeOffset? pinCodeDate = FittingFramework?.LockUnlockHandler?.GetPinCodeTrialSavedTimestamp(side);
            return pinCodeDate == DateTimeOffsetExtension.SoldDate();
        }


        /// <summary>
        /// Only Pro-level patients outside a monaural-to-binaural change get a choice. Sides
        /// supporting multiple compression modes are taken, read-only and Satisfy-enabled sides
        /// removed, and if any side was already fitted, in saved data or on a non-fresh detected
        /// device, no side gets the choice.
        /// </summary>
        public EarSide GetCompressionSelectionAvailableSide(IDeviceCalibration leftCalibration, IDeviceCalibration rightCalibration)
        {
            EarSide compressionSelectionSide = EarSide.None;
            if (Session.Patient.ExperienceLevel == ExperienceLevels.Pro && !Session.IsMonauralToBinaural)
            {
                compressionSelectionSide = GetMultipleCompressionSide(leftCalibration, rightCalibration);

                compressionSelectionSide.Exclude(ReadOnlySide());

                // If Satisfy (the same product) is connected, there is no need to select compression
                compressionSelectionSide.Exclude(FittingFramework.Satisfy.GetSatisfyEnabledSide());  

                if (AlreadyFittedSide() != EarSide.None)
                {
                    compressionSelectionSide = EarSide.None;
                }
            }

            return compressionSelectionSide;
        }

        private EarSide GetMultipleCompressionSide(IDeviceCalibration leftCalibration, IDeviceCalibration rightCalibration)
        {
            EarSide sideToCheckForCompression = GetSideToCheckForCompressionAvailability(leftCalibration, rightCalibration);

            EarSide multipleCompressionSupportedSide = EarSide.None;
            if (sideToCheckForCompression.ContainsSide(EarSide.Left) && IsMultipleCompressionSupported(Session.LeftActiveProduct, leftCalibration))
            {
                multipleCompressionSupportedSide = EarSide.Left;
            }

            if (sideToCheckForCompression.ContainsSide(EarSide.Right) && IsMultipleCompressionSupported(Session.RightActiveProduct, rightCalibration))
            {
                multipleCompressionSupportedSide.Include(EarSide.Right);
            }

            return multipleCompressionSupportedSide;
        }

        /// <summary>
        /// Detected sides take priority; with nothing detected, the sides that received a
        /// calibration are checked.
        /// </summary>
        private EarSide GetSideToCheckForCompressionAvailability(IDeviceCalibration leftCalibration, IDeviceCalibration rightCalibration)
        {
            EarSide sideToCheckForCompressionAvailability = EarSide.None;

            EarSide connectedSide = DeviceManager.Get<IDeviceDetect>().GetDetectedSide();
            if (connectedSide != EarSide.None)
            {
                sideToCheckForCompressionAvailability = connectedSide;
            }
            else
            {
                if (leftCalibration != null)
                {
                    sideToCheckForCompressionAvailability.Include(EarSide.Left);
                }
                if (rightCalibration != null)
                {
                    sideToCheckForCompressionAvailability.Include(EarSide.Right);
                }
            }

            return sideToCheckForCompressionAvailability;
        }
        /// <summary>
        /// With a calibration and a reconfigurable product, support is judged for the calibration's
        /// configuration; otherwise for the current one. A missing product gives false.
        /// </summary>
        private bool IsMultipleCompressionSupported(IActiveProduct activeProduct, IDeviceCalibration calibration)
        {
            var isMultipleCompressionSupported = false;
            if (activeProduct != null)
            {
                if (calibration != null && activeProduct.CanBeReconfigured)
                {
                    isMultipleCompressionSupported = activeProduct.SupportsMultipleCompressionModesInGivenConfiguration(calibration.DeviceConfig);
                }
                else
                {
                    isMultipleCompressionSupported = activeProduct.SupportsMultipleCompressionModesInCurrentConfiguration;
                }
            }

            return isMultipleCompressionSupported;
        }

        // Hardware must return no information when reading Read Only devices, on those devices we should skip showing
        // the compression panel that would require compression to be read from devices before user decides.
        private EarSide ReadOnlySide()
        {
            EarSide readOnlySide = EarSide.None;
            // Equality is used below, so a side is read-only here only when it is the sole
            // detected side; with both detected the result is None.
            EarSide detectedSide = DeviceManager.Get<IDeviceDetect>().GetDetectedSide();
            if (detectedSide == EarSide.Left && Session.LeftInstrumentStatus == InstrumentStatus.ReadOnly)
            {
                readOnlySide = EarSide.Left;
            }
            if (detectedSide == EarSide.Right && Session.RightInstrumentStatus == InstrumentStatus.ReadOnly)
            {
                readOnlySide = EarSide.Right;
            }

            return readOnlySide;
        }

        /// <summary>
        /// Combines sides with a saved product in host data and detected sides that are not fresh
        /// under skipValidation. Both saved session information entries are dereferenced, so they
        /// must exist.
        /// </summary>
        private EarSide AlreadyFittedSide()
        {
            EarSide fromSession = EarSide.None;

            if (FittingFramework.HostHandler.LeftSessionInformation.Product != null)
            {
                fromSession = EarSide.Left;
            }

            if (FittingFramework.HostHandler.RightSessionInformation.Product != null)
            {
                fromSession.Include(EarSide.Right);
            }

            EarSide fromDevice = EarSide.None;
            EarSide detected = DeviceManager.Get<IDeviceDetect>().GetDetectedSide();
            if (detected.ContainsSide(EarSide.Left) && !GetIsFreshInstrument(EarSide.Left, true))
            {
                fromDevice = EarSide.Left;
            }
            if (detected.ContainsSide(EarSide.Right) && !GetIsFreshInstrument(EarSide.Right, true))
            {
                fromDevice.Include(EarSide.Right);
            }

            return fromSession.GetCombinedSide(fromDevice);
        }

        public bool CalibrationDataExists()
        {
            return CalibrationExistsForSide(EarSide.Left) || CalibrationExistsForSide(EarSide.Right);
        }

        /// <summary>
        /// Calibration exists when the active product's DFS source is not None; no active product
        /// gives false.
        /// </summary>
        public bool CalibrationExistsForSide(EarSide side)
        {
            var calibrationDataExists = false;

            var activeProduct = Session.GetActiveProduct(side);
            if (activeProduct != null)
            {
                calibrationDataExists = activeProduct.SourceDFS != DFSSource.None;
            }

            return calibrationDataExists;
        }

        /// <summary>
        /// For Both, true when either session audiogram has points.
        /// </summary>
        public bool HasSessionAudiogram(EarSide side)
        {
            var hasSessionAudiogram = false;

            if (side.ContainsSide(EarSide.Left))
            {
                hasSessionAudiogram |= Fuse3.Shared.Common.AudiogramHelpers.HasAnyPoints(Session.LeftAudiogram);
            }

            if (side.ContainsSide(EarSide.Right))
            {
                hasSessionAudiogram |= Fuse3.Shared.Common.AudiogramHelpers.HasAnyPoints(Session.RightAudiogram);
            }

            return hasSessionAudiogram;
        }

        /// <summary>
        /// Uses the same detection and freshness gate as the audiogram mismatch check, so a fresh
        /// or undetected side gives false.
        /// </summary>
        public bool HasInstrumentAudiogram(EarSide side)
        {
            IAudiogram audiogram = GetHIAudiogram(side);

            return Fuse3.Shared.Common.AudiogramHelpers.HasAnyPoints(audiogram);
        }

        /// <summary>
        /// Only evaluated when the connected side contains the DFU-mode side; the result is those
        /// DFU sides for which no firmware update is available.
        /// </summary>
        public async Task<EarSide> ConnectedDeviceInDFUModeWithoutFirmwareUpdateAvailableSide()
        {
            var deviceConnect = DeviceManager.Get<IDeviceConnect>();
            var inDFUModeSide = deviceConnect.GetDevicesInDFUModeSide();
            EarSide inDFUModeSideWithoutFWUpdateAvailable = EarSide.None;

            if (deviceConnect.ConnectedSide.ContainsSide(inDFUModeSide))
            {
                EarSide firmwareUpdateAvailableSide = await FittingFramework.FirmwareUpdateHandler.GetFirmwareUpdateAvailableSide();
                await LogDeviceInDFUModeInformation(inDFUModeSide);
                inDFUModeSideWithoutFWUpdateAvailable = inDFUModeSide.ReturnExcluding(firmwareUpdateAvailableSide);
            }

            return inDFUModeSideWithoutFWUpdateAvailable;
        }

        private async Task LogDeviceInDFUModeInformation(EarSide side)
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// True when a detected device sits on a side with no saved product in host data.
        /// </summary>
        public bool DeviceAddedToSession()
        {
            var rightDeviceInformation = DeviceManager.Get<IDeviceDetect>().GetDeviceInformation(EarSide.Right);
            var leftDeviceInformation = DeviceManager.Get<IDeviceDetect>().GetDeviceInformation(EarSide.Left);

            return (rightDeviceInformation != null && HostHandler.RightSessionInformation?.Product == null)
                   || (leftDeviceInformation != null && HostHandler.LeftSessionInformation?.Product == null);
        }

        /// <summary>
        /// Example: {"TV", "Stereo", "Bedroom TV"} becomes the three new names; {"Stereo", "TV",
        /// "Bedroom TV"} is returned unchanged. The replacement is the field array itself.
        /// </summary>
        public string[] ValidateStreamerNames(string[] streamerNames)
        {
            return streamerNames.SequenceEqual(_STREAMER_NAMES_TO_REPLACE) ? _NEW_STREAMER_NAMES : streamerNames;
        }

        /// <summary>
        /// Returns the field array itself, so changes made by a caller affect every later result.
        /// </summary>
        public string[] GetDefaultStreamerNames()
        {
            return _NEW_STREAMER_NAMES;
        }

        public bool ConnectedMonaurallyTxDevice(EarSide side)
        {
            IInfoSpaceDataStorage infoSpaceDataStorage = GetInfoSpaceForCrosCheck(side);
            return infoSpaceDataStorage != null && infoSpaceDataStorage.CrosMode == CrosBiCrosModes.Transmitter;
        }

        public bool ConnectedMonaurallyRxDevice(EarSide side)
        {
            IInfoSpaceDataStorage infoSpaceDataStorage = GetInfoSpaceForCrosCheck(side);
            return infoSpaceDataStorage != null && infoSpaceDataStorage.CrosMode == CrosBiCrosModes.Receiver;
        }

        /// <summary>
        /// Only a single side in a non-binaural session is looked up; otherwise null makes both
        /// CROS checks false.
        /// </summary>
        private IInfoSpaceDataStorage GetInfoSpaceForCrosCheck(EarSide side)
        {
            if (!side.IsMonaural() || Session.IsBinaural)
            {
                return null;
            }

            return DeviceManager.Get<IDeviceInfoSpace>()?.GetInfoSpaceDataStorage(side);
        }

        /// <summary>
        /// Both products are required; with either missing nothing is validated.
        /// </summary>
        public void ValidateDedicatedBimodal(IProduct leftProduct, IProduct rightProduct)
        {
            if (leftProduct != null && rightProduct != null)
            {
                var bimodalHelper = new BimodalHelper();
                bimodalHelper.ValidateIfNoDedicatedBimodalInProducts(leftProduct, rightProduct);
            }
        }

        /// <summary>
        /// Only a binaural session is validated, using the active products' stores.
        /// </summary>
        public void ValidateDedicatedBimodal()
        {
            if (Session.IsBinaural)
            {
                IProduct leftProduct = FittingFramework.SessionProperties.GetActiveProduct(EarSide.Left)?.ProductStore;
                IProduct rightProduct = FittingFramework.SessionProperties.GetActiveProduct(EarSide.Right)?.ProductStore;
                ValidateDedicatedBimodal(leftProduct, rightProduct);
            }
        }
    }
}
