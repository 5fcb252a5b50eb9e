/*
 * Keeps a cloud sign-in token and patient consent state, and wraps the static CloudAgent calls for
 * login, service status, stores and consent. The token is stored as an encrypted JSON file under
 * roaming ApplicationData. The encryption password and salt come from the steganography database
 * service. GetSerializedToken loads that file into a cache once and hands its inner token to
 * CloudAgent through SetToken. SerializeToken writes the file and empties the cache, so the next
 * read reloads it. Most cloud wrappers log failures and return null, false, empty or a status
 * value, and consent lookups keep their last non-null result in CachedConsent.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using DRANOZA.Steganography.Common;
using DRANOZA.Steganography.Extensions;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;
using CyveZo.Fuse2.RemoteFineTuning.Models;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.CloudAgentDesktop;
using CyveZo.XPlatform.CloudAgentDesktop.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.Helpers.Extensions;
using System;
using System.IO;
using System.Threading;
using CyveZo.Fuse3.Logging.Interfaces;
using DRANOZA.Steganography.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.RemoteFineTuning
{
    /// <summary>
    /// Implements IDisposable only to unsubscribe from the static CloudAgent.OnTokenChanged event
    /// and to free the two semaphores. An instance that is not disposed stays referenced by that
    /// static event.
    /// </summary>
    public sealed class AuthenticationServices : IAuthenticationServices, IDisposable
    {
        /// <summary>
        /// Folder name appended to the roaming ApplicationData path to form the token directory.
        /// </summary>
        private const string GN_DIR = "GN";
        /// <summary>
        /// Tag passed as the first argument to the tagged log overload around the traced cloud
        /// calls.
        /// </summary>
        private const string IXDETOR_TAG = "IXDETOR";

        /// <summary>
        /// Shared logger for all members, including the retry warnings in the file helpers.
        /// </summary>
        private readonly ICyveZoLogger _Logger;
        /// <summary>
        /// Supplies the password and salt lookups and the AES encrypt and decrypt used for the
        /// token file.
        /// </summary>
        private readonly ISteganographyService _SteganographyService;
        /// <summary>
        /// Lets only one ReadToken or SerializeToken touch the token file at a time.
        /// GetSerializedToken acquires it while already holding _GetTokenSemaphore, so code that
        /// needs both must take them in that order.
        /// </summary>
        private readonly SemaphoreSlim _TokenWriteSemaphore;
        /// <summary>
        /// Guards the lazy load of _SerializedToken in GetSerializedToken, so concurrent callers
        /// trigger at most one file read.
        /// </summary>
        private readonly SemaphoreSlim _GetTokenSemaphore;

        /// <summary>
        /// In-memory copy of the token file. It is null until GetSerializedToken loads it, and is
        /// disposed and nulled again by every write attempt in SerializeToken and by ClearToken.
        /// </summary>
        private SerializableToken _SerializedToken;
        /// <summary>
        /// Monitor used only by SetToken, so calls into CloudAgent.SetToken never overlap.
        /// </summary>
        private readonly object _LockSync = new object();
        /// <summary>
        /// Set by SubmitPatientConsent and DownloadPatientConsentAsync, and read back by
        /// IsOptionalConsentGranted.
        /// </summary>
        private bool _IsOptionalConsentGranted;

        /// <summary>
        /// Subscribes to the static token-changed event, so every token CloudAgent reports is
        /// written back to disk by OnTokenChanged.
        /// </summary>
        public AuthenticationServices(
            ISteganographyService steganographyService,
            ICyveZoLogger logger)
        {
            _SteganographyService = steganographyService;
            _Logger = logger;
            CloudAgent.OnTokenChanged += CloudAgent_OnTokenChanged;

            _TokenWriteSemaphore = new SemaphoreSlim(1, 1);
            _GetTokenSemaphore = new SemaphoreSlim(1, 1);
        }

        /// <summary>
        /// Last non-null consent result, assigned by GetPatientConsentedInfoAsync and
        /// DownloadPatientConsentAsync. Its CloudStatus is copied onto later downloads.
        /// </summary>
        public ConsentResultModel CachedConsent { get; set; }

        // Check the status of the System from a Login perspective
        [Cache(240)]
        [RequiresInternet]
        public async Task<CloudStatus> CheckCloudStatus()
        {
            // Checks the local token before any network call. A user whose token cannot be reused
            // gets AuthenticationRequired without contacting the service.
            this._Logger.Log("Calling CheckCloudStatus", Category.Information);

            CloudStatus cloudStatus = CloudStatus.Unknown;

            bool isUserSignedIn = await IsUserSignedIn();
            if (isUserSignedIn == false)
            {
                _Logger.Log("CheckCloudStatus AuthenticationRequired.", Category.Information);
                return CloudStatus.AuthenticationRequired;
            }
            try
            {
                bool isAccessible = await CloudAgent.IsRemoteOptimizationServiceAvailableAsync().ConfigureAwait(true);
                cloudStatus = isAccessible ? CloudStatus.Up : CloudStatus.Down;
                this._Logger.Log($"CheckCloudStatus Status: {cloudStatus}.", Category.Debug);
            }
            catch (ServiceException serviceException)
            {
                serviceException.LogException();
                // An HTTP error is mapped to a status through ToCloudStatus instead of being
                // rethrown. Missing connectivity and other failures both yield Unknown.
                cloudStatus = serviceException.StatusCode.ToCloudStatus();
                this._Logger.Log($"CheckCloudStatus Failed. HttpCode={serviceException.StatusCode}, CloudStatus={cloudStatus}", Category.Debug);
            }
            catch (InternetConnectionException ins)
            {
                cloudStatus = CloudStatus.Unknown;
                this._Logger.Log($"No Internet Connection: {ins.Message}, CloudStatus={cloudStatus}", Category.Debug);
            }
            catch (Exception ex)
            {
                cloudStatus = CloudStatus.Unknown;
                this._Logger.Log($"Host unreachable: {ex.Message}, CloudStatus={cloudStatus}", Category.Debug);
            }

            return cloudStatus;
        }

        /// <summary>
        /// Same pattern as CheckCloudStatus for the firmware-update service, but without the
        /// sign-in check, so it queries the service even when no one is logged in.
        /// </summary>
        [Cache(240)]
        [RequiresInternet]
        public async Task<CloudStatus> CheckRfuCloudStatus()
        {
            this._Logger.Log("Calling CheckRfuCloudStatus", Category.Information);

            CloudStatus cloudStatus = CloudStatus.Unknown;
            try
            {
                bool isAccessible = await CloudAgent.IsRemoteFirmwareUpdateServiceAvailableAsync().ConfigureAwait(true);
                cloudStatus = isAccessible ? CloudStatus.Up : CloudStatus.Down;
                this._Logger.Log("CheckRfuCloudStatus Succeeded", Category.Information);
            }
            catch (ServiceException serviceException)
            {
                serviceException.LogException();
                cloudStatus = serviceException.StatusCode.ToCloudStatus();
                this._Logger.Log("CheckRfuCloudStatus Failed", Category.Information);
            }
            catch (InternetConnectionException ins)
            {
                cloudStatus = CloudStatus.Unknown;
                this._Logger.Log($"No Internet Connection: {ins.Message}", Category.Debug);
            }
            catch (Exception ex)
            {
                cloudStatus = CloudStatus.Unknown;
                this._Logger.Log($"Host unreachable: {ex.Message}", Category.Debug);
            }

            return cloudStatus;
        }

        /// <summary>
        /// Returns CanReuse from the cached token, not an expiry check. A token that has expired
        /// but still allows reuse counts as signed in, while a null token counts as signed out.
        /// </summary>
        public async Task<bool> IsUserSignedIn()
        {
            var token = await this.GetSerializedToken();
            return token?.CanReuse ?? false;
        }

        /// <summary>
        /// Pushes a token, or null to sign out, into CloudAgent under _LockSync. Failures are
        /// logged and swallowed, so callers always continue.
        /// </summary>
        [InvalidateCache("CheckCloudStatus", "CheckRfuCloudStatus", "GetStoreListAsync", "GetPatientConsentedInfoAsync")]
        private void SetToken(SecureToken token)
        {
            lock (_LockSync)
            {
                this._Logger.Log("Calling SetToken", Category.Information);
                try
                {
                    CloudAgent.SetToken(token);
                    this._Logger.Log("SetToken Succeeded", Category.Information);
                }
                catch (Exception ex)
                {
                    this._Logger.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Marks the stored token so it no longer allows reuse, then clears CloudAgent's token. The
        /// canReuse argument decides what is written to the file. Passing true keeps the file
        /// usable for a later silent sign-in.
        /// </summary>
        [InvalidateCache("CheckCloudStatus", "GetStoreListAsync", "GetPatientConsentedInfoAsync")]
        public async Task<bool> SignOut(bool canReuse)
        {
            this._Logger.Log("Calling SignOut", Category.Information);
            bool result = false;
            try
            {
                // Set old canReuse = false
                var existingToken = await GetSerializedToken();
                if (existingToken != null)
                {
                    // This changes the cached instance, which SerializeToken then disposes. The
                    // file receives the canReuse argument, not this false value.
                    existingToken.CanReuse = false;

                    // Update token file, no matter if it exists or not
                    await SerializeToken(
                        existingToken.StoredToken,
                        existingToken.UserName,
                        existingToken.StoreId,
                        canReuse,
                        forceDelete: false,
                        existingToken.Email);
                }

                // Runs even when no token was stored, so CloudAgent is always left without a token
                // after a normal sign-out.
                SetToken(null);
                result = true;
                this._Logger.Log("SignOut Succeeded", Category.Information);
            }

            catch (Exception ex)
            {
                this._Logger.LogException(ex);
            }

            return result;
        }

        /// <summary>
        /// Returns the new token in the model without storing it. Persisting it depends on
        /// CloudAgent raising OnTokenChanged. A ServiceException maps its HTTP code and first error
        /// code to login states, and any other failure reports Unreachable.
        /// </summary>
        [InvalidateCache("CheckCloudStatus", "GetStoreListAsync", "GetPatientConsentedInfoAsync")]
        [RequiresInternet]
        public async Task<LoginResultModel> LoginByUsernameAndPassword(string username, SecureString password)
        {
            this._Logger.Log("Calling LoginByUsernameAndPassword", Category.Information);

            LoginResultModel loginModel = new LoginResultModel();
            try
            {
                loginModel.Token = await CloudAgent.LoginAsync(username, password).ConfigureAwait(true);
                loginModel.Status = ResultStatus.Accepted;

                this._Logger.Log("LoginByUsernameAndPassword Succeeded", Category.Information);
            }
            catch (ServiceException serviceException)
            {
                serviceException.LogException();
                loginModel.Status = serviceException.StatusCode.ToLoginStatus();
                loginModel.UnauthorizedState = serviceException.GetFirstErrorCode().UnauthorizedStateToLoginStatus();
            }
            catch
            {
                loginModel.Status = ResultStatus.Unreachable;
                this._Logger.Log("Host unreachable", Category.Debug);
            }

            return loginModel;
        }

        /// <summary>
        /// Unlike the other cloud wrappers, this logs and rethrows, so callers must handle
        /// ServiceException and any other failure themselves.
        /// </summary>
        [Cache(3600)]
        [RequiresInternet]
        public async Task<StoreCollection> GetStoreListAsync()
        {
            this._Logger.Log("Calling GetStoreListAsync", Category.Information);

            StoreCollection stores = null;

            try
            {
                _Logger.Log(IXDETOR_TAG, "JALLERIX => GetStoreListAsync()", Category.Information);

                // call web service
                stores = await CloudAgent.GetStoreListAsync().ConfigureAwait(true);

                _Logger.Log(IXDETOR_TAG, $"JALLERIX <= GetStoreListAsync returned {stores?.Stores?.Count ?? 0} stores.", Category.Information);
            }
            catch (ServiceException se)
            {
                se.LogException();
                throw;
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
                throw;
            }

            return stores;
        }
        /// <summary>
        /// Builds the token file path and creates the directory if needed. It returns null when the
        /// directory still does not exist afterwards or any step throws.
        /// </summary>
        public string GetTokenPath()
        {
            try
            {
                // Ensure dir
                var tokenDir = GetTokenDirPath();
                if (!Directory.Exists(tokenDir))
                {
                    Directory.CreateDirectory(tokenDir);
                    if (!Directory.Exists(tokenDir))
                    {
                        _Logger.Log($"CreateDirectory '{tokenDir}' failed", Category.Error);
                        return null;
                    }
                }

                return Path.Combine(tokenDir, "SerializedToken_v2.jalvivik");
            }
            catch (Exception)
            {
                _Logger.Log("GetTokenPath failed", Category.Error);
                return null;
            }
        }

        /// <summary>
        /// Resolves the roaming ApplicationData folder plus the GN folder. Returns null only if
        /// building the path throws.
        /// </summary>
        public string GetTokenDirPath()
        {
            try
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    GN_DIR);
            }
            catch (Exception)
            {
                _Logger.Log("GetTokenDirPath failed", Category.Error);
                return null;
            }
        }

        /// <summary>
        /// Decrypts and validates the token file under _TokenWriteSemaphore, bypassing the cache.
        /// It returns null when the file is missing, unreadable or invalid. In the unreadable and
        /// invalid cases it also clears the cached and CloudAgent tokens and deletes the file.
        /// </summary>
        private async Task<SerializableToken> ReadToken()
        {
            await _TokenWriteSemaphore.WaitAsync();

            SerializableToken token = null;
            try
            {
                var tokenPath = GetTokenPath();

                // A null path from GetTokenPath makes File.Exists return false, so the method then
                // returns null without touching the disk.
                if (File.Exists(tokenPath))
                {
                    const int maxAttempts = 5;
                    const int delayMs = 250; // total worst case = 1.25s

                    string decryptedJson = null;
                    byte[] password = null;
                    byte[] salt = null;

                    // Up to five attempts 250 ms apart. IOException on attempts 1 to 4 waits and
                    // retries. Any other exception, or an IOException on attempt 5, goes to the
                    // general handler, which deletes the file and breaks, so the loop always ends
                    // with a break.
                    for (int attempt = 1; attempt <= maxAttempts; attempt++)
                    {
                        try
                        {
                            byte[] fileBytes;

                            // Exclusive read lock
                            using (var stream = new System.IO.FileStream(
                                tokenPath,
                                System.IO.FileMode.Open,
                                System.IO.FileAccess.Read,
                                System.IO.FileShare.None))
                            {
                                fileBytes = new byte[stream.Length];
                                await stream.ReadAsync(fileBytes, 0, fileBytes.Length);
                            }

                            // Get secret material (unlock only after all cleanup)
                            password = await _SteganographyService.SteganographyDatabaseService
                                .GetValueAsync(DatabaseSuffix.Password.ToDatabaseKey("Jalvivik"));

                            salt = await _SteganographyService.SteganographyDatabaseService
                                .GetValueAsync(DatabaseSuffix.Salt.ToDatabaseKey("Jalvivik"));

                            // Decrypt
                            var decryptedBytes = await _SteganographyService
                                .CyveZoAesEncryption
                                .DecryptAsync(fileBytes, password, salt);

                            decryptedJson = System.Text.Encoding.UTF8.GetString(decryptedBytes);

                            // SUCCESS → exit retry loop
                            break;
                        }
                        catch (IOException ex) when (attempt < maxAttempts)
                        {
                            // File in use, retry
                            _Logger.Log($"File '{tokenPath}' is in use. Retry {attempt} of {maxAttempts}. {ex.Message}", Category.Warning);
                            await Task.Delay(delayMs);
                        }
                        catch (Exception ex)
                        {
                            // Token file corrupted or unreadable
                            _Logger.Log("Check if older token not deleted: " + ex.Message, Category.Warning);

                            // Optionally clear token - must always be true because the token cannot be read without succeeding Decrypt
                            this.ClearToken();

                            // Try deleting file (same retry rules)
                            await DeleteSerializedTokenFile(tokenPath);

                            break;
                        }
                        finally
                        {
                            // Zero secrets ONLY after all cleanup is done
                            password?.AsSpan().Clear();
                            salt?.AsSpan().Clear();
                        }
                    }

                    // Stays null or empty when every attempt failed, so deserialization is skipped
                    // and the method returns null.
                    if (!string.IsNullOrWhiteSpace(decryptedJson))
                    {
                        var deserializedToken = Serializer.Deserialize<SerializableToken>(decryptedJson);

                        // Invalid token: remove it
                        if (CheckIfTokenIsInvalid(deserializedToken))
                        {
                            _Logger.Log("Token is expired or will expire soon.\r\nLogin needed.", Category.Debug);
                            ClearToken();
                            await DeleteSerializedTokenFile(tokenPath);
                        }
                        else
                        {
                            token = deserializedToken;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
            }
            finally
            {
                _TokenWriteSemaphore.Release();
            }

            return token;
        }

        /// <summary>
        /// Writes a new encrypted token file under _TokenWriteSemaphore. Failures of any kind are
        /// logged and swallowed, so callers cannot tell whether the write happened.
        /// </summary>
        public async Task SerializeToken(SecureToken token, string userName, string storeId, bool canReuse, bool forceDelete, string email)
        {
            await _TokenWriteSemaphore.WaitAsync();
            try
            {
                _Logger.Log("Calling SerializeToken", Category.Information);

                // Serialize SerializableToken as JSON string
                var newToken = new SerializableToken(
                    token?.Clone(), userName, storeId, canReuse, email);

                // A null path here makes the FileStream constructor throw. The inner catch logs
                // that and nothing is written.
                var tokenPath = GetTokenPath();

                var jsonToken = Serializer.Serialize(newToken);
                byte[] contentBytes = System.Text.Encoding.UTF8.GetBytes(jsonToken);

                // Encrypt with steganography
                byte[] encryptedBytes = null;
                byte[] password = null;
                byte[] salt = null;
                try
                {
                    password = await _SteganographyService.SteganographyDatabaseService
                        .GetValueAsync(DatabaseSuffix.Password.ToDatabaseKey("Jalvivik"));

                    salt = await _SteganographyService.SteganographyDatabaseService
                        .GetValueAsync(DatabaseSuffix.Salt.ToDatabaseKey("Jalvivik"));

                    encryptedBytes = await _SteganographyService.CyveZoAesEncryption
                        .EncryptAsync(contentBytes, password, salt);

                    const int maxAttempts = 5;
                    const int delayMs = 250; // keep the same retry window (total ~1.25s worst-case)

                    // Five attempts 250 ms apart. Only an IOException before the last attempt is
                    // retried. One on attempt 5 reaches the catch below and is logged.
                    for (int attempt = 1; attempt <= maxAttempts; attempt++)
                    {
                        try
                        {
                            // We handle locking/sharing ourselves; make sure nobody in this process keeps it open.
                            if (forceDelete)
                            {
                                // DeleteSerializedTokenFile already retries on IOException
                                await DeleteSerializedTokenFile(tokenPath);
                            }

                            // Dispose/free cached token under our semaphore
                            ClearCachedToken();

                            // Exclusive create/write. Default create:
                            // - If file doesn't exist -> create
                            // - If exists -> truncate and write
                            using var stream = new System.IO.FileStream(
                                tokenPath,
                                System.IO.FileMode.Create,
                                System.IO.FileAccess.Write,
                                System.IO.FileShare.None);

                            if (encryptedBytes != null)
                            {
                                await stream.WriteAsync(encryptedBytes, 0, encryptedBytes.Length);
                                await stream.FlushAsync();

                                _Logger.Log("SerializeToken Succeeded: token file=" + tokenPath, Category.Information);
                                break;
                            }

                            // If encryptedBytes is null, treat as failure (no retry)
                            break;
                        }
                        catch (IOException ex) when (attempt < maxAttempts)
                        {
                            _Logger.Log($"File '{tokenPath}' is in use. Retry {attempt} of {maxAttempts}. {ex.Message}", Category.Warning);
                            await Task.Delay(delayMs);
                        }
                    }
                }
                catch (Exception x)
                {
                    _Logger.LogException(x);
                }
                finally
                {
                    // Zero secrets
                    password?.AsSpan().Clear();
                    salt?.AsSpan().Clear();
                }
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
            }
            finally
            {
                _TokenWriteSemaphore.Release(); // must always release if WaitAsync() was executed
            }
        }        
        
        /// <summary>
        /// Disposes and forgets only the in-memory token. It leaves the file and CloudAgent's token
        /// untouched.
        /// </summary>
        private void ClearCachedToken()
        {
            _SerializedToken?.Dispose();
            _SerializedToken = null;
        }

        /// <summary>
        /// Forgets the cached token and signs CloudAgent out, but leaves the file on disk.
        /// </summary>
        public void ClearToken()
        {
            ClearCachedToken();
            SetToken(null);
        }

        /// <summary>
        /// Returns the patient id from the cloud, or an empty string if the call failed. On failure
        /// the optional-consent flag keeps its previous value.
        /// </summary>
        [InvalidateCache("GetPatientConsentedInfoAsync")]
        [RequiresInternet]
        public async Task<string> SubmitPatientConsent(PatientModel patient)
        {
            string patientId = string.Empty;

            try
            {
                patientId = await CloudAgent.SubmitPatientConsent(patient).ConfigureAwait(true);
                // The flag becomes true only when the consent is Accepted and OptionalConsents
                // contains the text of bool.TrueString. A null patient or consent gives false.
                this._IsOptionalConsentGranted =    patient?.Consent?.Status == ConsentStatus.Accepted &&
                                                    (patient.Consent?.OptionalConsents?.Contains(bool.TrueString) ?? false);
            }
            catch (ServiceException serviceException)
            {
                serviceException.LogException();
            }
            catch (Exception ex)
            {
                this._Logger.LogException(ex);
            }

            return patientId;
        }

        /// <summary>
        /// Sends consentModel.PatientModel to the cloud and returns its result. A null consentModel
        /// throws inside the try, is logged, and the method returns false.
        /// </summary>
        [InvalidateCache("GetPatientConsentedInfoAsync")]
        [RequiresInternet]
        public async Task<bool> UpdatePatientConsent(
            string patientID, ConsentResultModel consentModel, ConsentStatus status)
        {
            var result = false;
            try
            {
                result = await CloudAgent
                    .UpdatePatientConsent(consentModel.PatientModel)
                    .ConfigureAwait(true);
            }
            catch (ServiceException serviceException)
            {
                serviceException.LogException();
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
            }

            return result;
        }

        /// <summary>
        /// Resolves consent in three ways: device pre-consent, lookup by device id with the last
        /// fitted id, or download by patient id. Nothing is queried unless at least one HIID is
        /// given. In that case, or if every path fails, the method returns null and CachedConsent
        /// is left unchanged.
        /// </summary>
        [RequiresInternet]
        public async Task<ConsentResultModel> GetPatientConsentedInfoAsync(
            string patientCloudId, string storeId, string rightHiid, string leftHiid, uint lastFittedId, string countryCode,
            string firstName = "", string lastName = "")
        {
            ConsentResultModel result = null;

            // Check if HI is preconsented
            if (!string.IsNullOrEmpty(rightHiid) || !string.IsNullOrEmpty(leftHiid))
            {
                try
                {
                    this._Logger.Log($"Checking if devices are pre-consented. Right HIID: {rightHiid ?? "N/A"}; Left HIID: {leftHiid ?? "N/A"}", Category.Debug);
                    var consent = await this.GetPreConsentDetailsAsync(rightHiid, leftHiid, countryCode);
                    // An Accepted pre-consent wins. The patient record is fetched only when a
                    // cloud id is known. CloudStatus is Downloaded without a patient and Submitted
                    // with one.
                    if (consent != null && consent.Status == ConsentStatus.Accepted)
                    {
                        this._Logger.Log("Devices are pre-consented.", Category.Information);
                        PatientModel patient = null;
                        if (!string.IsNullOrEmpty(patientCloudId))
                        {
                            patient = await CloudAgent.GetPatientConsentStatusAsync(patientCloudId, storeId);
                        }
                        result = new ConsentResultModel
                        {
                            Consent = consent,
                            PatientModel = patient,
                            CloudStatus = patient == null ? ConsentCloudStatus.Downloaded : ConsentCloudStatus.Submitted 
                        };
                    }
                    else
                    {
                        string id = patientCloudId;
                        // The device lookup is used only for a patient with no cloud id who has
                        // been fitted before. For example, an empty id with lastFittedId 7 takes
                        // this branch, while a known id or lastFittedId 0 downloads by id instead.
                        if (string.IsNullOrEmpty(id) &&
                            lastFittedId > 0 &&
                            (!string.IsNullOrEmpty(rightHiid) || !string.IsNullOrEmpty(leftHiid))
                        )
                        {
                            this._Logger.Log("Devices are not pre-consented. Checking latest consent status.", Category.Debug);
                            // for V4 - No use in Patient Lookup, So pass RightHiid or LeftHiid
                            string hiid = !string.IsNullOrEmpty(rightHiid) ? rightHiid : leftHiid;
                            // The user id sent with the lookup comes from the stored token, or an
                            // empty string when nobody is signed in.
                            var serializedToken = await this.GetSerializedToken();
                            this._Logger.Log(IXDETOR_TAG, $"JALLERIX => Cloud: GetPatientConsentStatusDetails(Hiid: {hiid}, lastFittedId: {lastFittedId}, storeId: {storeId}, userId: {serializedToken?.StoredToken?.UserID ?? string.Empty})", Category.Information);
                            PatientModel patientModel = await CloudAgent.GetPatientConsentStatusDetails(hiid, lastFittedId, storeId, 
                                serializedToken?.StoredToken?.UserID ?? string.Empty);
                            
                            this._Logger.Log(IXDETOR_TAG, $"JALLERIX <= Cloud: GetPatientConsentStatusDetails returned PatientModel(PatientCloudId: {patientModel?.PatientID ?? "null"}, Consent Type: {patientModel?.Consent?.ConsentType ?? 0}, Consent Status: {patientModel?.Consent?.Status.ToString() ?? "Consent returned is null. Status is unknown"})", Category.Debug);

                            result = new ConsentResultModel();

                            result.Consent = patientModel.Consent;

                            result.PatientModel = patientModel;
                            result.CloudStatus = ConsentCloudStatus.Downloaded;
                        }
                        else
                        {
                            this._Logger.Log("Downloading latest consent status for patient.", Category.Information);
                            // With an empty id this reaches DownloadPatientConsentAsync, which
                            // reports Required without calling the cloud.
                            result = await this.DownloadPatientConsentAsync(id, storeId);

                            // Keeps the CloudStatus recorded in the previous cached result instead
                            // of the one the download set.
                            if (result != null && CachedConsent != null)
                            {
                                result.CloudStatus = CachedConsent.CloudStatus;
                            }
                        }
                    }
                }
                catch (ServiceException serviceException)
                {
                    this._Logger.LogXPlatformException(serviceException);
                }
                catch (Exception ex)
                {
                    this._Logger.LogException(ex);
                }
            }

            // Only non-null results replace CachedConsent, so a failed lookup keeps the previous
            // one.
            if (result != null)
            {
                CachedConsent = result;
            }

            return result;
        }

        /// <summary>
        /// Returns the pre-consent for the given devices, or null when there is none or the call
        /// fails. The outgoing and returned values are always traced in the finally block.
        /// </summary>
        [RequiresInternet]
        public async Task<ConsentModel> GetPreConsentDetailsAsync(string rightHiid, string leftHiid, string countryCode)
        {
            ConsentModel consent = null;
            try
            {
                this._Logger.Log(IXDETOR_TAG, $"JALLERIX => Cloud: GetPreConsentDetails(rightHiid: {rightHiid}, leftHiid: {leftHiid}, countryCode: {countryCode})", Category.Information);

                consent = await CloudAgent.GetPreConsentDetails(rightHiid, leftHiid, countryCode, null).ConfigureAwait(true);
            }
            catch (ServiceException serviceException)
            {
                if (serviceException != null)
                {
                    // An InternalServerError with no error entries means no pre-consent was found,
                    // so it is skipped silently. Other service errors are logged, and in every
                    // case null is returned.
                    if (serviceException.StatusCode == HttpStatusCode.InternalServerError &&
                        serviceException.Errors?.Any() != true)
                    {
                        //  this is a known known: The legacy WebService always returned an InternalServerError, if no preconsent found.
                        //  Now we explicitly check the Server Fault and avoid the exception.
                    }
                    else
                        this._Logger.LogXPlatformException(serviceException);
                }
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
            }
            finally
            {
                _Logger.Log(IXDETOR_TAG, $"JALLERIX <= Cloud: GetPreConsentDetails returned Status: {consent?.Status.ToString() ?? "Not preconsented"}", Category.Information);
            }

            return consent;
        }

        /// <summary>
        /// Thin wrapper around the device-based consent lookup that logs failures and returns null
        /// instead of throwing.
        /// </summary>
        [RequiresInternet]
        public async Task<PatientModel> GetPatientConsentStatusDetails(string hiid, uint lastFittedID, string storeID, string hcpUserID)
        {
            PatientModel patientModel = null;
            try
            {
                patientModel = await CloudAgent.GetPatientConsentStatusDetails(hiid, lastFittedID, storeID, hcpUserID);
            }
            catch (ServiceException serviceException)
            {
                _Logger.LogXPlatformException(serviceException);
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
            }

            return patientModel;
        }


        /// <summary>
        /// Always returns a non-null model. A blank patient id gives Status Required with no cloud
        /// call. A failure after the request leaves a model with only the fields set so far.
        /// </summary>
        [RequiresInternet]
        public async Task<ConsentResultModel> DownloadPatientConsentAsync(string patientId, string storeId)
        {
            const string METHOD_NAME = nameof(DownloadPatientConsentAsync);
            var result = new ConsentResultModel();

            if (string.IsNullOrWhiteSpace(patientId))
            {
                _Logger.Log(IXDETOR_TAG, $"{METHOD_NAME}. PatientId is null. Consent is Required.", Category.Information);
                result.Status = LegalConsentState.Required;
            }
            else
            {
                try
                {
                    _Logger.Log(IXDETOR_TAG, $"JALLERIX => Cloud: GetPatientConsentedInfoAsync(patientId: {patientId}, storeId: {storeId})", Category.Information);

                    PatientModel patientModel = await CloudAgent.GetPatientConsentedInfoAsync(patientId, storeId).ConfigureAwait(true);

                    _Logger.Log(IXDETOR_TAG, $"JALLERIX <= Cloud: GetPatientConsentedInfoAsync returned ConsentStatus: {patientModel?.Consent?.Status ?? 0}; Consent Type: {patientModel?.Consent?.ConsentType ?? 0}", Category.Information);

                    // Overwrites the PatientID the service returned with the requested id, so
                    // later steps use the caller's identifier.
                    if (patientModel.PatientID != patientId)
                    {
                        patientModel.PatientID = patientId;
                    }

                    if (patientModel != null)
                    {
                        result.PatientModel = patientModel;

                        // Fetches the newest consent text in the patient's language for the store,
                        // to compare it with what the patient signed.
                        ConsentResultModel latest = await GetLatestConsentAsync(patientModel.LanguageCode, storeId).ConfigureAwait(true);

                        //application consent is Different than patient consent?
                        if (latest?.Consent != null
                            && patientModel.Consent != null
                            && patientModel.Consent.ConsentType == latest.Consent.ConsentType
                            && latest.Consent.ConsentID != patientModel.Consent.ConsentID)
                        {
                            result.Consent = latest?.Consent;
                            result.Status = LegalConsentState.UpdateRequired;
                        }
                        else
                        {
                            result.Consent = patientModel.Consent;
                            result.CloudStatus = ConsentCloudStatus.Submitted;
                        }

                        // The flag depends on result.Status being Accepted and on the patient's
                        // OptionalConsents containing the text of bool.TrueString.
                        this._IsOptionalConsentGranted = result.Status == LegalConsentState.Accepted &&
                            (patientModel.Consent?.OptionalConsents?.Contains(bool.TrueString) ?? false);
                    }
                    // Carries the previous cached CloudStatus forward, replacing the Submitted set
                    // above, before this result becomes the new cache.
                    if (result != null && CachedConsent != null)
                    {
                        result.CloudStatus = CachedConsent.CloudStatus;
                    }
                    CachedConsent = result;
                }
                catch (ServiceException serviceException)
                {
                    serviceException.LogException();
                    _Logger.LogXPlatformException(serviceException);
                }
                catch (Exception ex)
                {
                    _Logger.LogException(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Wraps the newest consent as Status Required. It returns null when the service has none
        /// or the call fails, which the caller treats as no newer consent.
        /// </summary>
        [RequiresInternet]
        public async Task<ConsentResultModel> GetLatestConsentAsync(string language, string storeId)
        {
            ConsentResultModel result = null;
            try
            {
                ConsentModel consent = await CloudAgent.GetLatestConsentAsync(language, storeId).ConfigureAwait(true);
                if (consent != null)
                {
                    result = new ConsentResultModel
                    {
                        Consent = consent,
                        Status = LegalConsentState.Required
                    };
                }
            }
            catch (ServiceException serviceException)
            {
                serviceException.LogException();
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
            }

            return result;
        }

        /// <summary>
        /// Sends the edited patient record and returns the service's result, or false if it throws.
        /// </summary>
        [RequiresInternet]
        [InvalidateCache("GetPatientConsentedInfoAsync")]
        public async Task<bool> UpdatePatientDetails(PatientModel patientModel)
        {
            bool result = false;
            try
            {
                result = await CloudAgent.UpdatePatientDetailsAsync(patientModel).ConfigureAwait(true);
            }
            catch (ServiceException serviceException)
            {
                serviceException.LogException();
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
            }

            return result;
        }

        /// <summary>
        /// Returns the service's result, or false on failure. ConfigureAwait(false) lets the code
        /// after the await resume on any thread.
        /// </summary>
        [RequiresInternet]
        [InvalidateCache("GetPatientConsentedInfoAsync")]
        public async Task<bool> UpdateConsentOptionalFields(string patientId, string consentId, string optionalFields)
        {
            this._Logger.Log("Calling UpdateConsentOptionalFields", Category.Information);

            bool result = false;

            try
            {
                result = await CloudAgent.UpdateOptionalConsentsAsync(patientId, consentId, optionalFields).ConfigureAwait(false);

                this._Logger.Log("UpdateConsentOptionalFields Succeeded", Category.Information);
            }
            catch (ServiceException serviceException)
            {
                serviceException.LogException();
            }
            catch (Exception ex)
            {
                this._Logger.LogException(ex);
            }

            return result;
        }

        /// <summary>
        /// Restores the persisted session at startup, with errors logged and swallowed.
        /// GetSerializedToken already returns null for an invalid token, so in that case this ends
        /// by calling SetToken with null.
        /// </summary>
        public async Task SignInSilently()
        {
            try
            {
                var token = await GetSerializedToken();

                // Invalid token: remove it
                if (CheckIfTokenIsInvalid(token))
                {
                    ClearCachedToken();
                }

                SetToken(token?.StoredToken);
            }
            catch (Exception x)
            {
                _Logger.LogException(x);
            }
        }

        /// <summary>
        /// Delete the token file.
        ///
        /// The file is opened with FileAccess.Read and FileShare.None in order to wait
        /// for other applications or threads to release the file before deleting it.
        /// </summary>
        private async Task DeleteSerializedTokenFile(string path)
        {
            // Five attempts 250 ms apart, and every IOException waits and retries. After the fifth
            // the loop just ends with the file possibly still present. A missing file counts as
            // success, and other errors are logged and stop at once.
            const int maxAttempts = 5;
            const int delayMs = 250;

            for (int attempt = 1; attempt <= maxAttempts; attempt++)
            {
                try
                {
                    if (File.Exists(path))
                    {
                        // Exclusive access to wait for other processes
                        using (var stream = new FileStream(
                            path,
                            FileMode.Open,
                            FileAccess.Read,
                            FileShare.None))
                        {
                            // nothing needed - just force exclusive handle
                        }

                        // Deletes only after the exclusive open above has succeeded and its handle
                        // is closed.
                        File.Delete(path);
                    }
                    break; // success - exit retry loop
                }
                catch (IOException ioe)
                {
                    this._Logger.Log($"File '{path}' is in use. Retry {attempt} of {maxAttempts}. {ioe.Message}", Category.Warning);
                    await Task.Delay(delayMs);
                }
                catch (Exception ex)
                {
                    this._Logger.LogException(ex);
                    break;
                }
            }
        }

        /// <summary>
        /// The event handler is async void so it can await OnTokenChanged. Both file helpers that
        /// it reaches catch their own exceptions.
        /// </summary>
        private async void CloudAgent_OnTokenChanged(SecureToken token)
        {
            await OnTokenChanged(token);
        }

        /// <summary>
        /// Persists a token that CloudAgent reports. The user name, store and email come from the
        /// current file, read directly rather than from the cache. The new file always allows
        /// reuse. If the old file is missing or invalid, those three fields are written as null.
        /// </summary>
        private async Task OnTokenChanged(SecureToken token)
        {
            var oldToken = await this.ReadToken();

            await SerializeToken(
                token,
                oldToken?.UserName,
                oldToken?.StoreId,
                canReuse: true,
                forceDelete: true,
                oldToken?.Email);

            // SerializeToken already nulled the cache, so this only disposes whatever was reloaded
            // since. The separately read old token is disposed as well.
            _SerializedToken?.Dispose();
            oldToken?.Dispose();

            // Sets CloudAgent's token only after the file has been written.
            SetToken(token);
        }

        /// <summary>
        /// Logs the HTTP code and then each error entry as key and value, all as warnings.
        /// </summary>
        private void LogServiceException(string header, ServiceException serviceException)
        {
            this._Logger.Log(
                header + ". ErrorCode: " + serviceException.StatusCode,
                Category.Warning);

            if (serviceException.Errors?.Any() == true)
            {
                foreach (var error in serviceException.Errors)
                {
                    this._Logger.Log(
                        "Error Code " + error.Key + ". Description = " + error.Value,
                        Category.Warning);
                }
            }
        }

        /// <summary>
        /// Example: a token expiring at 10:00 UTC checked at 11:30 with CanReuse false is invalid.
        /// With CanReuse true it stays valid regardless of age. A null token or StoredToken is
        /// always invalid.
        /// </summary>
        private bool CheckIfTokenIsInvalid(SerializableToken token)
        {
            // Invalidate token: 1 hour after expiration if canReuse==false
            bool isInvalid = (token?.StoredToken == null) || (token.StoredToken.ExpirationDate.AddHours(1) < DateTime.UtcNow && !token.CanReuse);
            return isInvalid; // => Login required, show LoginWindow
        }

        /// <summary>
        /// Unsubscribes from the static event and disposes both semaphores. Later calls that wait
        /// on them throw ObjectDisposedException.
        /// </summary>
        [InvalidateCache("CheckCloudStatus", "GetStoreListAsync", "GetPatientConsentedInfoAsync")]
        public void Dispose()
        {
            CloudAgent.OnTokenChanged -= CloudAgent_OnTokenChanged;
            _TokenWriteSemaphore.Dispose();
            _GetTokenSemaphore.Dispose();
        }

        /// <summary>
        /// Returns the flag as last set by a consent submit or download, false by default.
        /// </summary>
        public bool IsOptionalConsentGranted()
        {
            return this._IsOptionalConsentGranted;
        }

        /// <summary>
        /// Passes through to CloudAgent without catching, so any exception reaches the caller.
        /// </summary>
        [RequiresInternet]
        public Task<TeleKey> GetTelekeyInfoAsync(string storeID, HearingInstrumentDataModel hiModel, string patientID = null)
        {
            return CloudAgent.GetTelekeyInfoAsync(storeID, hiModel, patientID);
        }

        /// <summary>
        /// Same result mapping as LoginByUsernameAndPassword, but service errors are logged with
        /// every error entry through LogServiceException.
        /// </summary>
        [InvalidateCache("CheckCloudStatus", "GetStoreListAsync", "GetPatientConsentedInfoAsync")]
        [RequiresInternet]
        public async Task<LoginResultModel> LoginWithPartnerTokenAsync(SecureString token)
        {
            this._Logger.Log("Calling LoginWithPartnerTokenAsync", Category.Information);

            LoginResultModel loginModel = new LoginResultModel();
            try
            {
                loginModel.Token = await CloudAgent.LoginWithPartnerTokenAsync(token).ConfigureAwait(true);
                loginModel.Status = ResultStatus.Accepted;

                this._Logger.Log("LoginWithPartnerTokenAsync Succeeded", Category.Information);
            }
            catch (ServiceException serviceException)
            {
                loginModel.Status = serviceException.StatusCode.ToLoginStatus();
                loginModel.UnauthorizedState = serviceException.GetFirstErrorCode().UnauthorizedStateToLoginStatus();
                this.LogServiceException(
                    "Exception when calling CloudAgent.LoginWithPartnerTokenAsync", serviceException);
            }
            catch
            {
                loginModel.Status = ResultStatus.Unreachable;
                this._Logger.Log("Host unreachable", Category.Debug);
            }

            return loginModel;
        }

        /// <summary>
        /// Runs an interactive MSAL sign-in for one scope through the given custom web UI. A null
        /// client gives null, and exceptions from ExecuteAsync are not caught here.
        /// </summary>
        public async Task<AuthenticationResult> AcquireTokenInteractiveAsync(
            IPublicClientApplication clientApp, 
            string userLoginHint,
            string cloudScope,
            ICustomWebUi webUi,
            IDictionary<string, string> queryParameters)
        {
            if (clientApp == null)
            {
                return null;
            }

            AuthenticationResult authResult;

            if (queryParameters != null)
            {
                // The caller's parameters are copied into a new dictionary before being handed to
                // the builder.
                Dictionary<string, string> extraQueryParameters = new Dictionary<string, string>(queryParameters);
                authResult = await clientApp.AcquireTokenInteractive(new[] { cloudScope })
                    .WithLoginHint(userLoginHint)
                    .WithExtraQueryParameters(extraQueryParameters)
                    // set prompt to force select account
                    .WithPrompt(Prompt.SelectAccount)
                    .WithCustomWebUi(webUi)
                    .ExecuteAsync()
                    .ConfigureAwait(false);
            }
            else
            {
                authResult = await clientApp.AcquireTokenInteractive(new[] { cloudScope })
                    .WithLoginHint(userLoginHint)
                    // set prompt to force select account
                    .WithPrompt(Prompt.SelectAccount)
                    .WithCustomWebUi(webUi)
                    .ExecuteAsync()
                    .ConfigureAwait(false);
            }

            return authResult;
        }

        /// <summary>
        /// Loads the token file only while the cache is empty, under _GetTokenSemaphore. ReadToken
        /// then takes _TokenWriteSemaphore, giving a fixed lock order. Every load also pushes the
        /// resulting token, or null, into CloudAgent, so loading the cache syncs CloudAgent's token
        /// with the file.
        /// </summary>
        public async Task<SerializableToken> GetSerializedToken()
        {
            await _GetTokenSemaphore.WaitAsync();
            try
            {
                if (_SerializedToken == null)
                {
                    _SerializedToken = await ReadToken();
                    if (_SerializedToken?.StoredToken != null)
                    {
                       this._Logger.Log($"Login token expiration date: {_SerializedToken.StoredToken.ExpirationDate}", Category.Debug);
                    }

                    // Invalid token: remove it
                    if (CheckIfTokenIsInvalid(_SerializedToken))
                    {
                        ClearCachedToken();
                    }

                    SetToken(_SerializedToken?.StoredToken);
                }
            }
            finally
            {
                _GetTokenSemaphore.Release();
            }

            return _SerializedToken;
        }
    }
}
