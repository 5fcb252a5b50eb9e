/*
 * Runs a challenge-response handshake with a BLE device's security service. Key material and
 * certificates come from a hardware security module, and the result is an IMessageTransformer for
 * later encrypted traffic. A public Authenticate overload records the service UUID, plus a copied
 * token base key and shared index when a token is given. The private Authenticate then discovers
 * the GATT characteristics, enables notifications, loads credentials and repeats
 * AuthenticateWorker while the status is retryable. The worker reads capabilities and picks a
 * credential, reads a challenge, derives keys and a certificate, writes the packed frame and
 * checks the decrypted reply. Fields set in earlier steps (_credentialsToUse, _tokenBaseKey,
 * _sharedIndex, _capabilitiesReader) are read by later ones, so this order must hold.
 */
using NLog;
using CyveZo.Ratatosk.Communication.Authentication.Extensions;
using CyveZo.Ratatosk.Communication.Authentication.MicMonitor;
using CyveZo.Ratatosk.Communication.Authentication.Security.Credentials;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.Security;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.Ratatosk.Communication.Authentication
{
  /// <summary>
  /// Holds per-run state in fields, so concurrent Authenticate calls on one instance would
  /// overwrite each other's service, characteristics and key state.
  /// </summary>
  public class GeneralAuthenticator : IDisposable
  {
    /// <summary>
    /// Used when the challenge read returns zero bytes; it is above 255, so it cannot be confused
    /// with a status taken from a challenge's first byte.
    /// </summary>
    private const int EmptyChallengeStatusCode = 65348;

    private readonly IHardwareSecurityModuleAdapter _hardwareSecurityModuleAdapter;
    private readonly IBleDevice _bleDevice;
    private readonly OverloadSettings _overloadSettings;
    private readonly AuthEncryptionFactory _authEncryptionFactory;

    /// <summary>
    /// Set by each public Authenticate before LoadCharacteristics, which discovers the service by
    /// this UUID.
    /// </summary>
    private Uuid _serviceUuid;
    private IBleService _service;
    private IBleCharacteristic _securityCapCharacteristic;
    private IBleCharacteristic _securityCharacteristic;

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly NLogWrapper _nLogWrapper;

    /// <summary>
    /// A copy of the caller's token, or, after a successful run without a token, the key from the
    /// security module; the private Authenticate zeroes it in its finally block.
    /// </summary>
    private byte[] _tokenBaseKey;
    /// <summary>
    /// Holds the caller's index with a token, the first decrypted reply byte after a token-less
    /// success, or -1 after a successful token run.
    /// </summary>
    private int _sharedIndex;

    /// <summary>
    /// These locks are static, so calls into the security module are serialized across all
    /// authenticator instances, one lock per operation.
    /// </summary>
    private static readonly object GetFittingAuthKeysLock = new object();
    private static readonly object GetFittingAuthKeysFromSessionToken = new object();
    private static readonly object GetFittingAuthCertificate = new object();
    private static readonly object GetSupportedCredentials = new object();

    /// <summary>
    /// Filled once by LoadCredentials and reused by later runs on this instance; _credentialsToUse
    /// is the entry picked for the current run.
    /// </summary>
    private CredentialMetadata[] _credentials;
    private CredentialMetadata _credentialsToUse;
    private IMessageTransformer _messageTransformer;

    private GeneralCapabilitiesReader _capabilitiesReader;
    /// <summary>
    /// First 20 challenge bytes, stored only after a successful reply check.
    /// </summary>
    private byte[] _hiid;

    public GeneralAuthenticator(IHardwareSecurityModuleAdapter hardwareSecurityModuleAdapter, IBleDevice bleDevice)
      : this(hardwareSecurityModuleAdapter, bleDevice, null)
    {
    }

    public GeneralAuthenticator(IHardwareSecurityModuleAdapter hardwareSecurityModuleAdapter, IBleDevice bleDevice,
      OverloadSettings overloadSettings)
    {
      _hardwareSecurityModuleAdapter = hardwareSecurityModuleAdapter ?? throw new ArgumentNullException(nameof(hardwareSecurityModuleAdapter));
      _bleDevice = bleDevice ?? throw new ArgumentNullException(nameof(bleDevice));
      // A null settings object falls back to defaults, so retry counts, delays and selectors are
      // always readable.
      _overloadSettings = overloadSettings ?? new OverloadSettings();
      _authEncryptionFactory = new AuthEncryptionFactory();
      _nLogWrapper = new NLogWrapper(Logger);
    }

    /// <summary>
    /// Token-less handshake; when storeTokenBaseKey is true, a successful result carries a copy of
    /// the newly issued token base key.
    /// </summary>
    public async Task<AuthenticationResult> Authenticate(Uuid serviceUuid, bool storeTokenBaseKey, bool disableMic, bool enableMicMonitor, bool enableMicTestHook)
    {
      Logger.Debug("Authenticate-NoToken(service: {0}, storeToken: {1}, disableMic: {2}, enableMicMonitor: {3}, enableMicTestHook: {4})",
        serviceUuid, storeTokenBaseKey, disableMic, enableMicMonitor, enableMicTestHook);

      _serviceUuid = serviceUuid;

      var timer = Stopwatch.StartNew();

      var result = await Authenticate(false, storeTokenBaseKey, disableMic, enableMicMonitor, enableMicTestHook)
        .ConfigureAwait(false);

      if (result.IsSuccess)
      {
        Logger.Debug($"Authenticate Without Token - Result: {result.ToString()}\r\nExecution time     : {timer.Elapsed}");
      }
      else
      {
        Logger.Warn($"Authenticate Without Token - Result: {result.ToString()}\r\nExecution time     : {timer.Elapsed}");
      }

      return result;
    }

    public async Task<AuthenticationResult> Authenticate(Uuid serviceUuid, byte[] tokenBaseKey, int sharedIndex, bool disableMic, bool enableMicMonitor, bool enableMicTestHook)
    {
      if (serviceUuid == null) throw new ArgumentNullException(nameof(serviceUuid));
      if (tokenBaseKey is null) throw new ArgumentNullException(nameof(tokenBaseKey));
      // The token is copied before use, so the later zeroing clears only this instance's copy and
      // not the caller's array.
      if (tokenBaseKey.Length != 32)
        throw new ArgumentException("Token must be 32 bytes", nameof(tokenBaseKey));

      if (Logger.IsDebugEnabled)
      {
        Logger.Debug($@"Authenticate-WithToken(service: {serviceUuid}, token: ({tokenBaseKey.Length} bytes), index: {sharedIndex}, " +
          $@"disableMic {disableMic}, enableMicMonitor: {enableMicMonitor}, enableMicTestHook: {enableMicTestHook})");
      }

      _serviceUuid = serviceUuid;
      _tokenBaseKey = tokenBaseKey.ToArray();
      _sharedIndex = sharedIndex;

      var timer = Stopwatch.StartNew();

      var result = await Authenticate(true, false, disableMic, enableMicMonitor, enableMicTestHook)
        .ConfigureAwait(false);

      if (result.IsSuccess)
      {
        Logger.Debug($"Authenticate With Token - Result: {result.ToString()}\r\nExecution time     : {timer.Elapsed}");
      }
      else
      {
        Logger.Warn($"Authenticate With Token - Result: {result.ToString()}\r\nExecution time     : {timer.Elapsed}");
      }

      return result;
    }

    /// <summary>
    /// Shared body of both overloads; the finally block zeroes _tokenBaseKey and disables
    /// notifications on success, failure and exceptions alike.
    /// </summary>
    private async Task<AuthenticationResult> Authenticate(bool useTokenBaseKey, bool storeTokenBaseKey, bool disableMic, bool enableMicMonitor, bool enableMicTestHook)
    {
      Logger.Debug($@"Authenticate(WithToken: {useTokenBaseKey}, StoreToken: {storeTokenBaseKey}, disableMic: {disableMic}, " +
        $@"enableMicMonitor: {enableMicMonitor}, enableMicTestHook: {enableMicTestHook})");

      // Rejects inconsistent MIC flag combinations before any BLE traffic starts.
      AuthenticationHelpers.ValidateMicFlags(disableMic, enableMicMonitor, enableMicTestHook);

      int maxRetryTimes = _overloadSettings.AuthenticationMaxRetry;
      int waitBetweenRetryMs = (int)_overloadSettings.AuthenticationRetryDelay.TotalMilliseconds;

      try
      {
        // Rediscovers the service and characteristics on every run, which also resets the
        // capabilities reader.
        await LoadCharacteristics()
          .ConfigureAwait(false);

        Logger.Debug("EnableNotification");
        await _securityCharacteristic.EnableNotifications()
          .ConfigureAwait(false);

        // Credential errors are returned at once without retrying.
        var authCredentialLoadingResult = LoadCredentials();

        if(authCredentialLoadingResult != AuthGnErrorCodes.Ok)
        {
          return new AuthenticationResult(authCredentialLoadingResult);
        }

        // The budget counts retries, so up to maxRetryTimes + 1 attempts run. With a maximum of 2,
        // attempts one and two log "Retrying 1 / 2" and "2 / 2", and the third retryable failure
        // returns its status.
        var retryCount = maxRetryTimes;

        AuthGnErrorCodes statusCode;
        IMessageTransformer messageTransformer;

        do
        {
          (statusCode, messageTransformer) = await AuthenticateWorker(useTokenBaseKey, storeTokenBaseKey, disableMic, enableMicMonitor, enableMicTestHook)
            .ConfigureAwait(false);
          if (AuthenticationHelpers.IsErrorToRetry(statusCode))
          {
            if (retryCount-- <= 0)
            {
              Logger.Error($"Authentication failed after {maxRetryTimes} tries");
              return new AuthenticationResult(statusCode);
            }
            Logger.Warn($"Authentication failed with status code '{statusCode}'. Retrying {maxRetryTimes - retryCount} / {maxRetryTimes}...");
            // Blocks the calling thread for the configured delay before the next attempt.
            Thread.Sleep(waitBetweenRetryMs);
          }
        } while (AuthenticationHelpers.IsErrorToRetry(statusCode));

        Logger.Debug($"Authentication status: {statusCode}");

        // Copies the key before the finally block zeroes _tokenBaseKey, so the returned result
        // keeps usable bytes. An empty array is used when storing was not requested or no key
        // exists.
        var tokenBaseKey = storeTokenBaseKey && _tokenBaseKey != null ? _tokenBaseKey.ToArray() : Array.Empty<byte>();

        var authenticationResult = new AuthenticationResult(statusCode, messageTransformer, tokenBaseKey, _sharedIndex,
          AuthenticationHelpers.DetermineRetryGetNewKey(statusCode), AuthenticationHelpers.DetermineRetryBootOrUseToken(statusCode), _hiid, _credentialsToUse);

        Logger.Debug($"Authentication result:\n{authenticationResult}");

        return authenticationResult;
      }
      catch (Exception ex)
      {
        Logger.Debug("Authentication exception: " + ex.Message);
        Logger.Error(ex, "Authentication exception");

        throw;
      }
      finally
      {
        // clear token base key from memory
        if (_tokenBaseKey != null)
        {
          Array.Clear(_tokenBaseKey, 0, _tokenBaseKey.Length);
        }

        // disable notifications
        if (_securityCharacteristic != null)
        {
          // Reached only when characteristic discovery got as far as the security characteristic,
          // since LoadCharacteristics clears the old one first.
          await _securityCharacteristic.DisableNotifications()
            .ConfigureAwait(false);
        }
      }
    }

    /// <summary>
    /// One handshake attempt. It returns a status and, only on success, the message transformer;
    /// every early failure returns a null transformer.
    /// </summary>
    private async Task<(AuthGnErrorCodes, IMessageTransformer)> AuthenticateWorker(bool useToken, bool storeCommonSecret, bool disableMic, bool enableMicMonitor, bool enableMicTestHook)
    {
      Logger.Debug("Authenticate worker...");

      var hiCapabilitiesList = await _capabilitiesReader.ReadCapabilities()
        .ConfigureAwait(false);

      if (disableMic)
      {
        // With disableMic, the capability list is first narrowed to No-MIC options before usable
        // entries are chosen.
        hiCapabilitiesList = AuthenticationHelpers.GetCapabilitiesForNoMic(hiCapabilitiesList);
      }
      var usableCapabilities = AuthenticationHelpers.GetUseableCapabilities(hiCapabilitiesList);

      if (!usableCapabilities.Any())
      {
        Logger.Warn("Unable to find usable capabilities!");

        // The error code depends on why no capability was usable, as decided from the unfiltered
        // list.
        var error = AuthenticationHelpers.GetErrorCodeForNoUseableCapabilities(hiCapabilitiesList);

        return (error, null);
      }

      // A selector from the settings takes precedence over the default one.
      var credentialSelector = _overloadSettings.CredentialsSelector ?? new CredentialsSelector();

      var credentialsMatch = AuthenticationHelpers.GetMatchingCredential(credentialSelector, usableCapabilities, _credentials, Logger);

      if (credentialsMatch == null)
      {
        return (AuthGnErrorCodes.NoMatchingCertificate, null);
      }

      var hiCapabilities = credentialsMatch.HiCapabilities;

      // Optional MIC becomes No-MIC here, so key derivation, the transformer and the connection
      // type below all use No-MIC.
      if (disableMic && hiCapabilities.MicMode == MicModeType.Optional)
      {
        Logger.Debug("Turning Optional-MIC into No-MIC since disableMic is set");

        hiCapabilities.MicMode = MicModeType.NoMic;
      }

      bool isMicDisabled = (hiCapabilities.MicMode == MicModeType.NoMic);

      // Must be set before key and certificate requests, which read its FittingType.
      _credentialsToUse = credentialsMatch.NlwCredentials;

      var challengeResult = await GetChallenge()
        .ConfigureAwait(false);

      if (!challengeResult.IsSuccess)
      {
        return (challengeResult.StatusCode, null);
      }

      // Disposing only nulls the result's encryptor reference; the transformer created below keeps
      // its own reference.
      using (var authKeysResult = GetAuthKeysToUse(useToken, hiCapabilities, challengeResult.Result, isMicDisabled))
      {
        if (!authKeysResult.IsSuccess)
        {
          return (authKeysResult.StatusCode, null);
        }

        var authCertificate = GetCertificate(credentialsMatch.HiCapabilities, _credentialsToUse.FittingType, challengeResult.Result);

        if (authCertificate == null)
        {
          return (AuthGnErrorCodes.AuthFailedToGetCertificate, null);
        }

        // The monitor runs whenever the chosen capabilities use a MIC.
        enableMicMonitor = hiCapabilities.MicMode != MicModeType.NoMic;

        var micMonitor = await CreateStartMicMonitor(enableMicMonitor, enableMicTestHook)
          .ConfigureAwait(false);

        // The transformer needs the monitor and the monitor needs the transformer, so the link is
        // completed after construction.
        _messageTransformer = new MessageTransformer(authKeysResult.DataEncryptor, isMicDisabled, micMonitor);
        if (micMonitor != null)
        {
          micMonitor.MessageTransformer = _messageTransformer;
        }

        var connectionType = AuthenticationHelpers.GetConnectionType(useToken, isMicDisabled);
        Logger.Debug($@"ConnectionType: {connectionType}");

        byte[] payload;
        // Token connections send the session token from key derivation; the others send the fixed
        // greeting.
        if (connectionType == ConnectionType.WithTokenNoMic || connectionType == ConnectionType.WithTokenWithMic)
        {
          payload = _messageTransformer.TransformOutgoingMessage(authKeysResult.TokenBaseKey);
        }
        else
        {
          var plainTextMessage = Encoding.ASCII.GetBytes("\0JALLERIX says hi ");
          // The greeting's leading zero byte is replaced by a flag, 1 when the device should store
          // the common secret and 0 otherwise.
          plainTextMessage[0] = storeCommonSecret ? (byte) 1 : (byte) 0;
          payload = _messageTransformer.TransformOutgoingMessage(plainTextMessage);
        }

        if (Logger.IsDebugEnabled)
        {
          Logger.Debug($"IsEncrypted payload: {payload.ToHexString()}");
        }

        // If delaying challenge is set - wait here for a while
        if (_overloadSettings.UseDelayChallenge)
        {
          Logger.Debug($"Challenge delay from settings: {_overloadSettings.DelayChallenge}");

          await Task.Delay(_overloadSettings.DelayChallenge)
            .ConfigureAwait(false);

          Logger.Debug("After Challenge delay");
        }

        // -1 selects the frame format without a shared index byte in WriteCertificateAndChallenge.
        var sharedIndex = useToken ? _sharedIndex : -1;
        var keyIndex = (hiCapabilities.KeyIndex);

        var response = await WriteCertificateAndChallenge(keyIndex, (byte)connectionType, payload, authCertificate, sharedIndex)
          .ConfigureAwait(false);

        if (!response.IsSuccess)
        {
          return (response.StatusCode, null);
        }

        var state = _messageTransformer.TransformIncomingMessage(response.Result);

        // The first decrypted byte is skipped and the rest must equal the expected greeting; after
        // a token-less success that byte is the shared index.
        var decryptedString = Encoding.Default.GetString(state.Skip(1).ToArray());

        var authStateOk = decryptedString == "HI says hi";

        if (!authStateOk && Logger.IsDebugEnabled)
        {
          var plainTextInformation = decryptedString;
          var sharedIndexInformation = _sharedIndex;
          var encryptedState = StringExtentions.ToHexString(response.Result);

          Logger.Debug($"Failed Decrypted response: '{plainTextInformation}', sharedIndex : {sharedIndexInformation} ({encryptedState})");
        }

        if (authStateOk)
        {
          _hiid = challengeResult.GetHIID();
          if (!useToken)
          {
            // Stores the device-assigned index and the new token key, which the private
            // Authenticate copies into the result when storing is requested.
            _sharedIndex = state[0]; // Peek the first byte, which is the index
            _tokenBaseKey = authKeysResult.TokenBaseKey;
          }
          else
          {
            _sharedIndex = -1;
          }
        }

        // Success is reported as code 0, anything else as GenericFailure, along with the
        // transformer in both cases.
        return ((AuthGnErrorCodes)(authStateOk ? 0 : AuthGnErrorCodes.GenericFailure), _messageTransformer);
      }
    }

    /// <summary>
    /// Returns null when no monitor is wanted; otherwise the monitor is already started when
    /// returned.
    /// </summary>
    private async Task<MicMonitor.GeneralMicMonitor> CreateStartMicMonitor(bool enableMicMonitor, bool enableMicTestHook)
    {
      if (enableMicMonitor)
      {
        Logger.Debug($"Starting MIC monitor (enableMicTestHook: {enableMicTestHook})");

        var monitor = new MicMonitor.GeneralMicMonitor(_bleDevice, enableMicTestHook);

        await monitor.StartMonitor()
          .ConfigureAwait(false);

        return monitor;
      }

      return null;
    }

    private async Task<ChallengeResult> WriteCertificateAndChallenge(ushort keyIndex, byte connectionType, byte[] payload, byte[] authCertificate, int sharedIndex)
    {
      // Fails when FreeGattResources has cleared the characteristic, for example after Dispose.
      var characteristic = _securityCharacteristic ?? throw new ObjectDisposedException("Authenticator has been disposed");

      Logger.Debug($"WriteCertificateAndChallenge(characteristic: {characteristic.Uuid}, keyIndex: {keyIndex}, connectionType: {connectionType}, sharedIndex: {sharedIndex})");

      byte[] serializedData;
      // Both frames pack key index, fitting type, certificate length and certificate, then the
      // connection type; the token frame adds the shared index before the payload.
      if (sharedIndex == -1)
      {
        serializedData = StructPack.Pack("HHHbBb", keyIndex, _credentialsToUse.FittingType, authCertificate.Length, authCertificate, connectionType, payload);
      }
      else
      {
        serializedData = StructPack.Pack("HHHbBBb", keyIndex, _credentialsToUse.FittingType, authCertificate.Length, authCertificate, connectionType, sharedIndex, payload);
      }

      if (Logger.IsDebugEnabled)
      {
        Logger.Debug("WriteLongValue: " + serializedData.ToHexString());
      }

      Logger.Debug($"Waiting for Notification (characteristic={characteristic.Uuid})");

      // Writes the frame and waits up to 10 seconds for the notification reply.
      var result = await characteristic.WriteAndWaitForNotification(TimeSpan.FromSeconds(10), serializedData)
        .ConfigureAwait(false);

      // A null or empty reply is treated as a timeout and thrown, not returned as a status.
      if (result == null)
        throw new AuthenticationException("Timeout waiting for response");

      var resultArray = result.ToArray();

      if (resultArray.Length == 0)
        throw new AuthenticationException("Timeout waiting for response");

      if (Logger.IsDebugEnabled)
      {
        Logger.Debug("WriteLongValue result: " + resultArray.ToHexString());
      }

      // The first reply byte is the status; on Ok the remaining bytes are the encrypted reply.
      var challengeResultStatusCode = (AuthGnErrorCodes)resultArray[0];

      if (challengeResultStatusCode != AuthGnErrorCodes.Ok)
      {
        return new ChallengeResult(challengeResultStatusCode);
      }

      return new ChallengeResult(resultArray.Skip(1).ToArray());
    }

    private async Task<ChallengeResult> GetChallenge()
    {
      Logger.Debug("GetChallenge()");

      // A null value from this helper is reported as ResourceBusy, which the caller may treat as
      // retryable.
      var challenge = await GNGattHelpers.GetCharacteristicValueHandleBusyExceptionAsync<byte[]>(async () =>
      {
        return await _securityCharacteristic.Read()
          .ConfigureAwait(false);
      }).ConfigureAwait(false);

      if (challenge == null)
      {
        return new ChallengeResult(AuthGnErrorCodes.ResourceBusy);
      }

      if (Logger.IsDebugEnabled)
      {
        Logger.Debug($"Challenge: {challenge.ToHexString()} ({challenge.Length} bytes)");
      }

      // Short reads carry a status. Zero bytes map to EmptyChallengeStatusCode, and a single byte
      // such as 0x05 becomes status 5.
      if (challenge.Length < 2)
      {
        var statusCode = challenge.Length == 0 ? EmptyChallengeStatusCode : challenge[0];
        return new ChallengeResult((AuthGnErrorCodes)statusCode);
      }

      // Reads of 2 to 41 bytes are rejected; 42 or more are passed on whole, including the bytes
      // GetHIID takes.
      if (challenge.Length < 42)
      {
        return new ChallengeResult(AuthGnErrorCodes.InvalidChallenge);
      }

      return new ChallengeResult(challenge);
    }

    /// <summary>
    /// Either a failure status with a null Result or Ok with non-null bytes; GetHIID is only valid
    /// in the Ok case.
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
      /// Gets a copy of the first 20 bytes (as returned from HI), the HIID
      /// </summary>
      public byte[] GetHIID()
      {
        return Result.Take(20).ToArray();
      }
    }

    /// <summary>
    /// Token runs derive session keys from the stored token base key; other runs derive fresh keys
    /// from the challenge.
    /// </summary>
    private AuthKeysResult GetAuthKeysToUse(bool useToken, CapabilitiesResult capabilities, byte[] challenge, bool isMicDisabled)
    {
      return useToken ? GetAuthKeysWithToken(capabilities, _credentialsToUse.FittingType, challenge, _tokenBaseKey, isMicDisabled) : GetAuthKeys(capabilities, _credentialsToUse.FittingType, challenge, isMicDisabled);
    }

    private AuthKeysResult GetAuthKeys(CapabilitiesResult capabilities, ushort fittingType, byte[] challenge, bool isMicDisabled)
    {
      Logger.Debug("GetAuthKeys()");

      IFittingAuthKeysResponse fittingKeys;

      // Returning inside the lock still releases it; the key arrays are copied only after a
      // successful response.
      lock (GetFittingAuthKeysLock)
      {
        fittingKeys = _hardwareSecurityModuleAdapter.GetFittingAuthKeys(capabilities.KeyVersion, capabilities.KeyIndex, fittingType, challenge);

        if (!fittingKeys.IsSuccess)
        {
          return new AuthKeysResult(AuthGnErrorCodes.AuthFailedToGetKeys);
        }
      }

      Logger.Debug($"Auth Keys: {fittingKeys}");

      // Encryption and decryption keys with their counters build the cipher; the token base key is
      // kept for the payload or for storing.
      var encryptionKey = fittingKeys.EncryptionKey.ToArray();
      var encryptionCounter = fittingKeys.EncryptionCounter.ToArray();
      var decryptionKey = fittingKeys.DecryptionKey.ToArray();
      var decryptionCounter = fittingKeys.DecryptionCounter.ToArray();
      var tokenBaseKey = fittingKeys.TokenBaseKey.ToArray();

      var decryptor = _authEncryptionFactory.CreateEncryptionInstance(encryptionKey, encryptionCounter, decryptionKey, decryptionCounter, isMicDisabled, _nLogWrapper);

      return new AuthKeysResult(decryptor, tokenBaseKey);
    }

    private AuthKeysResult GetAuthKeysWithToken(CapabilitiesResult capabilities, ushort fittingType, byte[] challenge, byte[] tokenBaseKey, bool isMicDisabled)
    {
      Logger.Debug("GetAuthKeysWithToken()");

      IFittingAuthFromSessionTokenResponse fittingKeys;

      // In token mode, the session token, not a base key, becomes the AuthKeysResult's
      // TokenBaseKey and is encrypted into the payload.
      lock (GetFittingAuthKeysFromSessionToken)
      {
        fittingKeys = _hardwareSecurityModuleAdapter.GetFittingAuthKeysFromSessionToken(capabilities.KeyVersion, capabilities.KeyIndex, fittingType, challenge, tokenBaseKey);

        if (!fittingKeys.IsSuccess)
        {
          return new AuthKeysResult(AuthGnErrorCodes.AuthFailedToGetKeys);
        }
      }

      Logger.Debug($"Auth Keys with token: {fittingKeys}");

      var sessionTokenKey = fittingKeys.SessionTokenKey.ToArray();
      var sessionTokenCounter = fittingKeys.SessionTokenCounter.ToArray();
      var hiSessionTokenKey = fittingKeys.HiSessionTokenKey.ToArray();
      var hiSessionTokenCounter = fittingKeys.HiSessionTokenCounter.ToArray();
      var sessionToken = fittingKeys.SessionToken.ToArray();

      return new AuthKeysResult(_authEncryptionFactory.CreateEncryptionInstance(sessionTokenKey, sessionTokenCounter, hiSessionTokenKey, hiSessionTokenCounter, isMicDisabled, _nLogWrapper), sessionToken);
    }

    /// <summary>
    /// Returns null on failure, which AuthenticateWorker maps to AuthFailedToGetCertificate.
    /// </summary>
    private byte[] GetCertificate(CapabilitiesResult hiCapabilities, ushort fittingType, byte[] challenge)
    {
      Logger.Debug("GetCertificate()");

      IFittingAuthCertificateResponse fittingCertificate;

      lock (GetFittingAuthCertificate)
      {
        fittingCertificate = _hardwareSecurityModuleAdapter.GetFittingAuthCertificate(hiCapabilities.KeyVersion, hiCapabilities.KeyIndex, fittingType, challenge);
      }

      if (!fittingCertificate.IsSuccess)
      {
        return null;
      }

      Logger.Debug($"Auth Certificate: {fittingCertificate}");

      return fittingCertificate.EncryptedCertificate.ToArray();
    }

    private AuthGnErrorCodes LoadCredentials()
    {
      Logger.Debug("LoadCredentials()");

      // Loads only once per instance; a failed or empty load leaves the cache null, so the next
      // run asks again.
      if (_credentials == null)
      {
        SecurityCredentials supportedCredentials;

        lock (GetSupportedCredentials)
        {
          var attempt = 0;

          while (true)
          {
            try
            {
              supportedCredentials = _hardwareSecurityModuleAdapter.GetSupportedCredentials();

              break;
            }
            catch (Exception ex)
            {
              Logger.Error(ex, "Error calling JalvivikGetSupportedCredentials");

              // Exceptions are retried with 500 ms sleeps. Attempt values 0 to 3 pass and the
              // fifth failure rethrows, so there are at most five calls and four sleeps.
              if (attempt++ > 3)
              {
                throw;
              }

              var delay = TimeSpan.FromMilliseconds(500);

              Logger.Debug($"Retry JalvivikGetSupportedCredentials, attempt={attempt}, sleeping={delay.TotalMilliseconds} ms");

              Thread.Sleep(delay);
            }
          }
        }

        // A non-success status from the module is passed back cast to an authentication error
        // code.
        if (!supportedCredentials.IsSuccess)
        {
          return (AuthGnErrorCodes)supportedCredentials.Status;
        }

        if (!supportedCredentials.CredentialInfo.Any())
        {
          return AuthGnErrorCodes.AuthFailedToGetCredentials;
        }

        _credentials = supportedCredentials.CredentialInfo.ToArray();
      }

      Logger.Debug("Credentials loaded: {0}", _credentials.Length);

      return AuthGnErrorCodes.Ok;
    }

    /// <summary>
    /// Throws AuthenticationException when the service, SecurityCap or Security characteristic is
    /// missing; the FIT protocol config characteristic is optional.
    /// </summary>
    private async Task LoadCharacteristics()
    {
      Logger.Debug($"LoadCharacteristics()");

      var securityCapUuid = AuthConstants.SecurityCapUuid;
      var securityUuid = AuthConstants.SecurityUuid;
      var fitProtocolConfigUuid = AuthConstants.FITProtocolConfigUuid;

      // Clearing first means that after a failed discovery, the finally block never touches a
      // characteristic left over from an earlier run.
      FreeGattResources();

      // Service ==================================================
      var services = (await _bleDevice.DiscoverServices(_serviceUuid).ConfigureAwait(false)).ToArray();

      if (!services.Any())
      {
        throw new AuthenticationException($"Service not found ({_serviceUuid})");
      }

      // Throws when the list is non-empty but no entry has the exact UUID.
      _service = services.First(s => s.Uuid == _serviceUuid);

      // SecurityCap characteristic ===============================
      var characteristics = (await _service.DiscoverCharacteristics(securityCapUuid).ConfigureAwait(false)).ToArray();

      if (!characteristics.Any())
      {
        throw new AuthenticationException($"SecurityCap Characteristic not found");
      }

      _securityCapCharacteristic = characteristics.First();

      // Read FITProtocolConfig, if present used to determine Mic/No-Mic
      var fitProtocolConfigCharacteristic = (await _service.DiscoverCharacteristics(fitProtocolConfigUuid).ConfigureAwait(false))
        .ToArray().FirstOrDefault();

      // The config characteristic may be null here, and the reader is then created without it.
      _capabilitiesReader = new GeneralCapabilitiesReader(_securityCapCharacteristic, fitProtocolConfigCharacteristic);

      // Security characteristic ================================
      characteristics = (await _service.DiscoverCharacteristics(securityUuid).ConfigureAwait(false)).ToArray();

      // Must be set last; GetChallenge and WriteCertificateAndChallenge read from and write to
      // this characteristic.
      if (!characteristics.Any())
      {
        throw new AuthenticationException($"Security characteristic not found");
      }

      _securityCharacteristic = characteristics.First();
    }

    /// <summary>
    /// Only drops references; notifications are switched off by the Authenticate finally block, not
    /// here.
    /// </summary>
    private void FreeGattResources()
    {
      Logger.Debug($"FreeGattResources()");

      _securityCapCharacteristic = null;
      _securityCharacteristic = null;
      _service = null;
    }

    /// <summary>
    /// Dropping the GATT references makes any later WriteCertificateAndChallenge throw
    /// ObjectDisposedException.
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
      // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
      Dispose(disposing: true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Carries either a failure status or the cipher plus key bytes for one worker attempt.
    /// </summary>
    private class AuthKeysResult : IDisposable
    {
      public AuthGnErrorCodes StatusCode { get; }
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
      /// Clears only the encryptor reference; TokenBaseKey bytes are not zeroed here.
      /// </summary>
      public void Dispose()
      {
        DataEncryptor = null;
      }
    }
  }
}
