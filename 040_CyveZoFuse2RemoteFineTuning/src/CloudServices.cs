/*
 * Holds the cloud service facades passed to the constructor and resolves the country-specific
 * endpoint set that the client reads its URLs from. GetIXDETOREndpoints is the entry point. It
 * asks AreValidIXDETOREndpointsAvailable whether endpoints in memory or in the encrypted cache
 * file can be reused; if not, it fetches them through CloudAgent and writes them back with
 * SerializeIXDETOREndpoints, then sets CloudAgent's base URI. CountrySpecificEndpoints is the
 * shared state, and the URL properties are derived from it on every read. One semaphore serializes
 * reads and writes of the cache file, and DeleteCachedIXDETOREndpointsFile takes no lock itself
 * but is called here with that semaphore already held.
 */
using System.Net;

namespace CyveZo.Fuse2.RemoteFineTuning;

using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DRANOZA.Steganography.Common;
using DRANOZA.Steganography.Extensions;
using DRANOZA.Steganography.Interfaces;
using Microsoft.Extensions.Configuration;
using CyveZo.Fuse2.RemoteFineTuning.Support;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.CloudAgentDesktop;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Encryption.Extensions;
using CyveZo.XPlatform.HardwareExtensions;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.Logging.Interfaces;

public sealed partial class CloudServices : ICloudServices, IDisposable
{
    public IADLServices ADLServices { get; }
    public IAuthenticationServices AuthenticationServices { get; }
    public IRemoteFineTuningServices RemoteFineTuningServices { get; }
    public IRemoteServiceRequestServices RemoteServiceRequestServices { get; }
         public IRemoteFirmwareUpdateServices RemoteFirmwareUpdateServices { get; }
    public IPatientConsentServices PatientConsentServices { get; }
    
             /// <summary>
             /// Set either by the network fetch in GetIXDETOREndpoints or by loading the cache
             /// file. It is null until one of them succeeds, and it is reset to null when the cache
             /// can't be decrypted or parsed.
             /// </summary>
             public IXDETOREndpoints CountrySpecificEndpoints { get; private set; }

    /// <summary>
    /// Finds the endpoint whose EndpointName equals the constant, ignoring case. Returns null when
    /// no endpoints are loaded or none matches; the two properties below work the same way with
    /// their own names.
    /// </summary>
    public ServiceEndpoint IXDETORServicesEndpoint => CountrySpecificEndpoints?.ServiceEndpoints
                                                       ?.FirstOrDefault(a => a.EndpointName.Equals(IXDETOR_SERVICES,
                                                                             StringComparison.OrdinalIgnoreCase));

    public ServiceEndpoint IXDETORPortalEndpoint => CountrySpecificEndpoints?.ServiceEndpoints
                                                     ?.FirstOrDefault(a => a.EndpointName.Equals(IXDETOR_PORTAL,
                                                                           StringComparison.OrdinalIgnoreCase));

    public ServiceEndpoint IXDETORDataAnonymizationEndpoint => CountrySpecificEndpoints?.ServiceEndpoints
                                                                ?.FirstOrDefault(a => a.EndpointName.Equals(IXDETOR_DATAAPI,
                                                                                     StringComparison.OrdinalIgnoreCase));


    /// <summary>
    /// Falls back to an empty string rather than null when the endpoint is absent, so callers can
    /// concatenate without a null check.
    /// </summary>
    public string IXDETORServicesURL => IXDETORServicesEndpoint == null ? string.Empty : IXDETORServicesEndpoint.EndpointUrl;

    public string IXDETORPortalURL => IXDETORPortalEndpoint == null ? string.Empty : IXDETORPortalEndpoint.EndpointUrl;
    
    public string IXDETORDataAnonymizationURL => IXDETORDataAnonymizationEndpoint == null ? string.Empty : IXDETORDataAnonymizationEndpoint.EndpointUrl;

    /// <summary>
    /// The relative path is appended with no separator, so the portal URL must already end in a
    /// slash for the result to form a proper path.
    /// </summary>
    public string ForgotUserNameUrl => IXDETORPortalURL == null ? string.Empty : IXDETORPortalURL + FORGOT_USERNAME;

    public string ForgotPasswordUrl => IXDETORPortalURL == null ? string.Empty : IXDETORPortalURL + FORGOT_PASSWORD;
    
    /// <summary>
    /// Names compared against ServiceEndpoint.EndpointName by the three endpoint properties above.
    /// </summary>
    private const string IXDETOR_SERVICES = "urn:ixdetor:services";
    private const string IXDETOR_PORTAL = "urn:ixdetor:portal";
    private const string IXDETOR_DATAAPI = "urn:jallerix:dataapi";
    private const string FORGOT_USERNAME = "user/forgotusername/";
    private const string FORGOT_PASSWORD = "user/forgotpassword/";
    /// <summary>
    /// Subfolder of the roaming ApplicationData folder that holds the endpoint cache file.
    /// </summary>
    private const string GN_DIR = "GN";

    private readonly CloudUri _CloudUri;
    private readonly ISteganographyService _SteganographyService;
    
    /// <summary>
    /// Has one slot. AreValidIXDETOREndpointsAvailable and SerializeIXDETOREndpoints each hold it
    /// for the whole read or write of the cache file, so within this instance a load never overlaps
    /// a write.
    /// </summary>
    private readonly SemaphoreSlim _IxdetorFileSemaphore;

    public CloudServices(
        IAuthenticationServices authenticationServices, 
        IRemoteFineTuningServices remoteFineTuningServices,
        IRemoteServiceRequestServices remoteServiceRequestServices,
        IRemoteFirmwareUpdateServices remoteFirmwareUpdateServices,
        IADLServices adlServices,
        IPatientConsentServices patientConsentServices,
        ISteganographyService steganographyService,
        IConfiguration configuration,
        ILogger logger
        ) 
    {
        // There were issues with teams communicated with external partners using Auto TLS support
        // This will explicitly force TLS 1.2 protocol when using HTTPS in .NET framework 4.5 and above
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

        AuthenticationServices = authenticationServices;
        RemoteFineTuningServices = remoteFineTuningServices;
        RemoteServiceRequestServices = remoteServiceRequestServices;
        RemoteFirmwareUpdateServices = remoteFirmwareUpdateServices;
        ADLServices = adlServices;
        PatientConsentServices = patientConsentServices;
        _SteganographyService = steganographyService;
        _CloudUri = new CloudUri(_SteganographyService, configuration, logger);
        _IxdetorFileSemaphore = new SemaphoreSlim(1, 1);
    }
    
    /// <summary>
    /// Reuses endpoints when AreValidIXDETOREndpointsAvailable reports them valid; otherwise fetches
    /// them for the region and writes the cache. It then points CloudAgent at the services URL. On
    /// any failure it retries once with "US", and the retry's result is what gets returned.
    /// </summary>
    public async Task<bool> GetIXDETOREndpoints(string environment = null, string countryCode = null)
    {
        // Starts true and is cleared by either catch, so any exception during discovery or while
        // setting the base URI counts as failure.
        var isSuccess = true;
        try
        {
            var areValidIXDETOREndpointsAvailable = await AreValidIXDETOREndpointsAvailable(environment, countryCode);
            if (areValidIXDETOREndpointsAvailable == false)
            {
                var ixdetorCountryCode = countryCode;
                // Base URI, API version and environment name come from _CloudUri as SecureStrings
                // and are turned into plain strings for the CloudAgent call.
                var baseUri = (await GetUri(CloudServicesUris.BaseUri, environment)).ToUnsecureString();
                var apiVersion = (await GetUri(CloudServicesUris.ApiVersion, environment)).ToUnsecureString();
                var environmentName = (await GetUri(CloudServicesUris.Environment, environment)).ToUnsecureString();
                CountrySpecificEndpoints = await CloudAgent.GetRegionSpecificURIAsync(ixdetorCountryCode, baseUri, apiVersion, environmentName).ConfigureAwait(false);
                // SerializeIXDETOREndpoints catches and logs its own errors, so a failed cache write
                // does not fail endpoint discovery.
                await SerializeIXDETOREndpoints();
            }

            CyveZoLogger.Instance.Log("Cloud::SetBaseURI with Country Code " + countryCode + " and using Keys for " + IXDETORServicesEndpoint?.SubscriptionKeyId, Category.Debug);
            // The second argument is resolved from the subscription key id of the services
            // endpoint, so the base URI and its keys come from the same endpoint set.
            CloudAgent.SetBaseURI(IXDETORServicesURL, (await GetUri(_CloudUri.GetRegionalUri(IXDETORServicesEndpoint?.SubscriptionKeyId), environment)));
        }
        catch (ServiceException svcEx)
        {
            svcEx.LogException();
            isSuccess = false;
        }
        catch (Exception ex)
        {
            CyveZoLogger.Instance.LogException(ex);
            isSuccess = false;
        }

        // If we got error to set out the URL regionaly we falling back to US.
        if (isSuccess == false)
        {
            // A failed call with "US" does not retry, so the recursion goes at most one level
            // deep. Example: "DE" fails and the call repeats with "US". Because countryCode is now
            // "US", in-memory endpoints whose CountryCode is "DE" fail the country check and are
            // fetched again.
            if (countryCode == null ||  countryCode.Equals("US", StringComparison.OrdinalIgnoreCase) == false)
            {
                isSuccess = await GetIXDETOREndpoints(environment,"US");
                // Logged after the retry has finished, whatever its outcome.
                CyveZoLogger.Instance.Log("Cloud::Endpoint failed. Setting County Code to US", Category.Debug);
            }
        }

        return isSuccess;
    }

    public Task<SecureString> GetUri(CloudServicesUris uri, string environment = null)
    {
        return _CloudUri.GetUri(uri, environment);
    }
    
    /// <summary>
    /// Null-conditional calls tolerate services injected as null. _CloudUri and the semaphore are
    /// created in the constructor, so they are not null here.
    /// </summary>
    public void Dispose()
    {
        _CloudUri.Dispose();
        this.ADLServices?.Dispose();
        this.AuthenticationServices?.Dispose();
        this.RemoteFineTuningServices?.Dispose();
        this.RemoteServiceRequestServices?.Dispose();
        this.RemoteFirmwareUpdateServices?.Dispose();
        CloudAgent.Dispose();
        _IxdetorFileSemaphore.Dispose();
    }

    /// <summary>
    /// Returns the full cache file path and creates the GN folder first if needed. Returns null on
    /// any failure, which AreValidIXDETOREndpointsAvailable treats as no cache.
    /// </summary>
    private string GetCachedIXDETOREndpointsPath()
    {
        try
        {
            // A null directory path makes CreateDirectory throw ArgumentNullException, which the
            // catch turns into a null result.
            var cachedPath = GetCachedIXDETOREndpointsDirPath();
            if (!Directory.Exists(cachedPath))
            {
                Directory.CreateDirectory(cachedPath);
                // Checked again so that a folder which still doesn't exist yields null instead of
                // a path whose write would fail later.
                if (!Directory.Exists(cachedPath))
                {
                    CyveZoLogger.Instance.Log($"CreateDirectory '{cachedPath}' failed", Category.Error);
                    return null;
                }
            }

            // For example, ApplicationData\GN\IXDETOREndpoints_v2.jalvivik.
            return Path.Combine(cachedPath, $"{nameof(IXDETOREndpoints)}_v2.jalvivik");
        }
        catch (Exception)
        {
            CyveZoLogger.Instance.Log("GetCachedIXDETOREndpointsPath failed", Category.Error);
            return null;
        }
    }

    private string GetCachedIXDETOREndpointsDirPath()
    {
        try
        {
            var cloudCachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), GN_DIR);
            return cloudCachePath;
        }
        catch (Exception)
        {
            CyveZoLogger.Instance.Log("GetCachedIXDETOREndpointsDirPath failed", Category.Error);
            return null;
        }
    }

    /// <summary>
    /// A missing file or a null path does nothing, since File.Exists returns false for both.
    /// </summary>
    private async Task DeleteCachedIXDETOREndpointsFile(string path)
    {
        const int maxRetries = 5;
        const int delayMilliseconds = 250;

        // Makes up to five attempts, with a 250 ms pause after each IOException, including the
        // last. A file that stays locked therefore costs about 1.25 s and is then left in place
        // without any error reaching the caller.
        for (var attempt = 1; attempt <= maxRetries; attempt++)
        {
            try
            {
                if (File.Exists(path))
                {
                    // Check for locks before deletion
                    using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None)) { }
                    File.Delete(path);
                }
                // Reached after a successful delete or when the file is already gone; either case
                // ends the loop.
                break;
            }
            catch (IOException ex)
            {
                CyveZoLogger.Instance.Log($"File '{path}' is in use. Retry {attempt} of {maxRetries}. {ex.Message}", Category.Warn);
                await Task.Delay(delayMilliseconds);
            }
            catch (Exception ex)
            {
                // Any error that isn't an IOException, such as missing permission, is logged once
                // and not retried.
                CyveZoLogger.Instance.LogException(ex);
                break;
            }
        }
    }

    /// <summary>
    /// True when the endpoints in memory, or else those in the cache file that
    /// SerializeIXDETOREndpoints writes, are still valid for this country and environment. A cache
    /// that can't be read is deleted and counts as not valid.
    /// </summary>
    private async Task<bool> AreValidIXDETOREndpointsAvailable(string environment, string countryCode)
    {
        // The cache file is read only when nothing is loaded in memory; endpoints already loaded
        // go straight to the validity checks.
        if (CountrySpecificEndpoints == null)
        {
            var endpointsPath = GetCachedIXDETOREndpointsPath();
            if (endpointsPath == null || !File.Exists(endpointsPath))
            {
                return false;
            }

            // Declared outside the try so the finally block can zero them whatever happens.
            byte[] password = null;
            byte[] salt = null;
            // Held across the read, decrypt and deserialize steps, and across the delete in the
            // catch, so SerializeIXDETOREndpoints can't replace the file mid-read.
            await _IxdetorFileSemaphore.WaitAsync();
            try
            {
                var encryptedBytes = await File.ReadAllBytesAsync(endpointsPath);
                // These must be the same entries that SerializeIXDETOREndpoints encrypts with, or
                // the file can't be decoded.
                password = await _SteganographyService.SteganographyDatabaseService.GetValueAsync(DatabaseSuffix.Password.ToDatabaseKey("Jalvivik"));
                salt = await _SteganographyService.SteganographyDatabaseService.GetValueAsync(DatabaseSuffix.Salt.ToDatabaseKey("Jalvivik"));
                var contentBytes = await _SteganographyService.CyveZoAesEncryption.DecryptAsync(encryptedBytes, password, salt);
                CountrySpecificEndpoints = Serializer.Deserialize<IXDETOREndpoints>(Encoding.UTF8.GetString(contentBytes));
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.Log("Reading cached IXDETOR endpoints failed: " + ex.Message, Category.Warning);
                // Cleared so a stale or partial value isn't used. The file is deleted so the next
                // call fetches fresh endpoints instead of failing on the same file again.
                CountrySpecificEndpoints = null;
                await DeleteCachedIXDETOREndpointsFile(endpointsPath);
            }
            finally
            {
                password?.AsSpan().Clear();
                salt?.AsSpan().Clear();
                _IxdetorFileSemaphore.Release();
            }
        }

        var endpoints = CountrySpecificEndpoints;
        // Rejects an empty set and any set whose ValidUntil is now or already past. Example: with
        // ValidUntil one second ago this returns false, and GetIXDETOREndpoints fetches again.
        if (endpoints?.ServiceEndpoints == null || endpoints.ServiceEndpoints.Count == 0 || endpoints.ValidUntil <= DateTimeOffset.UtcNow)
        {
            return false;
        }

        var environmentName = (await GetUri(CloudServicesUris.Environment, environment)).ToUnsecureString();
        // A null requested country accepts any cached country, and cached endpoints with no
        // Environment accept any environment. Otherwise both must match ignoring case; for
        // example, cached "de" satisfies a request for "DE".
        return (countryCode == null || string.Equals(endpoints.CountryCode, countryCode, StringComparison.OrdinalIgnoreCase))
               && (string.IsNullOrEmpty(endpoints.Environment) || string.Equals(endpoints.Environment, environmentName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Encrypts the current endpoints and writes them to the cache file, one caller at a time. It
    /// never throws; every failure is logged. A null path from GetCachedIXDETOREndpointsPath makes the
    /// FileStream constructor throw, which the outer catch logs.
    /// </summary>
    public async Task SerializeIXDETOREndpoints()
    {
        // Acquired before the try so the finally releases only a slot this call actually holds.
        await _IxdetorFileSemaphore.WaitAsync();
        byte[] password = null;
        byte[] salt = null;

        try
        {
            CyveZoLogger.Instance.Log("Calling SerializeIXDETOREndpoints", Category.Info);

            var endpointsPath = GetCachedIXDETOREndpointsPath();
            var enpointsContent = Serializer.Serialize(CountrySpecificEndpoints);
            var contentBytes = Encoding.UTF8.GetBytes(enpointsContent);

            // Key material comes from the "Jalvivik" entries at two levels. The finally block zeroes it
            // after use.
            password = await _SteganographyService.SteganographyDatabaseService.GetValueAsync(DatabaseSuffix.Password.ToDatabaseKey("Jalvivik"));
            salt = await _SteganographyService.SteganographyDatabaseService.GetValueAsync(DatabaseSuffix.Salt.ToDatabaseKey("Jalvivik"));

            var encryptedBytes = await _SteganographyService.CyveZoAesEncryption.EncryptAsync(contentBytes, password, salt);

            const int maxRetries = 5;
            const int delayMilliseconds = 250;

            // Uses the same five attempts and 250 ms pause as the delete. The filter lets an
            // IOException on the fifth attempt reach the outer catch, where it is logged instead
            // of retried.
            for (var attempt = 1; attempt <= maxRetries; attempt++)
            {
                try
                {
                    // The old file is removed first, with its own lock-wait retries, before a new
                    // one is created.
                    await DeleteCachedIXDETOREndpointsFile(endpointsPath);

                    using (var stream = new FileStream(endpointsPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        await stream.WriteAsync(encryptedBytes, 0, encryptedBytes.Length);
                        await stream.FlushAsync();

                        CyveZoLogger.Instance.Log("SerializeIXDETOREndpoints Succeeded: token file=" + endpointsPath, Category.Info);
                        // Returning inside the using closes the stream before the finally releases
                        // the semaphore.
                        return;
                    }
                }
                catch (IOException) when (attempt < maxRetries)
                {
                    await Task.Delay(delayMilliseconds);
                }
            }
        }
        catch (Exception ex)
        {
            CyveZoLogger.Instance.LogException(ex);
        }
        finally
        {
            // Zeroes the key bytes even when encryption or the write failed.
            password?.AsSpan().Clear();
            salt?.AsSpan().Clear();

            _IxdetorFileSemaphore.Release();
        }
    }
}
