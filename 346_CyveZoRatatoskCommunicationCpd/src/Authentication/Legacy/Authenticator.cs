/*
 * Authenticates against a device's GATT security service, either from fresh hardware security
 * module keys or from a previously issued 32-byte token base key, and returns an
 * AuthenticationResult holding the message transformer for the encrypted session. Both public
 * Authenticate overloads store the service UUID, and in the token case the key and shared index,
 * in fields before calling the private Authenticate. That method loads the characteristics,
 * enables notifications, loads credentials once and retries AuthenticateWorker while the error is
 * retryable. Each worker pass reads capabilities, selects a credential, reads the challenge, gets
 * keys and a certificate from the HSM, writes them with an encrypted payload and checks the
 * decrypted reply. Per-attempt state lives in instance fields shared by these steps, while static
 * locks serialize HSM calls across all instances.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Nibelung.Domain;
using NLog;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Ratatosk.Communication.Authentication;
using CyveZo.Ratatosk.Communication.Authentication.MicMonitor;
using CyveZo.Ratatosk.Communication.Authentication.Security.Credentials;
using CyveZo.Ratatosk.Extensions;
using CyveZo.XPlatform.Security;
// ReSharper disable FormatStringProblem

namespace CyveZo.Ratatosk.Communication.Cpd.Authentication.Legacy
{
    /// <summary>
    /// Holds GATT handles and per-attempt authentication state in fields, so one instance carries
    /// state from one Authenticate call into the next. Dispose releases the characteristic handles.
    /// </summary>
    public class Authenticator : IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// These four static locks are shared by every Authenticator, so HSM calls of one kind are
        /// serialized process-wide. Each kind of call has its own lock, so different kinds can
        /// still overlap.
        /// </summary>
        private static readonly object GetFittingAuthKeysLock = new object();
        private static readonly object GetFittingAuthKeysFromSessionToken = new object();
        private static readonly object GetFittingAuthCertificate = new object();
        private static readonly object GetSupportedCredentials = new object();
        private readonly IConnection _connection;
        private readonly IHardwareSecurityModuleAdapter _hardwareSecurityModuleAdapter;
        private readonly IGattController _gattController;
        private readonly AuthEncryptionFactory _authEncryptionFactory;
        private Uuid _serviceUuid;
        private IService _service;
        private ICharacteristic _securityCapCharacteristic;
        private ICharacteristic _securityCharacteristic;

        /// <summary>
        /// Logger implementing ILogger for robustly interfacing between NLog and XPlat.BLE.TALDERIO - is passed to AuthEncryptionFactory
        /// </summary>
        private readonly NLogWrapper _nLogWrapper;

        /// <summary>
        /// Token base key used for token logins, and after a fresh login the key received from the
        /// HSM. It is zeroed in the finally block of every Authenticate run.
        /// </summary>
        private byte[] _tokenBaseKey;
        /// <summary>
        /// Shared index sent with a token login; after a successful fresh login it holds byte 0 of
        /// the decrypted reply, and after a successful token login it holds -1.
        /// </summary>
        private int _sharedIndex;
        /// <summary>
        /// Credentials cached from the HSM; null until LoadCredentials succeeds, after which they
        /// are never reloaded for this instance.
        /// </summary>
        private CredentialMetadata[] _credentials;
        private CredentialMetadata _credentialToUse;

        /// <summary>
        /// Transformer built by the last worker pass; the MIC monitor gets a back-reference to it.
        /// </summary>
        private IMessageTransformer _messageTransformer;

        /// <summary>
        /// Rebuilt by every LoadCharacteristics call from the freshly discovered characteristics.
        /// </summary>
        private CapabilitiesReader _capabilitiesReader;

        /// <summary>
        /// Both are set only when the device's reply checks out; they keep earlier values
        /// otherwise.
        /// </summary>
        private byte[] _hiid;
        private Address _returnedAddress;

        /// <summary>
        /// Overloadsettings
        /// </summary>
        private OverloadSettings _overloadSettings;

        /// <summary>
        /// Assigning null does not store null; it resets the settings to defaults, so the retry and
        /// delay code can read them without null checks.
        /// </summary>
        internal OverloadSettings OverloadSettings
        {
            get { return _overloadSettings; }

            set { _overloadSettings = value ?? new OverloadSettings();}
        }

        /// <summary>Initializes a new instance of the <see cref="Authenticator" /> class.</summary>
        /// <param name="connection">The connection.</param>
        /// <param name="hardwareSecurityModuleAdapter">The hardware security module adapter.</param>
        /// <param name="overloadSettings">Added to support various behavior - if null set default values</param>
        /// <exception cref="System.ArgumentNullException">
        /// connection
        /// or
        /// hardwareSecurityModuleAdapter
        /// </exception>
        public Authenticator(IConnection connection, IHardwareSecurityModuleAdapter hardwareSecurityModuleAdapter, OverloadSettings overloadSettings)
        {
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            _hardwareSecurityModuleAdapter = hardwareSecurityModuleAdapter ?? throw new ArgumentNullException(nameof(hardwareSecurityModuleAdapter));
            // The GATT controller is fetched once here and reused for every service discovery.
            _gattController = _connection.GetController<IGattController>();
            //If no values given take default settings from OverloadSettings
            _overloadSettings = overloadSettings ?? new OverloadSettings();
            _authEncryptionFactory = new AuthEncryptionFactory();
            _nLogWrapper = new NLogWrapper(Logger);
        }

        public AuthenticationResult Authenticate(Uuid serviceUuid, bool storeTokenBaseKey, bool disableMic, bool enableMicMonitor, bool enableMicTestHook)
        {
            if (serviceUuid == null)
            {
                throw new ArgumentNullException(nameof(serviceUuid));
            }

            // The "<unknown>" fallback is used only in the log line; an unrecognized UUID is still
            // accepted.
            var serviceName = RecognizedUuids.GetNameFromUuid(serviceUuid) ?? "<unknown>";
            Logger.Debug("Authenticate-NoToken(service: {0} [{1}], storeToken: {2}, disableMic: {3}, enableMicMonitor: {4}, enableMicTestHook: {5})", serviceUuid, serviceName, storeTokenBaseKey, disableMic, enableMicMonitor, enableMicTestHook);

            // Stored in a field because LoadCharacteristics reads it instead of taking a
            // parameter.
            _serviceUuid = serviceUuid;

            var stopwatch = Stopwatch.StartNew();
            // Passes useTokenBaseKey false, so the worker derives new keys and, on success,
            // captures a new token base key and shared index from the device.
            var result = Authenticate(false, storeTokenBaseKey, disableMic, enableMicMonitor, enableMicTestHook);
            if (result.IsSuccess)
            {
                Logger.Debug("Authenticate Without Token - Result: {0}\r\nExecution time     : {1}", result, stopwatch.Elapsed);
            }
            else
            {
                Logger.Warn("Authenticate Without Token - Result: {0}\r\nExecution time     : {1}", result, stopwatch.Elapsed);
            }
            
            return result;
        }

        public AuthenticationResult Authenticate(Uuid serviceUuid, byte[] tokenBaseKey, int sharedIndex, bool disableMic, bool enableMicMonitor, bool enableMicTestHook)
        {
            if (serviceUuid == null)
            {
                throw new ArgumentNullException(nameof(serviceUuid));
            }

            if (tokenBaseKey == null)
            {
                throw new ArgumentNullException(nameof(tokenBaseKey));
            }

            // The key must be exactly 32 bytes; for example, a 16-byte array throws here before
            // any GATT traffic.
            if (tokenBaseKey.Length != 32)
            {
                throw new ArgumentException("Token must be 32 bytes", nameof(tokenBaseKey));
            }

            if (Logger.IsDebugEnabled)
            {
                // The key itself is always masked as "***" in the log; only its presence is shown.
                Logger.Debug("Authenticate-WithToken(service: {0}, token: {1}, index: {2}, disableMic {3}, enableMicMonitor: {4}, enableMicTestHook: {5})", serviceUuid, "***", sharedIndex, disableMic, enableMicMonitor, enableMicTestHook);
            }

            _serviceUuid = serviceUuid;
            // Copied so that the Array.Clear in the shared finally block wipes only this copy and
            // not the caller's array.
            _tokenBaseKey = tokenBaseKey.ToArray();
            _sharedIndex = sharedIndex;

            var stopwatch = Stopwatch.StartNew();
            // storeTokenBaseKey is forced to false on the token path, so the result's common
            // secret is empty there.
            var result = Authenticate(true, false, disableMic, enableMicMonitor, enableMicTestHook);
            if (result.IsSuccess)
            {
                Logger.Debug("Authenticate With Token - Result: {0}\r\nExecution time     : {1}", result, stopwatch.Elapsed);
            }
            else
            {
                Logger.Warn("Authenticate With Token - Result: {0}\r\nExecution time     : {1}", result, stopwatch.Elapsed);
            }
            return result;
        }

        /// <summary>
        /// The shared flow for both overloads. It zeroes _tokenBaseKey and disables notifications
        /// in finally whether it returns or throws. Exceptions are logged and rethrown; protocol
        /// failures are returned as status codes.
        /// </summary>
        private AuthenticationResult Authenticate(bool useTokenBaseKey, bool storeTokenBaseKey, bool disableMic, bool enableMicMonitor, bool enableMicTestHook)
        {
            Logger.Debug("Authenticate(WithToken: {0}, StoreToken: {1}, disableMic: {2}, enableMicMonitor: {3}, enableMicTestHook: {4})", useTokenBaseKey, storeTokenBaseKey, disableMic, enableMicMonitor, enableMicTestHook);

            // Validated before any GATT work, so an invalid flag combination fails without
            // touching the device.
            AuthenticationHelpers.ValidateMicFlags(disableMic, enableMicMonitor, enableMicTestHook);

            try
            {
                // Rediscovers the service on every call, after releasing the previous
                // characteristic handles.
                LoadCharacteristics();

                Logger.Debug("EnableNotification");
                // Notifications must be on before WriteCertificateAndChallenge, which waits for
                // the device's answer as a notification.
                _securityCharacteristic.EnableNotification();

                // A credential load failure is returned at once and is not retried by the loop
                // below.
                var loadCredentialsStatusCode = LoadCredentials();
                if (loadCredentialsStatusCode != AuthGnErrorCodes.Ok)
                {
                    return new AuthenticationResult(loadCredentialsStatusCode);
                }

                //To eventually handle Hi may be busy
                var retryTimes = _overloadSettings.AuthenticationMaxRetry;
                // For example, a 500 ms delay becomes the int 500 for Thread.Sleep.
                var delayBetweenRetries = (int)_overloadSettings.AuthenticationRetryDelay.TotalMilliseconds;

                //Write and wait for response with authCertificate - handling Hearing Instrument may be busy with ErrorBusy
                var loopCount = retryTimes;
                // These are declared outside the loop because the code after it reads the last
                // attempt's values.
                AuthGnErrorCodes authGnErrorCode;
                IMessageTransformer messageTransformer;
                // Allows retryTimes + 1 attempts in all. With retryTimes 3, failures leave
                // loopCount at 2, 1 and 0 and log "Retrying 1 / 3" through "3 / 3"; the fourth
                // failure finds 0 and returns that error. Non-retryable codes, including Ok, leave
                // the loop at once.
                while (true)
                {
                    (authGnErrorCode, messageTransformer) = AuthenticateWorker(useTokenBaseKey, storeTokenBaseKey, disableMic, enableMicMonitor, enableMicTestHook);
                    if (!AuthenticationHelpers.IsErrorToRetry(authGnErrorCode)) //Error mainly concerning ErrorBusy, ErrorOtherClientConnected, ErrorUnexpected    
                    {
                        break;
                    }

                    if (loopCount-- <= 0)
                    {
                        Logger.Error("Authentication failed after {0} tries", retryTimes);
                        return new AuthenticationResult(authGnErrorCode);
                    }
                    Logger.Warn("Authentication failed with status code '{0}'. Retrying {1} / {2}...", authGnErrorCode, retryTimes - loopCount, retryTimes);
                    Thread.Sleep(delayBetweenRetries);
                }

                // The address is only set after a successful reply check, so a failed first
                // attempt logs "Not set yet".
                Logger.Debug("Authentication status: {0}, Address: {1}", authGnErrorCode, _returnedAddress == null ? "Not set yet" : (string)(AddressWithoutType)_returnedAddress);

                // The copy is taken here because the finally block zeroes _tokenBaseKey before the
                // caller can read the result. On a fresh login with storeTokenBaseKey, this is the
                // key the worker got from the HSM.
                var commonSecret = storeTokenBaseKey && _tokenBaseKey != null ? _tokenBaseKey.ToArray() : Array.Empty<byte>();

                // A failed attempt still builds a full result; the two Determine helpers map the
                // final code to retry hints for the caller.
                var authenticationResult = new AuthenticationResult(authGnErrorCode, messageTransformer, commonSecret, _sharedIndex, 
                    AuthenticationHelpers.DetermineRetryGetNewKey(authGnErrorCode), 
                    AuthenticationHelpers.DetermineRetryBootOrUseToken(authGnErrorCode),
                    _hiid, _credentialToUse);
                
                Logger.Debug("Authentication result:\n{0}", authenticationResult);
                return authenticationResult;
            }
            catch (Exception exception)
            {
                Logger.Debug("Authentication exception: {0}", exception.Message);
                Logger.Error(exception, "Authentication exception");
                throw;
            }
            finally
            {
                if (_tokenBaseKey != null)
                {
                    Array.Clear(_tokenBaseKey, 0, _tokenBaseKey.Length);
                }

                _securityCharacteristic?.DisableNotification();
            }
        }

        /// <summary>
        /// Performs one complete handshake attempt. Each early exit returns a status code with a
        /// null transformer; only a reply check, passed or failed, returns the transformer it
        /// built.
        /// </summary>
        private (AuthGnErrorCodes AuthGnErrorCode, IMessageTransformer MessageTransformer) AuthenticateWorker(bool useToken, bool storeCommonSecret, bool disableMic, bool enableMicMonitor, bool enableMicTestHook)
        {
            Logger.Debug("AuthenticateWorker()");

            // Capabilities are read again on every attempt, so a retry sees the device's current
            // state.
            var capabilities = _capabilitiesReader.ReadCapabilities();
            if (disableMic)
            {
                // Capabilities are narrowed to no-MIC options before selection when the caller
                // disabled MIC.
                capabilities = AuthenticationHelpers.GetCapabilitiesForNoMic(capabilities);
            }

            // Select the first of the HI's capabilities that are compatible with NLW's credentials.
            var usableCapabilities = AuthenticationHelpers.GetUseableCapabilities(capabilities);
            if (!usableCapabilities.Any())
            {
                Logger.Warn("Unable to find any usable capabilities!");
                // The helper chooses the error code from the full capability set, so the caller
                // can tell why nothing matched.
                return (AuthenticationHelpers.GetErrorCodeForNoUseableCapabilities(capabilities), null);
            }

            var selectCredentialResult = AuthenticationHelpers.GetMatchingCredential(
                _overloadSettings.CredentialsSelector ?? new CredentialsSelector(),
                usableCapabilities, _credentials, Logger);
            // A null selection means no cached credential fits any usable capability; this code is
            // not passed back for retry here.
            if (selectCredentialResult == null)
            {
                return (AuthGnErrorCodes.NoMatchingCertificate, null);
            }

            var hiCapabilitiesToUse = selectCredentialResult.HiCapabilities;
            // A device that allows MIC but does not require it is switched to no-MIC; a mode that
            // requires MIC is left alone.
            if (disableMic && hiCapabilitiesToUse.MicMode == MicModeType.Optional)
            {
                Logger.Debug("Turning Optional-MIC into No-MIC since disableMic is set");
                hiCapabilitiesToUse.MicMode = MicModeType.NoMic;
            }
            var isMicDisabled = hiCapabilitiesToUse.MicMode == MicModeType.NoMic;

            // Stored in a field because WriteCertificateAndChallenge and GetAuthKeysToUse read its
            // fitting type from there.
            _credentialToUse = selectCredentialResult.NlwCredentials;

            var getChallengeResult = GetChallenge();
            if (!getChallengeResult.IsSuccess)
            {
                return (getChallengeResult.StatusCode, null);
            }

            // The result is disposed when the method returns, after its encryptor has been handed
            // to the MessageTransformer below.
            using var authKeysResult = GetAuthKeysToUse(useToken, selectCredentialResult.NlwCredentials, getChallengeResult.Result, isMicDisabled);
            if (!authKeysResult.IsSuccess)
            {
                return (authKeysResult.StatusCode, null);
            }

            // The certificate is requested with the same challenge bytes used for the keys.
            var certificate = GetCertificate(selectCredentialResult.NlwCredentials, selectCredentialResult.NlwCredentials.FittingType, getChallengeResult.Result);
            if (certificate == null)
            {
                return (AuthGnErrorCodes.AuthFailedToGetCertificate, null);
            }

            // Any MIC mode other than NoMic forces the monitor on, whatever the caller asked for.
            enableMicMonitor = enableMicMonitor || hiCapabilitiesToUse.MicMode != MicModeType.NoMic;
            var micMonitor = CreateStartMicMonitor(enableMicMonitor, enableMicTestHook); 

            // The monitor is created before the transformer and then given a reference to it, so
            // the two point at each other.
            _messageTransformer = new MessageTransformer(authKeysResult.DataEncryptor, isMicDisabled, micMonitor);
            if (micMonitor != null)
            {
                micMonitor.MessageTransformer = _messageTransformer;
            }

            // The connection type is sent to the device as a single byte in the write request.
            var connectionType = AuthenticationHelpers.GetConnectionType(useToken, isMicDisabled);

            Logger.Debug($"ConnectionType: {connectionType}");

            byte[] encryptedPayload;
            if (connectionType == ConnectionType.WithTokenNoMic || connectionType == ConnectionType.WithTokenWithMic)
            {
                // On the token path AuthKeysResult.TokenBaseKey holds the session token from the
                // HSM, and that token is what gets encrypted.
                encryptedPayload = _messageTransformer.TransformOutgoingMessage(authKeysResult.TokenBaseKey);
            }
            else
            {
                // The fixed text is converted one char to one byte, and byte 0 is then overwritten
                // with the status flag.
                var challengeResponseBytes = "\0JALLERIX says hi ".ToCharArray().Select(Convert.ToByte).ToArray();
                //storeCommonSecret = true causes the status byte (index 0) to be set to 0x01 rather than 0x00, which is needed to store the Token ('common secret) in HI()
                challengeResponseBytes[0] = storeCommonSecret ? Convert.ToByte(1) : Convert.ToByte(0);

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Challenge response encoded: " + challengeResponseBytes.ToHexString());
                }

                encryptedPayload = _messageTransformer.TransformOutgoingMessage(challengeResponseBytes);
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Encrypted payload: " + encryptedPayload.ToHexString() + " with connection type: " + connectionType);
            }
 
            //When changing to token or reset casting - use delay to verify behavior at AudioGateway or HI disconnection
            if (_overloadSettings.UseDelayChallenge)
            {
                Logger.Debug($"Challenge delay from settings: {_overloadSettings.DelayChallenge}");
                // Runs after the payload is encrypted and before the write, so the device sees the
                // whole request only after the delay.
                Thread.Sleep(_overloadSettings.DelayChallenge);
                Logger.Debug("After Challenge delay");
            }

            // -1 selects the write layout without a shared-index field; the token path sends the
            // caller's index.
            var selectedSharedIndex = useToken ? _sharedIndex : -1;
            var selectedKeyIndex = selectCredentialResult.NlwCredentials.KeyIndex;

            var getChallengeResponseResult = WriteCertificateAndChallenge(selectedKeyIndex, (byte)connectionType, encryptedPayload, certificate, selectedSharedIndex);
            if (!getChallengeResponseResult.IsSuccess)
            {
                return (getChallengeResponseResult.StatusCode, null);
            }

            // Byte 0 of the decrypted reply is not part of the greeting; on a fresh login it
            // carries the new shared index.
            var challengeResponse = _messageTransformer.TransformIncomingMessage(getChallengeResponseResult.Result);
            var challengeResponseString = Encoding.Default.GetString(challengeResponse.Skip(1).ToArray());
            // Any other decrypted text, including a reply that decrypts to garbage, counts as
            // GenericFailure, which the caller's loop may treat as final.
            var responseIsOkay = challengeResponseString == @"HI says hi";

            if (!responseIsOkay && Logger.IsDebugEnabled)
            {
                Logger.Debug($"Failed Decrypted response: '{challengeResponseString}', sharedIndex : {_sharedIndex} ({getChallengeResponseResult.Result.ToHexString()})");
            }

            if (responseIsOkay)
            {
                _hiid = getChallengeResult.GetHIID();
                _returnedAddress = getChallengeResult.GetAddress();

                if (!useToken)
                {
                    // The token base key is kept from the HSM result here so the caller can store
                    // it and use the index for later token logins.
                    _sharedIndex = challengeResponse[0];
                    _tokenBaseKey = authKeysResult.TokenBaseKey;
                }
                else
                {
                    // A successful token login resets the index to -1, so the result reports no
                    // new shared index.
                    _sharedIndex = -1;
                }
            }

            return (responseIsOkay ? AuthGnErrorCodes.Ok : AuthGnErrorCodes.GenericFailure, _messageTransformer);
        }

        /// <summary>
        /// Returns null when monitoring is off; the MessageTransformer is built with that null
        /// monitor.
        /// </summary>
        private StandardMicMonitor CreateStartMicMonitor(bool enableMicMonitor, bool enableMicTestHook)
        {
            if (enableMicMonitor)
            {
                Logger.Debug($"Starting MIC monitor (enableMicTestHook: {enableMicTestHook})");
                var monitor = new StandardMicMonitor(_connection, enableMicTestHook);
                monitor.StartMonitor();
                return monitor;
            }
            return null;
        }

        /// <summary>
        /// Packs the request, subscribes to notifications, writes, waits up to 10 seconds and
        /// splits the reply into a status byte and payload. A missing or empty reply throws instead
        /// of returning a status code.
        /// </summary>
        private ChallengeResult WriteCertificateAndChallenge(ushort keyIndex, byte connectionType, System.Collections.IEnumerable payload, System.Collections.Generic.IReadOnlyCollection<byte> authCertificate, int sharedIndex)
        {
            Logger.Debug("WriteCertificateAndChallenge(keyIndex: {0}, connectionType: {1}, sharedIndex: {2})", keyIndex, connectionType, sharedIndex);

            byte[] writeRequest;

            // Read into a local so the null check and the later subscribe, write and unsubscribe
            // all use the same handle; a null handle means FreeGattResources has run.
            var securityCharacteristic = _securityCharacteristic;
            if (securityCharacteristic == null)
            {
                throw new ObjectDisposedException("Authenticator has been disposed");
            }

            if (sharedIndex == -1)
            {
                // The two layouts differ only by the shared-index field placed between connection
                // type and payload.
                writeRequest = StructPack.Pack("HHHbBb", keyIndex, _credentialToUse.FittingType, authCertificate.Count, authCertificate, connectionType, payload);
            }
            else
            {
                writeRequest = StructPack.Pack("HHHbBBb", keyIndex, _credentialToUse.FittingType, authCertificate.Count, authCertificate, connectionType, sharedIndex, payload);
            }

            byte[] response = null;
            using (var waitHandle = new ManualResetEventSlim(false))
            {
                // The handler only keeps the latest notification data; the wait below decides
                // whether it arrived in time.
                EventHandler<NotificationEventArgs> onNotification = (sender, e) =>
                {
                    response = e.Data;
                    waitHandle.SafeSet();
                };

                try
                {
                    // The handler is attached before the write so a reply that arrives quickly is
                    // not missed.
                    securityCharacteristic.OnNotification += onNotification;

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("WriteLongValue: " + writeRequest.ToHexString());
                    }
                    securityCharacteristic.WriteLongValue(writeRequest);

                    Logger.Debug("Waiting for Notification");
                    // A timeout is only logged here; it turns into an exception through the null
                    // or empty check below.
                    if (!waitHandle.SafeWait(TimeSpan.FromSeconds(10)))
                    {
                        Logger.Debug("Timeout waiting for Challenge-Result");
                    }
                }
                finally
                {
                    // The handler is detached even when the write throws, so later notifications
                    // do not reach this method's disposed wait handle.
                    securityCharacteristic.OnNotification -= onNotification;
                }
            }

            if (response == null || response.Length == 0)
            {
                throw new AuthenticationException("Timeout waiting for response");
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("WriteLongValue response: " + response.ToHexString());
            }

            // The first reply byte is cast directly to an error code. On Ok, the bytes after it
            // become the challenge response.
            var statusCode = (AuthGnErrorCodes)response[0];
            return statusCode != AuthGnErrorCodes.Ok ? new ChallengeResult(statusCode) : new ChallengeResult(response.Skip(1).ToArray());
        }

        /// <summary>
        /// Reads the challenge from the security characteristic and sorts its length. An empty read
        /// or 2 to 41 bytes gives InvalidChallenge, a single byte is taken as the device's own
        /// error code, and 42 or more bytes succeed.
        /// </summary>
        private ChallengeResult GetChallenge()
        {
            Logger.Debug("GetChallenge()");
            // A null read is treated as the device being busy, which the caller's retry loop may
            // retry.
            var challenge = GNGattHelpers.GetCharacteristicValueHandleBusyException(() => _securityCharacteristic.ReadValue());
            if (challenge == null)
            {
                return new ChallengeResult(AuthGnErrorCodes.ResourceBusy);
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Challenge: {challenge.ToHexString()} ({challenge.Length} bytes)");
            }

            if (challenge.Length < 2)
            {
                return new ChallengeResult(challenge.Length == 0 ? AuthGnErrorCodes.InvalidChallenge : (AuthGnErrorCodes)challenge[0]);
            }

            if (challenge.Length < 42)
            {
                return new ChallengeResult(AuthGnErrorCodes.InvalidChallenge);
            }

            return new ChallengeResult(challenge);
        }

        /// <summary>
        /// Chooses between fresh HSM keys and token-derived keys; the token path reads
        /// _tokenBaseKey, which the public token overload set.
        /// </summary>
        private AuthKeysResult GetAuthKeysToUse(bool useToken, CredentialMetadata capabilities, byte[] challenge, bool isMicDisabled)
        {
            if (!useToken)
            {
                return GetAuthKeys(capabilities, _credentialToUse.FittingType, challenge, isMicDisabled);
            }
            else
            {
                return GetAuthKeysWithToken(capabilities, _credentialToUse.FittingType, challenge, _tokenBaseKey, isMicDisabled);
            }
        }

        /// <summary>
        /// Asks the HSM for directional keys and counters under the static lock, then builds the
        /// encryptor outside the lock. Encryption key and counter go out, decryption key and
        /// counter come in.
        /// </summary>
        private AuthKeysResult GetAuthKeys(CredentialMetadata capabilities, ushort fittingType, byte[] challenge, bool isMicDisabled)
        {
            Logger.Debug("GetAuthKeys()");

            IFittingAuthKeysResponse response;
            lock (GetFittingAuthKeysLock)
            {
                response = _hardwareSecurityModuleAdapter.GetFittingAuthKeys(capabilities.KeyVersion, capabilities.KeyIndex, fittingType, challenge);
                //Target side check of valid response
                if (!response.IsSuccess)
                {
                    // Returning inside the lock still releases it; every HSM failure maps to
                    // AuthFailedToGetKeys.
                    return new AuthKeysResult(AuthGnErrorCodes.AuthFailedToGetKeys);   
                }
            }

            Logger.Debug($"Auth Keys: {response}");

            // Each value is copied to its own array before it is given to the encryption factory.
            var encryptionKey = response.EncryptionKey.ToArray();
            var encryptionMac = response.EncryptionCounter.ToArray();
            var decryptionKey = response.DecryptionKey.ToArray();
            var decryptionMac = response.DecryptionCounter.ToArray();
            var dataEncryptor = _authEncryptionFactory.CreateEncryptionInstance(encryptionKey, encryptionMac, decryptionKey, decryptionMac, isMicDisabled, _nLogWrapper);

            // Kept so a successful fresh login can hand it out as the token base key for later
            // token logins.
            var tokenBaseKey = response.TokenBaseKey.ToArray();

            return new AuthKeysResult(dataEncryptor, tokenBaseKey);
        }

        /// <summary>
        /// Works like GetAuthKeys but passes the stored token base key. The HSM returns session
        /// keys for both directions plus a session token, which becomes the outgoing payload.
        /// </summary>
        private AuthKeysResult GetAuthKeysWithToken(CredentialMetadata capabilities, ushort fittingType, byte[] challenge, byte[] tokenBaseKey, bool isMicDisabled)
        {
            Logger.Debug("GetAuthKeysWithToken()");

            IFittingAuthFromSessionTokenResponse response;
            lock (GetFittingAuthKeysFromSessionToken)
            {
                response = _hardwareSecurityModuleAdapter.GetFittingAuthKeysFromSessionToken(capabilities.KeyVersion, capabilities.KeyIndex, fittingType, challenge, tokenBaseKey);
                //Target side check of valid response
                if (!response.IsSuccess)
                {
                    return new AuthKeysResult(AuthGnErrorCodes.AuthFailedToGetKeys);
                }
            }
            Logger.Debug("Auth Keys with token: {0}", response);

            var sessionTokenKey = response.SessionTokenKey.ToArray();
            var sessionTokenMac = response.SessionTokenCounter.ToArray();
            var sessionTokenKeyHi = response.HiSessionTokenKey.ToArray();
            var sessionTokenMacHi = response.HiSessionTokenCounter.ToArray();

            var sessionToken = response.SessionToken.ToArray();

            // The PC-side key and counter come first and the HI-side pair second, matching the
            // argument order used in GetAuthKeys.
            return new AuthKeysResult(_authEncryptionFactory.CreateEncryptionInstance(sessionTokenKey, sessionTokenMac, sessionTokenKeyHi, sessionTokenMacHi, isMicDisabled, _nLogWrapper), sessionToken);
        }

        /// <summary>
        /// Returns null on any HSM failure, which the worker maps to AuthFailedToGetCertificate.
        /// Only the HSM call is under the lock.
        /// </summary>
        private byte[] GetCertificate(CredentialMetadata hiCapabilities, ushort fittingType, byte[] challenge)
        {
            Logger.Debug("GetCertificate()");

            IFittingAuthCertificateResponse response;
            lock (GetFittingAuthCertificate)
            {
                response = _hardwareSecurityModuleAdapter.GetFittingAuthCertificate(hiCapabilities.KeyVersion, hiCapabilities.KeyIndex, fittingType, challenge);
            }
            if (!response.IsSuccess)
            {
                return null;
            }

            Logger.Debug("Auth Certificate: {0}", response);
            // Copied, so the byte count written later matches this array.
            return response.EncryptedCertificate.ToArray();
        }

        /// <summary>
        /// Loads credentials from HSM
        /// </summary>
        /// <returns>Success, if loaded successfully; otherwise the error code</returns>
        private AuthGnErrorCodes LoadCredentials()
        {
            Logger.Debug("LoadCredentials()");

            // Only the first successful load is cached. A failure or an empty list leaves
            // _credentials null, so the next Authenticate call asks the HSM again.
            if (_credentials == null)
            {
                SecurityCredentials credentialInfo;
                lock (GetSupportedCredentials)
                {
                    //Try get.
                    credentialInfo = _hardwareSecurityModuleAdapter.GetSupportedCredentials();
                }

                if (!credentialInfo.IsSuccess)
                {
                    // The HSM status is cast straight to an authentication error code and returned
                    // to the caller unchanged.
                    return (AuthGnErrorCodes)credentialInfo.Status;
                }
                if (!credentialInfo.CredentialInfo.Any())
                {
                    return AuthGnErrorCodes.AuthFailedToGetCredentials;
                }

                _credentials = credentialInfo.CredentialInfo.ToArray();
            }

            Logger.Debug($"Credentials loaded: {_credentials.Length}");

            return AuthGnErrorCodes.Ok;
        }

        /// <summary>
        /// Throws AuthenticationException when the service or either security characteristic is
        /// missing. The FIT protocol config characteristic is passed to the capabilities reader
        /// without a check.
        /// </summary>
        private void LoadCharacteristics()
        {
            Logger.Debug("LoadCharacteristics()");
            // Old handles are released first so repeated Authenticate calls do not keep earlier
            // characteristic handles.
            FreeGattResources();

            var serviceInstances = _gattController.DiscoverSpecificService(_serviceUuid, true).ToList();

            if (serviceInstances.Count == 0)
            {
                throw new AuthenticationException($"Service not found ({_serviceUuid})");
            }

            // Only the first discovered instance of the service is used.
            _service = serviceInstances[0];

            _securityCapCharacteristic = _service.Characteristics[AuthConstants.SecurityCapUuid.GetAsNibelungUuid()];
            if (_securityCapCharacteristic == null)
            {
                throw new AuthenticationException("SecurityCap Characteristic not found");
            }

            var fitProtocolConfigCharacteristic = _service.Characteristics[RecognizedUuids.FITProtocolConfig];
            _capabilitiesReader = new CapabilitiesReader(_securityCapCharacteristic, fitProtocolConfigCharacteristic);

            _securityCharacteristic = _service.Characteristics[AuthConstants.SecurityUuid.GetAsNibelungUuid()];
            if (_securityCharacteristic == null)
            {
                throw new AuthenticationException("Security Characteristic not found");
            }
        }

        /// <summary>
        /// Fields are nulled after disposal so a later call sees the handles as gone instead of
        /// using disposed objects.
        /// </summary>
        private void FreeGattResources()
        {
            Logger.Debug("FreeGattResources()");
            _securityCapCharacteristic?.Dispose();
            _securityCharacteristic?.Dispose();
            
            _securityCapCharacteristic = null;
            _securityCharacteristic = null;
            _service = null;
        }

        /// <summary>
        /// Only managed GATT handles are released, and only when called through Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                FreeGattResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Holds either an error status or raw challenge bytes. Result is set only by the
        /// byte-array constructor, so the accessors below are only valid on success.
        /// </summary>
        private class ChallengeResult
        {
            public AuthGnErrorCodes StatusCode { get; }

            public byte[] Result { get; }

            public bool IsSuccess => StatusCode == AuthGnErrorCodes.Ok;

            public ChallengeResult(AuthGnErrorCodes statusCode)
            {
                StatusCode = statusCode;
            }

            public ChallengeResult(byte[] result)
            {
                Result = result ?? throw new ArgumentNullException(nameof(result));
                StatusCode = AuthGnErrorCodes.Ok;
            }

            /// <summary>
            /// The first 20 challenge bytes are taken as the HIID.
            /// </summary>
            public byte[] GetHIID()
            {
                return Result.Take(20).ToArray();
            }

            public Address GetAddress()
            {
                // Uses every byte from offset 36 on, in reverse order; a 42-byte challenge gives 6
                // address bytes.
                return new Address(AddressType.PublicDeviceAddress, Result.Skip(36).Reverse()); // reverse always
            }
        }

        /// <summary>
        /// Carries the encryptor and the token or session token from one HSM call, or just an error
        /// status.
        /// </summary>
        private class AuthKeysResult : IDisposable
        {
            public AuthGnErrorCodes StatusCode { get; }

            /// <summary>
            /// Data transformer that encrypts and decrypts messages between the PC and the target.
            /// </summary>
            public IMessageEncryption DataEncryptor { get; private set; }

            public byte[] TokenBaseKey { get; }

            public bool IsSuccess => StatusCode == AuthGnErrorCodes.Ok;

            public AuthKeysResult(AuthGnErrorCodes statusCode)
            {
                StatusCode = statusCode;
            }

            public AuthKeysResult(IMessageEncryption dataEncryptor, byte[] tokenBaseKey)
            {
                DataEncryptor = dataEncryptor;
                TokenBaseKey = tokenBaseKey;
                StatusCode = AuthGnErrorCodes.Ok;
            }

            /// <summary>
            /// Dispose only drops the reference to the encryptor. The MessageTransformer that
            /// already received it keeps using it.
            /// </summary>
            public void Dispose()
            {
                DataEncryptor = null;
            }
        }
    }
}
