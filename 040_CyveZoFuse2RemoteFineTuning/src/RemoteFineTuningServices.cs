/*
 * Builds encrypted remote fine-tuning packages for one or both hearing instruments and sends them
 * to the cloud through the static CloudAgent, which also handles this class's status, rating,
 * listing and pairing requests. An upload draws a random session value per side and encrypts it
 * into a session request. It then obtains per-side fitting block keys from the cloud, decrypts
 * them with that same session value, and encrypts each fitting block under its key before
 * serializing the package. Settings and audiogram entries are added only when optional consent is
 * granted. When an upload fails for a reason other than a ServiceException, the model is written
 * as a UTF-8 file under the user's application data folder, and UploadPendingPackages later
 * re-sends and deletes those files.
 */
using Newtonsoft.Json;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.RemoteFineTuning.Models;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.CommonDataFormatAPI;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using CyveZo.XPlatform.Logging.Interfaces;
using CDFModels = CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CAM = CyveZo.XPlatform.CloudAgentDesktop.Models;
using CD = CyveZo.XPlatform.CloudCommonData;
using XPLog = CyveZo.XPlatform.Logging;


namespace CyveZo.Fuse2.RemoteFineTuning
{
    /// <summary>
    /// Holds no per-upload state: session values, keys and packages live only in local variables of
    /// one upload call, so calls share nothing but the authentication helper and the constant byte
    /// arrays below.
    /// </summary>
    public sealed class RemoteFineTuningServices : IRemoteFineTuningServices, IDisposable
    {
        /// <summary>
        /// Sent base64-encoded as the Type of every hearing instrument security data model built by
        /// CreateHISecurityDataModel.
        /// </summary>
        private byte[] FittingType { get; } = new byte[] { 0x03, 0x00 };
        /// <summary>
        /// Sent base64-encoded as the Index of every security data model; it is never written to
        /// after construction.
        /// </summary>
        private byte[] FittingIndex { get; } = new byte[2];
        /// <summary>
        /// Log tag used for the upload and patient listing debug lines.
        /// </summary>
        private const string IXDETOR_TAG = "IXDETOR";
        /// <summary>
        /// Middle directory name of the local cache path, between the application data folder and
        /// the user name.
        /// </summary>
        private const string GN_DIR = "GN";
        private const int HSMPlatformVersion = 257;

        /// <summary>
        /// Used for the optional consent check that gates settings and audiograms, and for the user
        /// name that names the cache folder.
        /// </summary>
        private readonly IAuthenticationServices _AuthenticationHelper;

        public RemoteFineTuningServices(IAuthenticationServices authenticationHelper)
        {
            _AuthenticationHelper = authenticationHelper;
        }


        #region Public methods

        /// <summary>
        /// Uploads a RemoteFineTuningPackage to the cloud.
        /// </summary>
        /// <param name="model">RemoteFineTuningModel containing all relevant data.</param>
        /// <param name="enableCaching">if true, save package on failure, so it can be re-uploaded later</param>
        public async Task<string> UploadRemoteFineTuningPackageAsync(RftPackageModel model, bool enableCaching = true)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model), "UploadRemoteFineTuningPackageAsync: RftPackageModel parameter is null");
            }

            // Set only after validation passes, so a model rejected by ValidateDataForUpload is
            // never written to the local cache.
            bool isValidPackage = false;
            string rftId = null;
            CAM.RemoteFittingSessionKeys secKeys = null;

            try
            {
                // ValidateDataForUpload throws NotSupportedException instead of returning false,
                // so a rejected model leaves through the catch below, where it is logged and
                // rethrown.
                if (ValidateDataForUpload(model))
                {
                    isValidPackage = true;
                    // Each side's value must be kept until the returned keys are decrypted further
                    // down, because the cloud wraps them under it; a side without an instrument
                    // model or fitting block gets null.
                    byte[] sessionKeyAndCounterRight = GenerateSessionAndKeyCounters(model.RightInstrumentModel, model.FittingModel.RightFittingBlock);
                    byte[] sessionKeyAndCounterLeft = GenerateSessionAndKeyCounters(model.LeftInstrumentModel, model.FittingModel.LeftFittingBlock);

                    // Keys already in the model come from an earlier failed attempt that was
                    // cached. They are wrapped under that attempt's session values, which are not
                    // kept, so they are dropped and keys matching this attempt's session values
                    // are requested from the cloud.
                    model.SecurityKeys = null;
                    // For a missing side, EncryptMessageForSession and CreateHISecurityDataModel
                    // both return null, so only the present side's security data reaches the
                    // cloud.
                    secKeys = await CyveZo.XPlatform.CloudAgentDesktop.CloudAgent.GetRftSessionKeysAsync(
                        model.PatientInfoModel.CloudPatientID,
                        model.PatientInfoModel.LastFittedID,
                        CreateHISecurityDataModel(model.RightInstrumentModel, EncryptMessageForSession(model.RightInstrumentModel, sessionKeyAndCounterRight)),
                        CreateHISecurityDataModel(model.LeftInstrumentModel, EncryptMessageForSession(model.LeftInstrumentModel, sessionKeyAndCounterLeft))
                    ).ConfigureAwait(true);

                    // When the cloud returns no keys, nothing is uploaded, rftId stays null and
                    // the method returns null without throwing.
                    if (secKeys != null)
                    {
                        // A side whose key string is null or empty gets a null key;
                        // AddFittingBlockData skips that side only if its instrument model or
                        // fitting block is also missing.
                        byte[] fittingBlockKeyRight = DecryptFittingBlockKeysFromHSM(secKeys.RightFittingBlockKey, sessionKeyAndCounterRight);
                        byte[] fittingBlockKeyLeft = DecryptFittingBlockKeysFromHSM(secKeys.LeftFittingBlockKey, sessionKeyAndCounterLeft);
                        RemoteFineTuningPackage package = new RemoteFineTuningPackage(null);
                        // The decrypted keys are used as the key-and-counter arrays for encrypting
                        // each side's fitting block.
                        AddRFTDataToPackage(package, model, fittingBlockKeyLeft, fittingBlockKeyRight);
                        string package2 = package.SerializeData();
                        CDFModels.RemoteFineTuningPackageUploadData uploadData = new CDFModels.RemoteFineTuningPackageUploadData()
                        {
                            JALLERIXPatientID = model.PatientInfoModel.PatientId,
                            PatientID = model.PatientInfoModel.CloudPatientID,
                            JALLERIXPatientGUID = model.PatientInfoModel.PatientGuid,
                            PackageData = package2,
                            StoreId = model.DispenserInfoModel.DispenserStoreID,
                            LastFittedID = model.PatientInfoModel.LastFittedID,
                            SessionNotes = model.DispenserInfoModel.SessionNotes,
                            IsNoahPatient = model.PatientInfoModel.IsNoahPatient,
                            RSRID = model.RSRID,
                            JALLERIXBrandLabel = model.JALLERIXBrandLabel,
                            JALLERIXVersion = model.JALLERIXVersion,
                            RFTSubType = model.IsTAInSession ? CD.RFTSubType.LiveFitting : CD.RFTSubType.RSR
                        };

                        // Writes one debug line per package entry: up to two fitting block
                        // entries, plus up to four settings and audiogram entries when consent is
                        // granted.
                        foreach (var pra in package.PackageContents)
                        {
                            CyveZoLogger.Instance.Log(IXDETOR_TAG, $"JALLERIX => Cloud. Uploading RFT Package PatientId: {uploadData.PatientID}; Side: {pra.Side} RftType: {pra.RftType}/{uploadData.RFTSubType}; HIID: {pra.HearingInstrumentID}; SN: {pra.SerialNumber} DFM: {pra.DeviceFittingMode}", Category.Debug);
                        }

                        string data = Serializer.Serialize<CDFModels.RemoteFineTuningPackageUploadData>(uploadData);

                        // ConfigureAwait(true) resumes on the captured context, as every cloud
                        // call in this class does.
                        rftId = await CyveZo.XPlatform.CloudAgentDesktop.CloudAgent.UploadRemoteFineTuningPackageAsync(data).ConfigureAwait(true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Service exceptions are only logged; the model is never cached for them.
                if (ex is ServiceException sEx)
                {
                    sEx.LogException();
                }
                else
                {
                    // The single & evaluates both operands; caching happens only when enabled and
                    // validation passed, and UploadPendingPackages passes false so a failed
                    // re-upload does not write a second file.
                    if (enableCaching & isValidPackage)
                    {
                        // Keys are kept in the model only here. They may still be null if the
                        // failure happened before they were obtained.
                        model.SecurityKeys = secKeys; //We only store the generated keys in the model if we fail for another reason in the RFT generation
                        // SavePackageLocally logs and swallows its own errors, so the original
                        // exception is still rethrown below.
                        await SavePackageLocally(model);
                    }

                    CyveZoLogger.Instance.LogXPlatformException(ex);
                }

                // propagate the exception out of the Task.
                throw;
            }

            // The identifier returned by the cloud, or null when no keys were returned.
            return rftId;
        }

        /// <summary>
        /// Fitting block entries are always added, left first. Settings and audiograms are added
        /// for both sides only when optional consent is granted; each helper skips a side whose
        /// data or instrument model is missing.
        /// </summary>
        private void AddRFTDataToPackage(RemoteFineTuningPackage package, RftPackageModel packageModel, byte[] leftBlockAndKeyCounter, byte[] rightBlockAndKeyCounter)
        {
            AddFittingBlockData(package, packageModel, leftBlockAndKeyCounter, EarSide.Left);
            AddFittingBlockData(package, packageModel, rightBlockAndKeyCounter, EarSide.Right);
            if (_AuthenticationHelper.IsOptionalConsentGranted())
            {
                AddFittingSettingsData(package, packageModel, EarSide.Left);
                AddFittingSettingsData(package, packageModel, EarSide.Right);
                AddPatientAudiogram(package, packageModel, EarSide.Left);
                AddPatientAudiogram(package, packageModel, EarSide.Right);
            }
        }

        /// <summary>
        /// Processes each file in the cache folder in turn, and one file's failure does not stop
        /// the rest; if the folder path cannot be built, the exception leaves this method because
        /// that step is outside the loop's try.
        /// </summary>
        public async Task UploadPendingPackages()
        {
            var dir = await GetPackageDirPath();
            if (Directory.Exists(dir))
            {
                var packages = Directory.GetFiles(dir);
                for (int i = 0; i < packages.Length; ++i)
                {
                    try
                    {
                        byte[] fileContent = ReadFile(packages[i]);
                        // An empty file, or one that deserializes to null, is deleted without any
                        // upload.
                        if (fileContent != null && fileContent.Length != 0)
                        {
                            string serializedPackage = System.Text.Encoding.UTF8.GetString(fileContent);
                            var package = CyveZo.Fuse2.RemoteFineTuning.Models.RftPackageModel.Deserialize(serializedPackage);
                            if (package != null)
                            {
                                // Caching is turned off so a failed retry leaves the existing file
                                // in place instead of writing a new one.
                                await UploadRemoteFineTuningPackageAsync(package, false).ConfigureAwait(true);
                            }
                        }
                        // Reached only after the upload returned; if it threw, the catch skips
                        // this delete and the file is retried on the next call.
                        System.IO.File.Delete(packages[i]);
                    }
                    catch (Exception ex)
                    {
                        CyveZoLogger.Instance.Log("UploadPendingPackages Failed: " + ex.Message, Category.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cloud's result. The status-update-not-allowed error code becomes false
        /// instead of an exception; every other error is logged and rethrown.
        /// </summary>
        [RequiresInternet]
        public async Task<bool> UpdateRemoteFineTuningStatus(string rftId, string notes, CD.RFTStatus status)
        {
            var success = false;
            
            try
            {
                success = await CyveZo.XPlatform.CloudAgentDesktop.CloudAgent.UpdateRemoteFineTuningStatusAsync(rftId, status, notes).ConfigureAwait(true);
            }
            catch (ServiceException ex)
            {
                ex.LogException();
                if (ex.GetFirstErrorCode() == ErrorCodes.ERR_RFT_STATUS_UPDATE_NOT_ALLOWED)
                {
                    return false;
                }
                throw;
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogXPlatformException(ex);
                throw;
            }

            return success;
        }

        /// <summary>
        /// Lists the fine-tuning records the cloud holds for the given patient and the two
        /// instruments; errors are logged and rethrown.
        /// </summary>
        [RequiresInternet]
        public async Task<List<CD.Models.RemoteFineTuningDataModel>> GetAllRemoteFineTuning(string patientId, CD.HearingInstrumentDataModel modelRight, CD.HearingInstrumentDataModel modelLeft)
        {
            List<CD.Models.RemoteFineTuningDataModel> rftList = null;
            try
            {
                rftList = await CyveZo.XPlatform.CloudAgentDesktop.CloudAgent.GetAllRemoteFineTuningDataForHisAsync(patientId, modelRight, modelLeft).ConfigureAwait(true);
            }
            catch (ServiceException ex)
            {
                ex.LogException();
                throw;
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogXPlatformException(ex);
                throw;
            }

            return rftList;
        }

        [RequiresInternet]
        public async Task<List<CD.Models.RemoteFineTuningDataModel>> GetAllRemoteFineTuning(string patientId)
        {
            List<CD.Models.RemoteFineTuningDataModel> rftList = null;
            try
            {
                CyveZoLogger.Instance.Log(IXDETOR_TAG, $"JALLERIX => Cloud: GetAllRemoteFineTuningDataForPatient({patientId})", Category.Debug);
                // A null, empty or whitespace patient id skips the cloud call, so null is returned
                // and the log line reports a count of 0.
                if (!string.IsNullOrWhiteSpace(patientId))
                {
                    rftList = await CyveZo.XPlatform.CloudAgentDesktop.CloudAgent.GetAllRemoteFineTuningDataForPatient(patientId).ConfigureAwait(true);
                }
                CyveZoLogger.Instance.Log(IXDETOR_TAG, $"JALLERIX <= Cloud: GetAllRemoteFineTuningDataForPatient({patientId}). RFTs returned: {rftList?.Count ?? 0}", Category.Debug);
            }
            catch (ServiceException ex)
            {
                ex.LogException();
                throw;
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogXPlatformException(ex);
                throw;
            }

            return rftList;
        }

        [RequiresInternet]
        public async Task<CyveZo.XPlatform.CloudCommonData.CallanoPairingInfoModel> GetCallanoPairingInformation(CD.HearingInstrumentDataModel hInstrument)
        {
            CyveZo.XPlatform.CloudCommonData.CallanoPairingInfoModel pairingInfo = null;
            try
            {
                // A null instrument skips the cloud call and null is returned; the two log lines
                // then write the prefixes with nothing after them.
                if (hInstrument != null)
                    pairingInfo = await CyveZo.XPlatform.CloudAgentDesktop.CloudAgent.GetCallanoPairingInformation(hInstrument).ConfigureAwait(true);

                CyveZoLogger.Instance.Log("LeaOwnID: " + pairingInfo?.LeaOwnID, Category.Debug);
                CyveZoLogger.Instance.Log("LeaOtherID: " + pairingInfo?.LeaOtherID, Category.Debug);
            }
            catch (ServiceException ex)
            {
                ex.LogException();
                throw;
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogXPlatformException(ex);
                throw;
            }
            return pairingInfo;
        }

        /// <summary>
        /// Fetches the rating for one fine-tuning record; errors are logged by type and rethrown.
        /// </summary>
        [RequiresInternet]
        public async Task<CD.Models.RemoteFineTuningRatingsModel> GetFittingRating(string rftId)
        {
            CD.Models.RemoteFineTuningRatingsModel model = null;
            try
            {
                model = await CyveZo.XPlatform.CloudAgentDesktop.CloudAgent.GetFittingRatingAsync(rftId).ConfigureAwait(true);
            }
            catch (ServiceException ex)
            {
                ex.LogException();
                throw;
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogXPlatformException(ex);
                throw;
            }
            return model;
        }

        /// <summary>
        /// Returns the cloud's result for the visibility change; errors are logged and rethrown.
        /// </summary>
        [RequiresInternet]
        public async Task<bool> UpdateFittingRatingVisibilityAsync(string rftID, CD.VisibilityStatus status)
        {
            var result = false;
            try
            {
                result = await CyveZo.XPlatform.CloudAgentDesktop.CloudAgent.UpdateFittingRatingVisibilityAsync(rftID, status).ConfigureAwait(true);
            }
            catch (ServiceException ex)
            {
                ex.LogException();
                throw;
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogXPlatformException(ex);
                throw;
            }
            return result;
        }
        #endregion Public methods

        #region Private methods
        /// <summary>
        /// Adds one Audiogram entry for the given side, copying the same instrument fields as the
        /// other entry builders, with the serialized audiogram as payload.
        /// </summary>
        private static void AddPatientAudiogram(RemoteFineTuningPackage package, RftPackageModel packageModel, EarSide side)
        {
            RemoteFineTuningHIModel rftHiModel = side == EarSide.Left ? packageModel.LeftInstrumentModel : packageModel.RightInstrumentModel;
            string serializedAudiogram = packageModel.SerializeAudiogram(side);

            // A side with no serialized audiogram or no instrument model adds nothing.
            if (!string.IsNullOrEmpty(serializedAudiogram) && rftHiModel != null)
            {
                CDFModels.RemoteFineTuningPackageData packageContent = new CDFModels.RemoteFineTuningPackageData()
                {
                    HearingInstrumentID = ConversionHelpers.GetBase64StringFromBytes(rftHiModel.HIUniqueID),
                    BleAddress = ConversionHelpers.GetBase64StringFromBytes(rftHiModel.BlueToothAddress),
                    Side = side,
                    Description = packageModel.DispenserInfoModel.DispenserMessage,
                    PayLoadContent = serializedAudiogram,
                    NetworkAddress = rftHiModel.NetworkAddress,
                    OtherNetworkAddress = rftHiModel.OtherNetwworkAddress,
                    SerialNumber = rftHiModel.SerialNumber,
                    DeviceName = rftHiModel.DeviceName,
                    IsRFTEnabled = rftHiModel.IsRFTEnabled,
                    IsRFUEnabled = rftHiModel.IsRFUEnabled,
                    RftType = CD.RemotePackageDataTypeRFT.Audiogram,
                    CDIVersion = rftHiModel.CDIVersion,
                    FDIVersion = rftHiModel.FDIVersion,
                    DeviceFittingMode = rftHiModel.DeviceFittingMode
                };

                // Receiver fields are set only when a receiver serial number exists, so they stay
                // at their defaults otherwise.
                if (!string.IsNullOrEmpty(rftHiModel.ReceiverSerialNumber))
                {
                    packageContent.ReceiverSerialNumber = rftHiModel.ReceiverSerialNumber;
                    packageContent.ReceiverType = rftHiModel.ReceiverType;
                }

                package.AddRemoteFineTuningData(packageContent);
            }
        }

        /// <summary>
        /// Encrypts the side's fitting block under the given key-and-counter array and adds the
        /// resulting entry; a side with no block or no instrument model adds nothing.
        /// </summary>
        private static void AddFittingBlockData(RemoteFineTuningPackage package, RftPackageModel packageModel, byte[] fittingBlockAndCounter, EarSide side)
        {
            RemoteFineTuningHIModel rftHiModel = side == EarSide.Left ? packageModel.LeftInstrumentModel : packageModel.RightInstrumentModel;
            byte[] fittingBlock = side == EarSide.Left ? packageModel.FittingModel.LeftFittingBlock : packageModel.FittingModel.RightFittingBlock;

            if (fittingBlock != null && rftHiModel != null)
            {
                byte[] encryptedFittingBlockData = EncryptFittingBlocksForUpload(fittingBlock, fittingBlockAndCounter);
                CDFModels.RemoteFineTuningPackageData packageContent = CreateRemoteFineTuningPackageData(rftHiModel, encryptedFittingBlockData, packageModel.DispenserInfoModel.DispenserMessage);
                if (packageContent != null)
                {
                    package.AddRemoteFineTuningData(packageContent);
                }
            }
        }

        /// <summary>
        /// Adds one RFTSettings entry per side; the payload is the side's fitting data serialized
        /// to a string with every "@" character removed.
        /// </summary>
        private static void AddFittingSettingsData(RemoteFineTuningPackage package, RftPackageModel packageModel, EarSide side)
        {
            object fittingData = side == EarSide.Left ? packageModel.FittingModel.LeftFittingData : packageModel.FittingModel.RightFittingData;
            RemoteFineTuningHIModel rftHiModel = side == EarSide.Left ? packageModel.LeftInstrumentModel : packageModel.RightInstrumentModel;

            if (fittingData != null && rftHiModel != null)
            {
                CDFModels.RemoteFineTuningPackageData packageContent = new CDFModels.RemoteFineTuningPackageData()
                {
                    HearingInstrumentID = ConversionHelpers.GetBase64StringFromBytes(rftHiModel.HIUniqueID),
                    BleAddress = ConversionHelpers.GetBase64StringFromBytes(rftHiModel.BlueToothAddress),
                    Side = side,
                    Description = packageModel.DispenserInfoModel.DispenserMessage,
                    PayLoadContent = Stringify(fittingData).Replace("@", string.Empty),
                    NetworkAddress = rftHiModel.NetworkAddress,
                    OtherNetworkAddress = rftHiModel.OtherNetwworkAddress,
                    SerialNumber = rftHiModel.SerialNumber,
                    DeviceName = rftHiModel.DeviceName,
                    IsRFTEnabled = rftHiModel.IsRFTEnabled,
                    IsRFUEnabled = rftHiModel.IsRFUEnabled,
                    RftType = CD.RemotePackageDataTypeRFT.RFTSettings,
                    CDIVersion = rftHiModel.CDIVersion,
                    FDIVersion = rftHiModel.FDIVersion,
                    DeviceFittingMode = rftHiModel.DeviceFittingMode
                };

                if (!string.IsNullOrEmpty(rftHiModel.ReceiverSerialNumber))
                {
                    packageContent.ReceiverSerialNumber = rftHiModel.ReceiverSerialNumber;
                    packageContent.ReceiverType = rftHiModel.ReceiverType;
                }

                package.AddRemoteFineTuningData(packageContent);
            }
        }

        /// <summary>
        /// Returns null for a missing instrument model. Otherwise every byte field is sent
        /// base64-encoded, with SessionKey carrying the encrypted session request built by
        /// EncryptMessageForSession.
        /// </summary>
        private CAM.HearingInstrumentSecurityDataModel CreateHISecurityDataModel(RemoteFineTuningHIModel rftHiModel, byte[] encryptedMessage)
        {
            CAM.HearingInstrumentSecurityDataModel data = null;
            if (rftHiModel != null)
            {
                data = new CAM.HearingInstrumentSecurityDataModel
                {
                    BaseKeyVersion = ConversionHelpers.GetBase64StringFromBytes(rftHiModel.AesBaseKeyVersion),
                    Index = ConversionHelpers.GetBase64StringFromBytes(FittingIndex),
                    SessionKey = ConversionHelpers.GetBase64StringFromBytes(encryptedMessage),
                    TokenBaseKey = ConversionHelpers.GetBase64StringFromBytes(rftHiModel.TokenBaseKey),
                    Type = ConversionHelpers.GetBase64StringFromBytes(FittingType),
                    HearingInstrument = rftHiModel.ToHearingInstrumentDataModel(),
                };
            }
            return data;
        }

        /// <summary>
        /// Side comes from the instrument model itself, not from a side parameter. RftType is
        /// RFTDispenser for a first fit and RFTUpdate otherwise, and a missing PowerLevel becomes
        /// its default value.
        /// </summary>
        private static CDFModels.RemoteFineTuningPackageData CreateRemoteFineTuningPackageData(RemoteFineTuningHIModel hiModel, byte[] encryptedData, string message)
        {
            CDFModels.RemoteFineTuningPackageData data = null;
            if (hiModel != null)
            {
                data = new CDFModels.RemoteFineTuningPackageData
                {
                    HearingInstrumentID = ConversionHelpers.GetBase64StringFromBytes(hiModel.HIUniqueID),
                    BleAddress = ConversionHelpers.GetBase64StringFromBytes(hiModel.BlueToothAddress),
                    Side = hiModel.Side,
                    Description = message,
                    PayLoadContent = Serializer.Serialize(encryptedData),
                    NetworkAddress = hiModel.NetworkAddress,
                    OtherNetworkAddress = hiModel.OtherNetwworkAddress,
                    SerialNumber = hiModel.SerialNumber,
                    DeviceName = hiModel.DeviceName,
                    IsRFTEnabled = hiModel.IsRFTEnabled,
                    IsRFUEnabled = hiModel.IsRFUEnabled,
                    PowerLevel = hiModel.PowerLevel ?? default,
                    RftType = hiModel.IsFirstFit ? CD.RemotePackageDataTypeRFT.RFTDispenser : CD.RemotePackageDataTypeRFT.RFTUpdate,
                    FirmwareVersion = hiModel.FirmwareVersion,
                    CDIVersion = hiModel.CDIVersion,
                    FDIVersion = hiModel.FDIVersion,
                    DeviceFittingMode = hiModel.DeviceFittingMode
                };

                if (!string.IsNullOrEmpty(hiModel.ReceiverSerialNumber))
                {
                    data.ReceiverSerialNumber = hiModel.ReceiverSerialNumber;
                    data.ReceiverType = hiModel.ReceiverType;
                }
            }

            return data;
        }

        /// <summary>
        /// Builds a buffer laid out as a 2-byte header holding block length plus 32, a 32-byte hash
        /// slot and the block itself. Everything after the header is then encrypted in place. For a
        /// 100-byte block: buffer of 134 bytes, header value 132, hash at bytes 2 to 33, block from
        /// byte 34, and 132 bytes encrypted.
        /// </summary>
        private static byte[] EncryptFittingBlocksForUpload(byte[] fittingBlock, byte[] rftFittingBlockKeyAndCounter)
        {
            byte[] encryptedData = null;
            if (fittingBlock != null)
            {
                encryptedData = new byte[34 + fittingBlock.Length];
                var hashedFittingBlock = HashingHelper.GetByteHashValue(fittingBlock);
                // The header is written before encryption and stays plaintext; the length plus 32
                // is cast to a 16-bit value.
                EncryptDecrptHelpers.Store16LE(encryptedData, 0, (ushort)(fittingBlock.Length + 32)); // Adding block length to device encrytion is taking only first two byte varablie as length, other is hash
                hashedFittingBlock.CopyTo(encryptedData, 2);
                fittingBlock.CopyTo(encryptedData, 34);
                // Key material is read from offset 0 and the counter from offset 16 of the same
                // array; the ref arguments let the helper write the ciphertext back over the
                // buffer from offset 2.
                EncryptDecrptHelpers.AesEncryptData(encryptedData, 2, (ushort)(encryptedData.Length - 2), rftFittingBlockKeyAndCounter, 0, ref rftFittingBlockKeyAndCounter, 16, ref encryptedData, 2);
            }
            return encryptedData;
        }
        /// <summary>
        /// Decodes the base64 key text from the cloud and decrypts and verifies it with the session
        /// value sent for that side; it is used for both sides despite the parameter name. Returns
        /// null for null or empty text, and the preallocated arrays are replaced by the decoded and
        /// decrypted results.
        /// </summary>
        private static byte[] DecryptFittingBlockKeysFromHSM(string fittingBlockKey, byte[] sessionKeyAndCounterRight)
        {
            byte[] fittingBlockKeyFromHSM = null;
            if (!String.IsNullOrEmpty(fittingBlockKey))
            {
                fittingBlockKeyFromHSM = new byte[32];
                byte[] encryptedFittingBlockKeyFromHSMFromCloud = new byte[64];
                encryptedFittingBlockKeyFromHSMFromCloud = ConversionHelpers.GetBytesFromBase64EncodedString(fittingBlockKey);
                fittingBlockKeyFromHSM = EncryptDecrptHelpers.DecryptAndVerifyRftFittingBlockKeyFromHsm(encryptedFittingBlockKeyFromHSMFromCloud, sessionKeyAndCounterRight);
            }
            return fittingBlockKeyFromHSM;
        }

        private static string Stringify<T>(T model)
        {
            return Serializer.Serialize(model);
        }

        /// <summary>
        /// Returns null when either the instrument model or its fitting block is missing, which
        /// drops that side from the key request. Otherwise it draws 32 cryptographically strong
        /// random bytes and passes them by reference to PrefixAesCounter.
        /// </summary>
        private static byte[] GenerateSessionAndKeyCounters(RemoteFineTuningHIModel hearingInstrument, byte[] fittingBlock)
        {
            byte[] sessionKeyAndCountr = null;
            if (hearingInstrument != null && fittingBlock != null)
            {
                sessionKeyAndCountr = GenerateRandom(32);
                EncryptDecrptHelpers.PrefixAesCounter(ref sessionKeyAndCountr);
            }
            return sessionKeyAndCountr;
        }

        /// <summary>
        /// Returns null unless both inputs exist. The pre-fitted flag is passed as byte 1 or 0
        /// together with the instrument's shared index, token base key and session value, and the
        /// helper's returned array replaces the 128-byte allocation.
        /// </summary>
        private static byte[] EncryptMessageForSession(RemoteFineTuningHIModel hearingInstrument, byte[] sessionKeyAndCounter)
        {
            byte[] sessionRequestMessage = null;
            if (sessionKeyAndCounter != null && hearingInstrument != null)
            {
                sessionRequestMessage = new byte[128];
                sessionRequestMessage = EncryptDecrptHelpers.GenerateRemoteFineTuningInitialEncryptedMessage(hearingInstrument.IsPreFitted ? (byte)1 : (byte)0, hearingInstrument.SharedIndex, hearingInstrument.TokenBaseKey, sessionKeyAndCounter);
            }
            return sessionRequestMessage;
        }

        /// <summary>
        /// Either returns true or throws NotSupportedException. At least one side must exist, each
        /// present side needs a fitting block, the store id must be non-empty and the last fitted
        /// id must be non-zero.
        /// </summary>
        private static bool ValidateDataForUpload(RftPackageModel model)
        {
            if (model.RightInstrumentModel == null && model.LeftInstrumentModel == null)
            {
                throw new NotSupportedException("At least One Hi Model Should be Valid to Upload");
            }
            if (model.RightInstrumentModel != null && model.FittingModel.RightFittingBlock == null)
            {
                throw new NotSupportedException("Right Fitting Block is Empty");
            }
            if (model.LeftInstrumentModel != null && model.FittingModel.LeftFittingBlock == null)
            {
                throw new NotSupportedException("Left Fitting Block is Empty");
            }
            if (string.IsNullOrEmpty(model.DispenserInfoModel.DispenserStoreID))
            {
                throw new NotSupportedException("Store ID cannot be Empty");
            }
            if (model.PatientInfoModel.LastFittedID == 0)
            {
                throw new NotSupportedException("Time Stamp Last Fitted ID cannot be Zero");
            }
            return true;
        }

        private static byte[] GenerateRandom(int size)
        {
            return RandomNumberGenerator.GetBytes(size);
        }

        private static RemoteFineTuningServices Parse(string json)
        {
            return Serializer.Deserialize<RemoteFineTuningServices>(json);
        }

        /// <summary>
        /// Reads the whole file into a buffer sized from the stream length. The loop stops when the
        /// buffer is full or Read returns 0, and the stream is closed even if reading throws.
        /// </summary>
        private static byte[] ReadFile(string filePath)
        {
            byte[] buffer;
            System.IO.FileStream fileStream = new System.IO.FileStream(filePath, FileMode.Open, FileAccess.Read);
            try
            {
                int length = (int)fileStream.Length;
                int count;
                int sum = 0;
                buffer = new byte[length];
                while ((count = fileStream.Read(buffer, sum, length - sum)) > 0)
                {
                    sum += count;
                }
            }
            finally
            {
                fileStream.Close();
            }
            return buffer;
        }

        /// <summary>
        /// Builds application data folder, then the fixed directory name, then the user name from
        /// the serialized token; when the token or user name is null, Path.Combine throws
        /// ArgumentNullException.
        /// </summary>
        private async Task<string> GetPackageDirPath()
        {
            var localPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var userCredentials = await _AuthenticationHelper.GetSerializedToken();
            return Path.Combine(localPath, GN_DIR, userCredentials?.UserName);
        }

        /// <summary>
        /// Writes the serialized model as UTF-8 to a new file named by a fresh GUID. CreateNew
        /// means an existing file is never overwritten, and every error is logged and swallowed so
        /// the caller's own exception handling continues.
        /// </summary>
        private async Task SavePackageLocally(RftPackageModel model)
        {
            System.IO.FileStream stream = null;
            try
            {
                string package = model.Serialize();
                string path = await GetPackageDirPath();

                if (!System.IO.Directory.Exists(path))
                {
                    // Creates the per-user folder on first use, so UploadPendingPackages can find
                    // it later.
                    System.IO.Directory.CreateDirectory(path);
                }

                stream = new FileStream(System.IO.Path.Combine(path, Guid.NewGuid().ToString()), FileMode.CreateNew, FileAccess.Write);
                byte[] fileContent = null;
                fileContent = System.Text.Encoding.UTF8.GetBytes(package);
                stream.Write(fileContent, 0, fileContent.Length);
                stream.Close();
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.Log("SavePackageLocally failed: " + ex.Message, Category.Error);
            }
            finally
            {
                stream?.Dispose();
            }
        }

        /// <summary>
        /// Holds no disposable members, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion Private methods
    }
}
