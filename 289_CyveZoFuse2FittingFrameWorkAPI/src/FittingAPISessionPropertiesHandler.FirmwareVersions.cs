/*
 * Applies prescribed first-fit settings from the patient's audiogram or experience level to each
 * ear, and reconciles each instrument's firmware with the firmware version recorded in the cloud.
 * SetCloudHIFirmwareVersions matches cloud records to each side and stores their parsed versions
 * in LeftCloudHIFirmwareVersion and RightCloudHIFirmwareVersion, so it has to run before the
 * mismatch, support and update checks can see any cloud version. A major-version mismatch on a
 * simulated side is resolved by UpdateSessionToCurrentMajorFWVersion. It rebuilds the device
 * session from a matching CDI, then refreshes the product's CDI name, firmware string and feature
 * set in that order. Small helpers pick the larger or smaller of two versions and push domain
 * changes to the instrument sessions.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using static CyveZo.XPlatform.Common.EarSideExtentions;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.Helpers;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal partial class FittingAPISessionPropertiesHandler : FittingAPIBase, IFittingAPISessionPropertiesHandler
    {
        #region Prescribed FirstFit

        /// <summary>
        /// Picks the air-conduction curve used by prescribed first fit for one ear, or returns null
        /// when no usable curve exists. Any side other than Left, including Both, reads the right
        /// audiogram.
        /// </summary>
        private ObservableCollection<IPoint> GetAudiogramCurveForPFF(EarSide side)
        {
            // The host audiogram wins over the session audiogram, but only when it is a concrete
            // Audiogram; a host object of another type falls through to the session audiogram.
            var audiogram = (HostRightAudiogram as Audiogram ?? RightAudiogram as Audiogram) as IAudiogram;
            if (side == EarSide.Left)
            {
                audiogram = (HostLeftAudiogram as Audiogram ?? LeftAudiogram as Audiogram) as IAudiogram;
            }

            ObservableCollection<IPoint> acAudiogramCurve = null;
            if (audiogram != null)
            {
                // The in-situ curve is used only when the audiogram is flagged for in-situ curves
                // and that curve has at least one point; otherwise an air-conduction curve with
                // points is the fallback. An empty curve yields null rather than an empty
                // collection.
                if (audiogram.UsingInSituCurves && audiogram.GetInSituACCurve()?.CurvePoints?.Count > 0)
                {
                    acAudiogramCurve = audiogram.GetInSituACCurve()?.CurvePoints;
                }
                else if (audiogram.AirConduction?.CurvePoints?.Count > 0)
                {
                    acAudiogramCurve = audiogram.AirConduction?.CurvePoints;
                }
            }

            return acAudiogramCurve;
        }

        /// <summary>
        /// Binaural requests are split into two monaural calls, right first and then left, each
        /// awaited before the next starts. A side without an active product is skipped silently.
        /// </summary>
        public async Task ApplyPFFExperienceLevelOnAdvancedFeatures(ExperienceLevels experienceLevel, EarSide side = EarSide.Both, int programIndex = -1)
        {
            if (side.IsBinaural())
            {
                await ApplyPFFExperienceLevelOnAdvancedFeatures(experienceLevel, EarSide.Right, programIndex);
                await ApplyPFFExperienceLevelOnAdvancedFeatures(experienceLevel, EarSide.Left, programIndex);
            }
            else
            {
                var activeProduct = side == EarSide.Left ? LeftActiveProduct : RightActiveProduct;
                if (activeProduct != null)
                {
                    // A fresh PrescribedFirstFit is built per call and per ear, bound to that
                    // ear's active product, so no state carries over between sides.
                    var prescribedFirstFit = new PrescribedFirstFit(ProgramsHandler, FeaturesHandler, this, activeProduct);
                    await prescribedFirstFit.ApplyPFFExperienceLevelOnAdvancedFeatures(experienceLevel, programIndex);
                }
            }
        }

        /// <summary>
        /// Applies audiogram-driven first-fit settings per ear, left before right. The default
        /// programIndex of -1 is passed through unchanged to PrescribedFirstFit.
        /// </summary>
        public async Task ApplyPFFAudiogramOnAdvancedFeatures(EarSide side = EarSide.Both, int programIndex = -1)
        {
            if (LeftActiveProduct == null && RightActiveProduct == null)
            {
                return;
            }

            var experienceLevel = Session.Patient.ExperienceLevel;

            if (side.ContainsSide(EarSide.Left) && LeftActiveProduct != null)
            {
                var prescribedFirstFit = new PrescribedFirstFit(ProgramsHandler, FeaturesHandler, this, LeftActiveProduct);
                // The curve is looked up by the product's own ear side, so each ear gets its own
                // audiogram curve. The curve may be null when no audiogram has points.
                var acAudiogramCurve = GetAudiogramCurveForPFF(LeftActiveProduct.EarSide);
                await prescribedFirstFit.ApplyPFFAudiogramOnAdvancedFeatures(acAudiogramCurve, programIndex);
            }

            if (side.ContainsSide(EarSide.Right) && RightActiveProduct != null)
            {
                var prescribedFirstFit = new PrescribedFirstFit(ProgramsHandler, FeaturesHandler, this, RightActiveProduct);
                var acAudiogramCurve = GetAudiogramCurveForPFF(RightActiveProduct.EarSide);
                await prescribedFirstFit.ApplyPFFAudiogramOnAdvancedFeatures(acAudiogramCurve, programIndex);
            }
        }

        #endregion

        #region available firmware version from cloud

        public Version LeftCloudHIFirmwareVersion { get; private set; }
        public Version RightCloudHIFirmwareVersion { get; private set; }

        /// <summary>
        /// Returns the stored cloud version for Left or Right; Both and None give null, since there
        /// is no single version to return.
        /// </summary>
        public Version GetCloudHIFirmwareVersion(EarSide side)
        {
            if (side.IsMonaural())
            {
                return side == EarSide.Left ? LeftCloudHIFirmwareVersion : RightCloudHIFirmwareVersion;
            }

            return null;
        }

        public bool IsReadingDevice => ReadHandler.IsReadingDevice;

        /// <summary>
        /// A null collection leaves both stored versions untouched. Otherwise each side is set
        /// independently, and a side with no matching cloud record is reset to null, which disables
        /// that side's mismatch and support checks.
        /// </summary>
        public void SetCloudHIFirmwareVersions(HearingInstrumentDataModelCollection cloudHiDataModelCollection)
        {
            if (cloudHiDataModelCollection != null)
            {
                var leftModel = GetCloudHIDataModel(EarSide.Left, cloudHiDataModelCollection);
                if (leftModel != null)
                {
                    // Stays null when the cloud FDI version string cannot be parsed, even though a
                    // record was found.
                    LeftCloudHIFirmwareVersion = GetCloudHIFirmwareVersion(leftModel);
                    CyveZoLogger.Instance.Log($"FirmwareVersion:: {EarSide.Left} LeftCloudHIFirmwareVersion={LeftCloudHIFirmwareVersion} for Model={leftModel.ModelName}, DeviceName={leftModel.DeviceName}, SerialNumber={leftModel.SerialNumber}, HIID={leftModel.HIID}", CyveZo.XPlatform.Logging.Interfaces.Category.Information);
                }
                else
                {
                    LeftCloudHIFirmwareVersion = null;
                    CyveZoLogger.Instance.Log($"FirmwareVersion:: {EarSide.Left} LeftCloudHIFirmwareVersion=null, Unable to find HI {GetActiveProduct(EarSide.Left)?.ProductStore.ModelName} in the cloud.", CyveZo.XPlatform.Logging.Interfaces.Category.Information);
                }

                var rightModel = GetCloudHIDataModel(EarSide.Right, cloudHiDataModelCollection);
                if (rightModel != null)
                {
                    RightCloudHIFirmwareVersion = GetCloudHIFirmwareVersion(rightModel);
                    CyveZoLogger.Instance.Log($"FirmwareVersion:: {EarSide.Right} RightCloudHIFirmwareVersion={RightCloudHIFirmwareVersion} for Model={rightModel.ModelName}, DeviceName={rightModel.DeviceName}, SerialNumber={rightModel.SerialNumber}, HIID={rightModel.HIID}", CyveZo.XPlatform.Logging.Interfaces.Category.Information);
                }
                else
                {
                    RightCloudHIFirmwareVersion = null;
                    CyveZoLogger.Instance.Log($"FirmwareVersion:: {EarSide.Right} RightCloudHIFirmwareVersion=null, Unable to find HI {GetActiveProduct(EarSide.Right)?.ProductStore.ModelName} in the cloud.", CyveZo.XPlatform.Logging.Interfaces.Category.Information);
                }
            }
        }

        /// <summary>
        /// Match the cloud instrument by ear side and, for a side that is not connected, by serial number or HI unique id
        /// </summary>
        /// <returns>cloud instrument data model if it matches with afore mentioned criteria otherwise null</returns>
        private HearingInstrumentDataModel GetCloudHIDataModel(EarSide side, HearingInstrumentDataModelCollection cloudHiDataModelCollection)
        {
            // Returns null unless the side is Left or Right and the active product's fitting
            // session token carries a HI unique id.
            HearingInstrumentDataModel cloudHIDataModel = null;

            if (cloudHiDataModelCollection != null && side.IsMonaural())
            {
                var activeProduct = GetActiveProduct(side);
                var fittingSessionToken = new FittingSessionToken(activeProduct?.FittingSessionKey);
                if (fittingSessionToken.HIUniqueID != null)
                {
                    // A connected side is matched on ear side alone and takes the first record for
                    // that ear.
                    if (GetConnectedSide().ContainsSide(side))
                    {
                        cloudHIDataModel =
                        cloudHiDataModelCollection.HearingInstruments?.FirstOrDefault(hdm =>
                            hdm.EarSide == side);
                    }
                    else
                    {
                        // For a side that is not connected, the unique id bytes are Base64-encoded
                        // so they can be compared with the HIID string of each cloud record.
                        var stingHiID = ConversionHelpers.GetBase64StringFromBytes(fittingSessionToken.HIUniqueID);

                        // A record matches when its ear side agrees and either its serial number
                        // equals the active product's or its HIID equals the encoded id.
                        cloudHIDataModel =
                        cloudHiDataModelCollection.HearingInstruments?.FirstOrDefault(hdm =>
                            hdm.EarSide == side
                            && (hdm.SerialNumber == activeProduct?.SerialNumber || hdm.HIID == stingHiID));
                    }
                }
            }

            return cloudHIDataModel;
        }

        /// <summary>
        /// Reports a mismatch only when the fitting can be saved to the cloud and a user is signed
        /// in. With one side connected and one simulated, only a mismatch on the connected side
        /// counts. Otherwise any mismatch counts unless the session is in counseling mode.
        /// </summary>
        public bool HasCloudFWVersionMismatch()
        {
            var hasMismatch = false;
            if (Session != null)
            {
                var mismatchSide = GetCloudFWVersionMismatchSide();
                hasMismatch =
                    CanSaveFittingToCloud() && IsUserSignedIn &&
                    (IsOneSideConnectedOneSideSimulated() ? mismatchSide.ContainsSide(GetConnectedSide()) :
                        (Mode != FittingMode.Counseling && mismatchSide != EarSide.None));
            }
            return hasMismatch;
        }

        /// <summary>
        /// Only major numbers are compared, so device 3.2 against cloud 3.5 is not a mismatch,
        /// while 3.2 against 4.0 is. A side with no cloud version is never tested. A null device
        /// version compares as unequal to the cloud major through the lifted nullable comparison.
        /// </summary>
        private EarSide GetCloudFWVersionMismatchSide()
        {
            var mismatch = EarSide.None;

            var activeSide = GetActiveProductSide();

            if (activeSide.ContainsSide(EarSide.Left) && LeftCloudHIFirmwareVersion != null
                                                      && GetDeviceFirmwareVersion(EarSide.Left)?.Major !=
                                                      LeftCloudHIFirmwareVersion.Major)
            {
                mismatch.Include(EarSide.Left);
            }

            if (activeSide.ContainsSide(EarSide.Right) && RightCloudHIFirmwareVersion != null
                                                       && GetDeviceFirmwareVersion(EarSide.Right)?.Major !=
                                                       RightCloudHIFirmwareVersion.Major)
            {
                mismatch.Include(EarSide.Right);
            }

            return mismatch;
        }

        /// <summary>
        /// Version.TryParse needs at least major and minor, so "2.1.0" parses but "2" fails. On
        /// failure, or for a null model, the result is null and a message is logged.
        /// </summary>
        private Version GetCloudHIFirmwareVersion(HearingInstrumentDataModel instrumentDataModel)
        {
            Version version = null;

            if (!Version.TryParse(instrumentDataModel?.FDIVersion, out version))
            {
                CyveZoLogger.Instance.Log(
                    $"Unable to parse firmware version string {instrumentDataModel?.FDIVersion}", CyveZo.XPlatform.Logging.Interfaces.Category.Information);
            }

            return version;
        }

        /// <summary>
        /// Collapses the mismatch to one side for display, and only for sides with an active
        /// product. When both sides qualify, Right wins because it is checked last.
        /// </summary>
        public EarSide GetDisplayCloudHIFirmwareMismatchSide()
        {
            EarSide displayMismatchSide = EarSide.None;
            var mismatchSide = GetCloudFWVersionMismatchSide();

            if (GetActiveProduct(EarSide.Left) != null && mismatchSide.ContainsSide(EarSide.Left))
            {
                displayMismatchSide = EarSide.Left;
            }

            if (GetActiveProduct(EarSide.Right) != null && mismatchSide.ContainsSide(EarSide.Right))
            {
                displayMismatchSide = EarSide.Right;
            }

            return displayMismatchSide;
        }

        /// <summary>
        /// Calls are serialized through a shared task. Each call first awaits the previous call's
        /// task, then installs a new unstarted task and runs it in finally. Running it completes
        /// that task, so a caller waiting behind this one proceeds only after this call has
        /// finished, even if it threw.
        /// </summary>
        public async Task UpdateSessionToCurrentMajorFWVersion()
        {
            await _UpdateSessionToCurrentMajorFWVersionInProgressTask;
            _UpdateSessionToCurrentMajorFWVersionInProgressTask = new Task(() => { });
            try
            {
                var cloudFWMismatchSide = GetCloudFWVersionMismatchSide();

                if (cloudFWMismatchSide.ContainsSide(EarSide.Left))
                {
                    await UpdateSessionToCurrentMajorFWVersion(EarSide.Left);
                }

                if (cloudFWMismatchSide.ContainsSide(EarSide.Right))
                {
                    await UpdateSessionToCurrentMajorFWVersion(EarSide.Right);
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
            finally
            {
                _UpdateSessionToCurrentMajorFWVersionInProgressTask.RunSynchronously();
            }
        }

        private async Task UpdateSessionToCurrentMajorFWVersion(EarSide side)
        {
            // A connected instrument keeps its real firmware, so only a simulated side is rebuilt
            // here.
            if (DeviceConnect.ConnectedSide.ContainsSide(side))
            {
                var logMsg = $"Side {side} is connected and only a simulated session can be updated this way.";
                CyveZoLogger.Instance.Log(logMsg, CyveZo.XPlatform.Logging.Interfaces.Category.Information);
                return;
            }

            var cloudFwVersion = GetCloudHIFirmwareVersion(side);
            var activeProduct = GetActiveProduct(side);
            // A missing cloud version becomes major 0 for the CDI lookup; when no CDI exists for
            // that major, the session is left unchanged.
            var latestCDI = activeProduct.ProductStore.GetLatestCDIForMajorVersion(cloudFwVersion?.Major ?? 0);
            if (latestCDI == null)
            {
                var logMsg = $"CDI for {side} instrument with cloud version={cloudFwVersion} cannot be found.";
                CyveZoLogger.Instance.Log(logMsg, CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
                return;
            }

            CyveZoLogger.Instance.Log($"Update session for {side} instrument from version={activeProduct?.FirmwareVersion} to cloud version={cloudFwVersion}", CyveZo.XPlatform.Logging.Interfaces.Category.Error);
            // The order matters. The device session is rebuilt first and the domain is then pushed
            // into it. The CDI name is set before features are filtered, because
            // FilterFeaturesByMajorVersion reads the major version back out of CurrentCDIName.
            await DeviceSession.UpdateSessionToCurrentMajorFWVersion(side, latestCDI).ConfigureAwait(false);
            await SimulationHandler.SynchronizeDomainToInstrument(activeProduct as ActiveProduct, true).ConfigureAwait(false);
            UpdateCDIOfActiveProduct(side);
            UpdateFirmwareVersionOfActiveProduct(side);
            FilterFeaturesByMajorVersion(side);
            CyveZoLogger.Instance.Log($"Session for {side} instrument updated to cloud version={activeProduct?.FirmwareVersion}", CyveZo.XPlatform.Logging.Interfaces.Category.Error);
        }

        /// <summary>
        /// Defaults to true and only turns false when cloud saving is possible, a user is signed in
        /// and some side is unsupported. With one side connected and one simulated, the result is
        /// false only if the simulated side, the opposite of the connected one, is unsupported.
        /// Otherwise only counseling mode keeps it true.
        /// </summary>
        public bool IsCloudMajorFirmwareVersionSupported()
        {
            var supportsCloudMajorFW = true;
            if (CanSaveFittingToCloud() && IsUserSignedIn)
            {
                var notSupportedSide = GetCloudMajorFirmwareVersionNotSupportedSide();
                if (notSupportedSide != EarSide.None)
                {
                    supportsCloudMajorFW =
                        IsOneSideConnectedOneSideSimulated() ? !GetConnectedSide().ReturnOppositeSide().ContainsSide(notSupportedSide) :
                            (Mode == FittingMode.Counseling || notSupportedSide == EarSide.None);
                }
            }
            return supportsCloudMajorFW;
        }

        /// <summary>
        /// Tests each active side that has a cloud version against the highest firmware major its
        /// device supports.
        /// </summary>
        public EarSide GetCloudMajorFirmwareVersionNotSupportedSide()
        {
            var notSupportedSide = EarSide.None;
            var activeSide = GetActiveProductSide();

            if (activeSide.ContainsSide(EarSide.Left) && LeftCloudHIFirmwareVersion != null && !IsCloudMajorFirmwareVersionSupported(EarSide.Left))
            {
                notSupportedSide.Include(EarSide.Left);
            }

            if (activeSide.ContainsSide(EarSide.Right) && RightCloudHIFirmwareVersion != null && !IsCloudMajorFirmwareVersionSupported(EarSide.Right))
            {
                notSupportedSide.Include(EarSide.Right);
            }
            return notSupportedSide;
        }

        /// <summary>
        /// Supported means the cloud major is at most the device's highest supported major: cloud
        /// 4.0 against highest 3.9 gives 4 &gt; 3, so unsupported. A missing version on either
        /// side, or a side that is not Left or Right, gives false.
        /// </summary>
        private bool IsCloudMajorFirmwareVersionSupported(EarSide side)
        {
            var isSupported = false;
            if (side.IsMonaural())
            {
                var activeProduct = GetActiveProduct(side);
                var deviceJALLERIXVersion = GetHighestFWVersionSupported(side);
                var cloudFirmwareVersion = GetCloudHIFirmwareVersion(side);

                if (cloudFirmwareVersion != null && deviceJALLERIXVersion != null)
                {
                    isSupported = cloudFirmwareVersion.Major <= deviceJALLERIXVersion.Major;
                }
                CyveZoLogger.Instance.Log($"FirmwareVersion:: {side} deviceJALLERIXVersion={deviceJALLERIXVersion} and cloudFirmwareVersion={cloudFirmwareVersion} isSupported={isSupported} for Model={activeProduct?.ProductStore?.ModelName}, DeviceName={activeProduct?.DeviceIDWithVersion}, SerialNumber={activeProduct?.SerialNumber}", CyveZo.XPlatform.Logging.Interfaces.Category.Information);
            }

            return isSupported;
        }

        /// <summary>
        /// Sets the active product's current CDI name to the newest CDI for the cloud firmware
        /// major, handling Both by recursing per side and ignoring None.
        /// </summary>
        internal void UpdateCDIOfActiveProduct(EarSide side)
        {
            if (side == EarSide.None)
            {
                return;
            }

            if (side == EarSide.Both)
            {
                UpdateCDIOfActiveProduct(EarSide.Left);
                UpdateCDIOfActiveProduct(EarSide.Right);
                return;
            }

            if (GetActiveProduct(side) is ActiveProduct activeProduct)
            {
                var cloudFwVersion = GetCloudHIFirmwareVersion(side);
                // Without a cloud version the lookup uses major 0.
                var majorVersion = cloudFwVersion?.Major ?? 0;

                var latestCdi = activeProduct.ProductStore.GetLatestCDIForMajorVersion(majorVersion);
                if (latestCdi == null)
                {
                    CyveZoLogger.Instance.Log($"CDI:: CDI for {side} instrument {activeProduct.Name} with major version={majorVersion} not found", CyveZo.XPlatform.Logging.Interfaces.Category.Error);
                    // When no CDI exists for that major, the product falls back to its
                    // lowest-major CDI, so CurrentCDIName is still set.
                    latestCdi = activeProduct.ProductStore.GetLowestMajorVersionCDI();
                }

                CyveZoLogger.Instance.Log($"CDI:: Update CDI for {side} instrument {activeProduct.Name}: {latestCdi}", CyveZo.XPlatform.Logging.Interfaces.Category.Error);
                activeProduct.CurrentCDIName = latestCdi.ToString();
            }
        }

        /// <summary>
        /// Copies the cloud firmware version string onto the active product. When no cloud version
        /// is known, the existing firmware string is kept.
        /// </summary>
        private void UpdateFirmwareVersionOfActiveProduct(EarSide side)
        {
            if (side == EarSide.None)
            {
                return;
            }

            if (side == EarSide.Both)
            {
                UpdateFirmwareVersionOfActiveProduct(EarSide.Left);
                UpdateFirmwareVersionOfActiveProduct(EarSide.Right);
                return;
            }

            if (GetActiveProduct(side) is ActiveProduct activeProduct)
            {
                var cloudFwVersion = GetCloudHIFirmwareVersion(side);
                if (cloudFwVersion != null)
                {
                    activeProduct.FirmwareVersion = GetCloudHIFirmwareVersion(side).ToString();
                }
            }
        }

        /// <summary>
        /// Only logs. It warns when a product has a serial number but no firmware version, and
        /// changes no state.
        /// </summary>
        internal void VerifyFirmwareVersionAndSerialNumber(EarSide side)
        {
            if (side == EarSide.None)
            {
                return;
            }

            if (side == EarSide.Both)
            {
                VerifyFirmwareVersionAndSerialNumber(EarSide.Left);
                VerifyFirmwareVersionAndSerialNumber(EarSide.Right);
                return;
            }

            if (GetActiveProduct(side) is ActiveProduct activeProduct)
            {
                if (string.IsNullOrEmpty(activeProduct.FirmwareVersion) && !string.IsNullOrEmpty(activeProduct.SerialNumber))
                {
                    var logMsg = $"FirmwareVersion is null for {side} instrument {activeProduct.Name} with Serial#: {activeProduct.SerialNumber}";

                    CyveZoLogger.Instance.Log(logMsg, CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
                }
            }
        }

        /// <summary>
        /// Reads the major version back out of the product's CDI name; a name that does not parse
        /// as a version filters with major 0.
        /// </summary>
        internal void FilterFeaturesByMajorVersion(EarSide side)
        {
            if (GetActiveProduct(side) is ActiveProduct activeProduct)
            {
                var cdiVersion = new StringVersion(activeProduct.CurrentCDIName);
                var majorVersion = cdiVersion.Version?.Major ?? 0;
                activeProduct.FilterFeaturesByMajorVersion(majorVersion);
            }
        }

        #endregion

        /// <summary>
        /// Reloads MSG curves only for instruments that support Dooku1 or newer, right ear before
        /// left, and only for ears with an active product.
        /// </summary>
        public async Task ReloadMSGCurvesForInputMode()
        {
            if (SupportsDooku1OrNewer)
            {
                if (RightActiveProduct != null)
                {
                    await DfsHandler.LoadMSGCurve(EarSide.Right);
                }

                if (LeftActiveProduct != null)
                {
                    await DfsHandler.LoadMSGCurve(EarSide.Left);
                }
            }
        }

        #region AddingInsitu mentor

        public bool AddingInSituForLeftSide { get; set; }

        public bool AddingInSituForRightSide { get; set; }

        #endregion

        #region Callano

        public CallanoTypes CallanoType { get; set; }
        public EarSide CallanoSide { get; set; }
        public string CallanoDeviceName { get; set; }

        #endregion

        #region Firmware Versions

        /// <summary>
        /// Null inputs count as version 0.0. On a tie versionA is returned, so (null, 1.2) gives
        /// 1.2 and (null, null) gives a new 0.0.
        /// </summary>
        public Version GetMaximumFirmwareVersion(Version versionA, Version versionB)
        {
            if (versionA == null)
            {
                versionA = new Version();
            }

            if (versionB == null)
            {
                versionB = new Version();
            }

            return versionA >= versionB ? versionA : versionB;
        }

        /// <summary>
        /// Null inputs count as 0.0 here too, so (null, 1.2) gives 0.0 rather than 1.2. On a tie
        /// versionA is returned.
        /// </summary>
        public Version GetMinimumFirmwareVersion(Version versionA, Version versionB)
        {
            if (versionA == null)
            {
                versionA = new Version();
            }

            if (versionB == null)
            {
                versionB = new Version();
            }

            return versionA <= versionB ? versionA : versionB;
        }

        #endregion

        /// <summary>
        /// To be called after any domain objects (HearingInstrumentStore, Program, Memory, Features) are written from the client.
        /// </summary>
        public async Task SynchronizeDomainToInstruments()
        {
            // call this method to synchronize any domain model change to the instrument session
            // the instrument session will then perform firmware behaviour and store data based on the new information in the domain model
            var leftActiveProduct = GetActiveProduct(EarSide.Left) as ActiveProduct;
            var rightActiveProduct = GetActiveProduct(EarSide.Right) as ActiveProduct;
            // Left is synchronized before right, each awaited in turn. An active product that is
            // not an ActiveProduct reaches the synchronizer as null because of the as-cast.
            await SimulationHandler.SynchronizeDomainToInstrument(leftActiveProduct).ConfigureAwait(false);
            await SimulationHandler.SynchronizeDomainToInstrument(rightActiveProduct).ConfigureAwait(false);
        }
    }
}
