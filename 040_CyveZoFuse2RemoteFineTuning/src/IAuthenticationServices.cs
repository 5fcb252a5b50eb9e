using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;

using CyveZo.Fuse2.RemoteFineTuning.Models;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;

using System;
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;
namespace CyveZo.Fuse2.RemoteFineTuning;

/// <summary>
/// Azure authentication services interface.
/// </summary>
public interface IAuthenticationServices : IDisposable
{
    /// <summary>
    /// Gets the latest consent either by the local cached value, or from Cloud by the GetLatestConsent API.
    /// </summary>
    /// <returns>Latest consent model.</returns>
    Task<ConsentResultModel?> GetLatestConsentAsync(string language, string storeId);

    /// <summary>
    /// Gets or sets the cached consent model.
    /// </summary>
    ConsentResultModel? CachedConsent { get; set; }

    /// <summary>
    /// Gets the latest consented info about a patient from the cloud via a GetPatientConsentedInfo call.
    /// </summary>
    /// <returns>Latest patient consented info model.</returns>
    Task<ConsentResultModel?> GetPatientConsentedInfoAsync(string patientCloudId, string storeId, string rightHiid, string leftHiid, uint lastFittedId, string countryCode, string firstName = "", string lastName = "");

    /// <summary>
    /// Performs a DownloadPatientConsent API call ( on other word calls DownloadPatientConsentCMD ) to get the patient Consent from the cloud.
    /// </summary>
    /// <param name="patientId">cloud patient id</param>
    /// <returns>PatientConsentModel on success, otherwise null</returns>
    Task<ConsentResultModel?> DownloadPatientConsentAsync(string patientId, string storeId);

    /// <summary>
    /// Makes a call to the cloud to get the store list.
    /// </summary>
    /// <returns>The StoreCollection object.</returns>
    Task<StoreCollection?> GetStoreListAsync();

    /// <summary>
    /// Gets the cloud token directory path.
    /// </summary>
    /// <returns>Full cloud token directory path.</returns>
    string GetTokenDirPath();

    /// <summary>
    /// Gets the cloud token path.
    /// </summary>
    /// <returns>Full cloud token path.</returns>
    string GetTokenPath();

    /// <summary>
    /// Checks the cloud status.
    /// </summary>
    /// <returns>Cloud Status: Up, Down, or AuthenticationRequired.</returns>
    Task<CloudStatus> CheckCloudStatus();

        /// <summary>
    /// Checks the Rfu cloud status.
    /// </summary>
    /// <returns>Cloud Status: Up, Down, or AuthenticationRequired.</returns>
    Task<CloudStatus> CheckRfuCloudStatus();

    /// <summary>
    /// Checks if the user has been signed in. This method will first attempt to sign in the user silently.
    /// </summary>
    /// <returns>If the user has signed in.</returns>
    Task<bool> IsUserSignedIn();

    /// <summary>
    /// Performs a login using ADAL login providers. Username and Password are used in the login call.
    /// </summary>
    /// <param name="username">The username.</param>
    /// <param name="password">The password.</param>
    /// <returns>The login result.</returns>
    Task<LoginResultModel?> LoginByUsernameAndPassword(string username, SecureString password);

    /// <summary>
    /// Serialize secure token object with a user name and store id
    /// </summary>
    /// <param name="token">SecureToken to be serialized.</param>
    /// <param name="userName">User name that has obtained the token.</param>
    /// <param name="storeId">Store Id that has obtained the token.</param>
    /// <param name="canReuse">User name Remember me flag</param>
    /// <param name="forceDelete">True if we want to progressively clear the token<example>i.e: 
    /// both key credential reference and token, store id and user name from the database</example>.</param>
    /// <param name="email"> user's email</param>
    /// <returns>Task for deserializing secure token.</returns>
    Task SerializeToken(SecureToken? token, string userName, string storeId, bool canReuse, bool forceDelete, string? email);

    /// <summary>
    /// This method clears the token stored on cloud databases.
    /// </summary>
    void ClearToken();

    /// <summary>
    /// Signs the user silently in with any refresh token obtained during
    /// last sign in. If MSFT O365 authenticator is used, then the refresh
    /// token is cached and no refresh token is used.
    /// </summary>
    /// <returns>Task signing the user silently by default machine yser</returns>
    Task SignInSilently();

    /// <summary>
    /// Signs the user out.
    /// </summary>
    /// <param name="canReuse">Forget Me flag. If true will be removing only the identifier of the token</param>
    /// <returns>Task signing user out.</returns>
    Task<bool> SignOut(bool canReuse);

    /// <summary>
    /// Submits the patient consent.
    /// </summary>
    /// <param name="patient">The patient model to be submitted to the cloud.</param>
    /// <returns>CloudPatientID when successful.</returns>
    Task<string?> SubmitPatientConsent(XPlatform.CloudAgentDesktop.Models.PatientModel patient);

    /// <summary>
    /// Updates the patient consent.
    /// </summary>
    /// <param name="patientID">Cloud Id for Patient</param>
    /// <param name="consentModel">Token containing ConsentId</param>
    /// <param name="status">Required status</param>
    /// <returns>true if the patient consent was updated, otherwise false.</returns>
    Task<bool> UpdatePatientConsent(string patientID, ConsentResultModel consentModel, ConsentStatus status);

    /// <summary>
    /// Updates the patient details.
    /// </summary>
    /// <param name="patientModel">The patient model.</param>
    /// <returns>true if the update is successfull, otherwise false.</returns>
    Task<bool> UpdatePatientDetails(XPlatform.CloudAgentDesktop.Models.PatientModel patientModel);

    /// <summary>
    /// Updates the patient Optionall fields.
    /// </summary>
    /// <param name="patientId">The patient model Id.</param>
    /// <param name="consentId">Required Consent Id.</param>
    /// <param name="optionalFields">JSon Optional Fields.</param>
    /// <returns>true if the update is successfull, otherwise false.</returns>
    Task<bool> UpdateConsentOptionalFields(string patientId, string consentId, string optionalFields);

    /// <summary>
    /// Gets the information about the patient Consent.
    /// </summary>
    /// <returns>bool indicating Optional Consent.</returns>
    bool IsOptionalConsentGranted();
    
    /// <summary>
    /// Gets the Telekey information from cloud.
    /// </summary>
    /// <param name="storeID">IXDETOR Store ID</param>
    /// <param name="hiModel">HearningInstrumentDataModel</param>
    /// <param name="patientID">Optional patient ID</param>
    /// <returns>Task providing Telekey object</returns>
    Task<XPlatform.CloudAgentDesktop.Models.TeleKey?> GetTelekeyInfoAsync(string? storeID, HearingInstrumentDataModel hiModel, string? patientID = null);

    /// <summary>
    /// Allows a trusted partner to login on behalf of a specific user.
    /// </summary>
    /// <param name="token">Partner token.</param>
    /// <returns>The login result.</returns>
    Task<LoginResultModel?> LoginWithPartnerTokenAsync(SecureString token);

    /// <summary>
    /// Performs an interactive acquire token on the provided app
    /// </summary>
    /// <param name="clientApp">The public client app to perform the acquire token on</param>
    /// <param name="userLoginHint">The login hint for the user</param>
    /// <param name="cloudScope">Cloud scope</param>
    /// <param name="webUi">Windows WebUI</param>
    /// <param name="queryParameters">Optional key-value dictionary of custom query parameters. If not supplied, empty dictionary is sent to MSAL.</param>
    Task<AuthenticationResult?> AcquireTokenInteractiveAsync(IPublicClientApplication clientApp, string userLoginHint, string cloudScope,
        ICustomWebUi webUi, IDictionary<string, string> queryParameters);

    /// <summary>
    /// Gets pre consent details for the given hearing instruments
    /// </summary>
    /// <param name="rightHiid"></param>
    /// <param name="leftHiid"></param>
    /// <param name="countryCode"></param>
    /// <returns>Consent Model</returns>
    Task<XPlatform.CloudCommonData.ConsentModel?> GetPreConsentDetailsAsync(string? rightHiid, string? leftHiid, string countryCode);

    /// <summary>
    /// Get serialized token
    /// </summary>
    /// <returns>Task providing the serializable token class object <see cref="SerializableToken"/>.</returns>
    Task<SerializableToken?> GetSerializedToken();
}
