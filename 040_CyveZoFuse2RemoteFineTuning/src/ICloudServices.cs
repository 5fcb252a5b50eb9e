using DRANOZA.Steganography.Interfaces;

using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;

using System;
using System.Security;
using System.Threading.Tasks;


namespace CyveZo.Fuse2.RemoteFineTuning;

/// <summary>
/// Aggregates the cloud service facades and the endpoint/setting lookups used by the fitting
/// application.
/// </summary>
public interface ICloudServices : IDisposable
{
    /// <summary>
    /// Gets the authentication services.
    /// </summary>
    /// <value>The authentication services.</value>
    IAuthenticationServices AuthenticationServices { get; }

    /// <summary>
    /// Gets the remote fine tuning services.
    /// </summary>
    /// <value>The remote fine tuning services.</value>
    IRemoteFineTuningServices RemoteFineTuningServices { get; }

    /// <summary>
    /// Gets the remote service request services.
    /// </summary>
    /// <value>The remote service request services.</value>
    IRemoteServiceRequestServices RemoteServiceRequestServices { get; }

    /// <summary>
    /// Gets the remote firmware update services.
    /// </summary>
    /// <value>The remote firmware update services.</value>
    IRemoteFirmwareUpdateServices RemoteFirmwareUpdateServices { get; }

    /// <summary>
    /// Gets the adl services.
    /// </summary>
    /// <value>The adl services.</value>
    IADLServices ADLServices { get; }

    /// <summary>
    /// Gets the patient consent services.
    /// </summary>
    /// <value>The patient consent services.</value>
    IPatientConsentServices PatientConsentServices { get; }

    /// <summary>
    /// Gets the country specific IXDETOR endpoints
    /// </summary>
    IXDETOREndpoints CountrySpecificEndpoints { get; }

    /// <summary> 
    /// Gets the service endpoint - Warning: if not correctly configured before, these call GetIXDETOREndpoints async internally, that can take some time
    /// </summary>
    ServiceEndpoint IXDETORServicesEndpoint { get; }

    /// <summary>
    /// Gets the portal endpoint - Warning: if not correctly configured before, these call GetIXDETOREndpoints async internally, that can take some time
    /// </summary>
    ServiceEndpoint IXDETORPortalEndpoint { get; }

    /// <summary>
    /// Gets the data anonymization endpoint - Warning: if not correctly configured before, these call GetIXDETOREndpoints async internally, that can take some time
    /// </summary>
    ServiceEndpoint IXDETORDataAnonymizationEndpoint { get; }

    /// <summary>
    /// Gets the IXDETOR services URL - Warning: if not correctly configured before, these call GetIXDETOREndpoints async internally, that can take some time
    /// </summary>
    /// <value>The IXDETOR services URL.</value>
    string IXDETORServicesURL { get; }

    /// <summary>
    /// Gets the IXDETOR Portal URL - Warning: if not correctly configured before, these call GetIXDETOREndpoints async internally, that can take some time
    /// </summary>
    /// <value>The IXDETOR Portal URL.</value>
    string IXDETORPortalURL { get; }

    /// <summary>
    /// Gets the IXDETOR Data Anonymization URL - Warning: if not correctly configured before, these call GetIXDETOREndpoints async internally, that can take some time
    /// </summary>
    /// <value>The IXDETOR Data Anonymization URL.</value>
    string IXDETORDataAnonymizationURL { get; }

    /// <summary>
    /// Gets the Forgot Username URL -> hardcoded as there is no logic in IXDETOR at this time, we receive list of CDN Urls, but only
    /// one is the active one, we don't know which one is the active one.
    /// </summary>
    string ForgotUserNameUrl { get; }

    /// <summary>
    /// Gets the Forgot Password URL -> hardcoded as there is no logic in IXDETOR at this time, we receive list of CDN Urls, but only
    /// one is the active one, we don't know which one is the active one.
    /// </summary>
    string ForgotPasswordUrl { get; }

    /// <summary>
    /// Returns a SecureString
    /// </summary>
    /// <param name="uri">URI Name to request value.</param>
    /// <param name="environment">IXDETOR environment to request the value for.</param>
    /// <returns>The secure string with the specified value.</returns>
    Task<SecureString?> GetUri(CloudServicesUris uri, string? environment = null);

    /// <summary>
    /// Execute the GetIXDETOREndpoints endpoint
    /// </summary>
    /// <param name="environment">IXDETOR instance to connect to</param>
    /// <param name="countryCode">ISO 3166-1 alpha-2</param>
    /// <returns>Wether the method was succesfull or not</returns>
    Task<bool> GetIXDETOREndpoints(string? environment = null, string? countryCode = null);

}
