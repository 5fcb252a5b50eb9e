using System;
using System.Globalization;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudAgentDesktop.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.Helpers.Extensions;

namespace CyveZo.XPlatform.CloudAgentDesktop;

internal class CloudAgentDesktop : IDisposable
{
    /// <summary>
    /// The token is static, so every CloudAgentDesktop instance and the static validation callback
    /// share one session.
    /// </summary>
    private static SecureToken _Token;
    private const string _DateFormat = "yyyy-MM-ddTHH:mm:ssZ";
    private bool disposedValue;

    /// <summary>
    /// Raised with the new token after each successful refresh, so callers can persist or cache it.
    /// </summary>
    public static Action<SecureToken> TokenChanged { get; set; }

    /// <summary>
    /// The static constructor wires the token callback once, before any instance exists. This is
    /// why the base-URI constructor does not repeat the assignment.
    /// </summary>
    static CloudAgentDesktop()
    {
        // HttpHelperMethods calls this delegate to obtain access-token chars, which lets it
        // refresh an expired token before a request.
        HttpHelperMethods.ValidateTokenChar = HttpHelperMethods_ValidateToken;
    }

    /// <summary>
    /// Constructor for cloud agent
    /// </summary>
    public CloudAgentDesktop()
    {
        // Re-assigns the same callback and resets the last stored service response, so a new agent
        // does not report a previous agent's result.
        HttpHelperMethods.ValidateTokenChar = HttpHelperMethods_ValidateToken;
        HttpHelperMethods.ClearLastServiceResponse();
    }

    /// <summary>
    /// Constructor for cloud agent.
    /// </summary>
    /// <param name="baseURI">Enter base URI of the country specific service to be accessed.</param>
    public CloudAgentDesktop(string baseURI)
    {
        // Clears the previous response before switching to the given base URI.
        HttpHelperMethods.ClearLastServiceResponse();
        HttpHelperMethods.SetBaseURI(baseURI);
    }

    #region Common methods

    /// <summary>
    /// Set the base URI to set the cloud service to be connected.
    /// </summary>
    /// <param name="baseURI">Base URI of the country specific cloud service.</param>
    /// <param name="token">Token drawn from cache or user login</param>
    internal void SetBaseURI(string baseURI, SecureToken token)
    {
        // Changing the endpoint also swaps the shared token, because a token drawn from cache
        // belongs to the service it is used with.
        HttpHelperMethods.SetBaseURI(baseURI);
        _Token = token;
    }

    /// <summary>
    /// Set the base URI to set the cloud service to be connected.
    /// </summary>
    /// <param name="baseURI">Base URI of the country specific cloud service.</param>
    /// <param name="token">Token drawn from cache or user login</param>
    /// <param name="proxyDetails">Proxy detail that need to be set while creating http instance.</param>
    /// <param name="headers">Headers to be added to http instance.</param>
    internal void SetBaseURI(string baseURI, SecureToken token, ProxySettings proxyDetails, System.Collections.Generic.IDictionary<string, SecureString> headers)
    {
        // The proxy and extra headers are handed to the HTTP helper together with the base URI.
        // The token is then set the same way as in the shorter overload.
        HttpHelperMethods.SetBaseURI(baseURI, proxyDetails, headers);
        _Token = token;
    }

    #endregion

    #region Authentication

    /// <summary>
    /// Get the country specific service endpoints by contacting discovery service.
    /// </summary>
    /// <param name="discoveryURL">Global discovery URL from which the country specific endpoints are obtained based on country.</param>
    /// <param name="countryCode">Country for which the service endpoints need to be discovered. Eg. US</param>
    /// <param name="environment">Discovery environment to be accessed Eg. dev, stage, QA, prod etc</param>
    /// <param name="apiVersion">Discovery api version to be accessed.</param>
    internal async Task<IXDETOREndpoints> GetCountrySpecificEndpointsAsync(string discoveryURL, string countryCode, string environment, string apiVersion)
    {
        // The country code is placed in the path, as "country/US", not in the query.
        var result = await HttpHelperMethods.GetRegionalEndpointsAsync<IXDETOREndpoints>(discoveryURL, $"country/{countryCode}", environment, apiVersion);
        return HttpHelperMethods.ValidateAndThrow(result);
    }

    /// <summary>
    /// Validates the token and returns it.
    /// </summary>
    internal static async Task<char[]> HttpHelperMethods_ValidateToken()
    {
        // A refresh happens only when the expiry check reports the token as expired. Otherwise the
        // current access token is returned unchanged.
        var IsExpired = await IsTokenExpired();
        if (IsExpired)
        {
            var queryParams = new System.Collections.Generic.Dictionary<string, string>();
            // The refresh token is converted to a plain string for the query, because the helper
            // takes string parameters.
            queryParams.Add("RefreshToken", _Token.RefreshToken.ToUnsecureString());
            queryParams.Add("IsCloudEnabled", "true");
            // The refresh call sends no bearer token. It authenticates through the RefreshToken
            // type and the refresh token in the query.
            var token = await HttpHelperMethods.GetDataAsync<SecureToken>(null, AuthenticationType.RefreshToken, $"ixdetor/api/jallerix/token", queryParams);
            // The new token is stored only after it is validated, so an invalid response keeps
            // the previous token.
            // Subscribers are notified only when validation passes. Otherwise the refresh is
            // reported as an Unauthorized ServiceException.
            if (HttpHelperMethods.ValidateAndThrow(token) != null)
            {
                _Token = token;
                TokenChanged?.Invoke(_Token);
            }
            else throw new ServiceException(System.Net.HttpStatusCode.Unauthorized, "UnAuthorized", null, null);
            // Clears the query dictionary that held the refresh token in plain text.
            queryParams.Clear();
        }
        return _Token.AccessTokenChars;
    }

    /// <summary>
    /// Check if token is expired or not
    /// </summary>
    /// <returns>true / false</returns>
    internal static async Task<bool> IsTokenExpired()
    {
        // The local expiry check comes first. The server clock is asked only when the local check
        // says the token has expired, which avoids a round trip while the token is valid.
        var IsTokenExpired = _Token.IsExpired;
        try
        {
            if (IsTokenExpired)
            {
                // The server time service is called without authentication. Comparing against
                // server UTC time keeps a wrong local clock from forcing a refresh.
                var timeStamp = await HttpHelperMethods.GetDataAsync<DateTimeOffset>(null, AuthenticationType.NA, "ixdetor/api/dtsvc");
                IsTokenExpired = _Token.IsTokenExpired(timeStamp.UtcDateTime);
            }
        }
        catch { }
        return IsTokenExpired;
    }

    /// <summary>
    /// Get the token for the user and it is only refreshed if the existing one is not valid.
    /// </summary>
    /// <param name="username">Username of the user to be logged in</param>
    /// <param name="password">Password of the user to be logged in</param>
    internal async Task<SecureToken> LoginAsync(string username, System.Security.SecureString password)
    {
        // A null username is treated as empty so the length arithmetic and CopyTo below can run.
        if (username == null)
        {
            username = string.Empty;
        }

        // A null password becomes an empty array, so the copy and clear steps below always have an
        // array to work on.
        char[] passwordChars = password?.ToUnsecureCharArray() ?? [];

        // The credential is "username;password". The extra 1 is the ';' separator, so a 5-char
        // username and an 8-char password need 14 chars.
        int totalCharCount = username.Length + 1 + passwordChars.Length;
        char[] stringChars = new char[totalCharCount];
        if (username.Length > 0)
        {
            username.CopyTo(0, stringChars, 0, username.Length);
        }

        // The separator is always written, even when both parts are empty. In that case the buffer
        // is the single char ';'.
        stringChars[username.Length] = ';';

        if (passwordChars.Length > 0)
        {
            Array.Copy(passwordChars, 0, stringChars, username.Length + 1, passwordChars.Length);
        }

        // Multi-byte UTF-8 characters make the byte count larger than the char count. The Base64
        // size is therefore computed from bytesData, not from stringChars.
        byte[] bytesData = Encoding.UTF8.GetBytes(stringChars);
        // Base64 emits 4 chars per 3-byte group and pads the last group, so the length is rounded
        // up. For example, 10 UTF-8 bytes give (12 / 3) * 4 = 16 chars, of which the last two are
        // '='.
        int base64CharCount = ((bytesData.Length + 2) / 3) * 4;
        char[] base64Chars = new char[base64CharCount];
        _ = Convert.ToBase64CharArray(bytesData, 0, bytesData.Length, base64Chars, 0);

        // The plaintext password, the joined credential and its bytes are wiped as soon as the
        // Base64 form exists, so they do not stay in memory for the duration of the network call.
        Array.Clear(passwordChars, 0, passwordChars.Length);
        Array.Clear(stringChars, 0, stringChars.Length);
        Array.Clear(bytesData, 0, bytesData.Length);

        // The login response replaces the shared static token for every instance, before it is
        // validated.
        _Token = await HttpHelperMethods.GetDataAsync<SecureToken>(base64Chars, AuthenticationType.Login, "ixdetor/api/jallerix/token");

        // The encoded credential is wiped only after the request has used it.
        Array.Clear(base64Chars, 0, base64Chars.Length);

        return HttpHelperMethods.ValidateAndThrow(_Token);
    }

    /// <summary>
    /// Authenticates a user using the specified partner token and obtains an authentication token for cloud services.
    /// </summary>
    /// <remarks>Use this method to authenticate a user with a partner-issued token and retrieve a session
    /// token for accessing hearing fitting cloud resources. Ensure that the partner token is valid and has not expired
    /// before calling this method.</remarks>
    /// <param name="partnerToken">A secure string containing the partner token used for user authentication. Cannot be null or empty.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the SecureToken issued for the
    /// authenticated user.</returns>
    /// <exception cref="ServiceException">Thrown if authentication fails or the partner token is invalid.</exception>
    internal async Task<SecureToken> LoginWithPartnerTokenAsync(System.Security.SecureString partnerToken)
    {
        // The partner token is sent with the PartnerToken authentication type instead of a
        // Basic-style credential. The result becomes the shared static token, the same as a
        // password login.
        _Token = await HttpHelperMethods.GetDataAsync<SecureToken>(partnerToken.ToUnsecureCharArray(), AuthenticationType.PartnerToken, $"ixdetor/api/jallerix/token");
        return HttpHelperMethods.ValidateAndThrow(_Token);
    }

    #endregion

    #region RemoteServiceRequest

    /// <summary>
    /// Get list of Remote Service Request (RSR) for a HCP
    /// </summary>
    /// <returns>List of Remote Service Request (RSR) for a HCP</returns>
    internal async Task<System.Collections.Generic.List<RemoteServiceRequestDataModel>> GetAllRemoteServiceRequestsAsync()
    {
        // The list is taken from the RSRs property. A null response becomes null and is passed to
        // ValidateAndThrow.
        var result = await HttpHelperMethods.GetDataAsync<RemoteServiceRequestDataModelCollection>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/rsr");
        return HttpHelperMethods.ValidateAndThrow(result?.RSRs);
    }

    /// <summary>
    /// Retrieves all remote service requests within the specified date range and status.
    /// </summary>
    /// <param name="fromDate">The starting date and time for the range of remote service requests to retrieve. Only requests created on or after
    /// this date will be included.</param>
    /// <param name="toDate">The ending date and time for the range of remote service requests to retrieve. Only requests created on or before
    /// this date will be included.</param>
    /// <param name="rsrStatus">The status filter to apply when retrieving remote service requests. Only requests matching the specified status
    /// will be returned.</param>
    /// <returns>A list of remote service request data models that match the specified date range and status. The list will be
    /// empty if no requests are found.</returns>
    internal async Task<System.Collections.Generic.List<RemoteServiceRequestDataModel>> GetAllRemoteServiceRequestsAsync(DateTimeOffset fromDate, DateTimeOffset toDate, RSRStatus rsrStatus)
    {
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        // Dates are converted to UTC and formatted with a literal 'Z' in invariant culture. For
        // example, 2024-03-05 14:07:09 +02:00 becomes "2024-03-05T12:07:09Z".
        queryParameters.Add("fromDate", fromDate.UtcDateTime.ToString(_DateFormat, CultureInfo.InvariantCulture));
        queryParameters.Add("toDate", toDate.UtcDateTime.ToString(_DateFormat, CultureInfo.InvariantCulture));
        // RSRStatus.Undefined means no filter, so the rsrStatus key is left out and requests of every
        // status are returned.
        if (rsrStatus != RSRStatus.Undefined)
        {
            queryParameters.Add("rsrStatus", rsrStatus.ToString());
        }
        var result = await HttpHelperMethods.GetDataAsync<RemoteServiceRequestDataModelCollection>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/rsr", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result?.RSRs);
    }

    /// <summary>
    /// Get detail of the Remote Service Request (RSR) by id provided
    /// </summary>
    /// <param name="id">id of the Remote Service Request (RSR)</param>
    /// <returns>Detail of the Remote Service Request (RSR)</returns>
    internal async Task<RemoteServiceRequestDataModel> GetRemoteServiceRequestDetailAsync(string id, RemotePackageDataTypeRSR? payloadType = null)
    {
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        queryParameters.Add("id", id);
        // The package is always asked for along with the request detail.
        queryParameters.Add("includeRSRPackage", "true");
        if (payloadType != null)
        {
            // The enum name is sent, as produced by ToString on the nullable value.
            queryParameters.Add("payloadType", payloadType.ToString());
        }
        var result = await HttpHelperMethods.GetDataAsync<RemoteServiceRequestDataModel>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/rsr", queryParameters);
        // This just passes the result through or passes null, and lets ValidateAndThrow decide
        // what an empty response means.
        return HttpHelperMethods.ValidateAndThrow(result is RemoteServiceRequestDataModel ? result : null);
    }

    /// <summary>
    /// Get list of Remote Service Request (RSR) based on HIID and BTAddress provided.
    /// </summary>
    /// <param name="patientID">ID of the patient for which the RSR are to be obtained.</param>
    /// <param name="hiModelright">Right hearing instrument data model for which the RSR are to be obtained.</param>
    /// <param name="hiModelLeft">Left hearing instrument data model for which the RSR are to be obtained.</param>
    /// <returns>List of Remote Service Request (RSR)</returns>
    internal async Task<System.Collections.Generic.List<RemoteServiceRequestDataModel>> GetAllRemoteServiceRequestsForPatientAsync(string patientID, HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft)
    {
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        queryParameters.Add("PatientID", patientID);
        // Each side is sent only when that instrument is given, so a single-sided patient sends
        // just one HIID/BTAddress pair.
        if (hiModelright != null)
        {
            queryParameters.Add("RightHIID", hiModelright.HIID);
            queryParameters.Add("RightBTAddress", hiModelright.BTAddress);
        }
        if (hiModelLeft != null)
        {
            queryParameters.Add("LeftHIID", hiModelLeft.HIID);
            queryParameters.Add("LeftBTAddress", hiModelLeft.BTAddress);
        }
        var result = await HttpHelperMethods.GetDataAsync<RemoteServiceRequestDataModelCollection>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/hi/rsr", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result?.RSRs);
    }

    /// <summary>
    /// Get list of Remote Service Request (RSR) based on HIID and BTAddress provided.
    /// </summary>
    /// <param name="patientID">ID of the patient for which the RSR are to be obtained.</param>
    /// <returns>List of Remote Service Request (RSR)</returns>
    internal async Task<System.Collections.Generic.List<RemoteServiceRequestDataModel>> GetAllRemoteServiceRequestsForPatientAsync(string patientID)
    {
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        queryParameters.Add("PatientID", patientID);
        var result = await HttpHelperMethods.GetDataAsync<RemoteServiceRequestDataModelCollection>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/hi/rsr", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result?.RSRs);
    }

    /// <summary>
    /// Updates the status of an existing remote service request.
    /// </summary>
    /// <param name="rsrInfo">The remote service request data containing the updated status information. Must include a valid identifier and the new
    /// status to be applied.</param>
    /// <returns>A value indicating whether the status update was successful.</returns>
    internal async Task<bool> UpdateRemoteServiceRequestStatusAsync(RemoteServiceRequestDataModel rsrInfo)
    {
        var result = await HttpHelperMethods.PutDataAsync<RemoteServiceRequestDataModel, ServiceResponse>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/rsr", rsrInfo);
        // The success check requires both a response and IsSuccess(). A missing response counts as
        // failure.
        return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
    }

    #endregion

    #region HearingInstruments

    /// <summary>
    /// Get list of ADL data based on data range.
    /// </summary>
    /// <param name="from">Start date time to get the ADL data.</param>
    /// <param name="to">End date time to get the ADL data.</param>
    /// <returns>List of ADL data</returns>
    internal async Task<System.Collections.Generic.List<ADLDataModel>> GetADLListForGivenDateRangeAsync(HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft, DateTimeOffset from, DateTimeOffset to, string PatientID = null)
    {
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        if (hiModelRight != null)
        {
            queryParameters.Add("RightHIID", hiModelRight.HIID);
            queryParameters.Add("RightBTAddress", hiModelRight.BTAddress);
        }
        if (hiModelLeft != null)
        {
            queryParameters.Add("LeftHIID", hiModelLeft.HIID);
            queryParameters.Add("LeftBTAddress", hiModelLeft.BTAddress);
        }
        // An empty patient ID is treated the same as null and is not sent.
        if (!string.IsNullOrEmpty(PatientID))
        {
            queryParameters.Add("PatientID", PatientID);
        }
        // The range is sent in the same UTC 'Z' format as the other date queries.
        queryParameters.Add("from", from.UtcDateTime.ToString(_DateFormat, CultureInfo.InvariantCulture));
        queryParameters.Add("to", to.UtcDateTime.ToString(_DateFormat, CultureInfo.InvariantCulture));
        var result = await HttpHelperMethods.GetDataAsync<ADLCollection>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/hi/adl", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result?.ADLs);
    }

    /// <summary>
    /// Get list of ADL data based on count.
    /// </summary>
    /// <param name="count">Maximum numbers of ADL data entries are to be returned.</param>
    /// <returns>List of ADL data</returns>
    internal async Task<System.Collections.Generic.List<ADLDataModel>> GetADLListForCountAsync(HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft, int count, string PatientID = null)
    {
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        if (hiModelRight != null)
        {
            queryParameters.Add("RightHIID", hiModelRight.HIID);
            queryParameters.Add("RightBTAddress", hiModelRight.BTAddress);
        }
        if (hiModelLeft != null)
        {
            queryParameters.Add("LeftHIID", hiModelLeft.HIID);
            queryParameters.Add("LeftBTAddress", hiModelLeft.BTAddress);
        }
        if (!string.IsNullOrEmpty(PatientID))
        {
            queryParameters.Add("PatientID", PatientID);
        }
        // The count is sent as given. There is no range check here.
        queryParameters.Add("count", count.ToString());
        var result = await HttpHelperMethods.GetDataAsync<ADLCollection>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/hi/adl", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result?.ADLs);
    }

    /// <summary>
    /// Get detail of the ADL by id provided
    /// </summary>
    /// <param name="id">id of the ADL</param>
    /// <returns>ADL Detail</returns>
    internal async Task<ADLDataModel> GetADLDetailsAsync(string id)
    {
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        queryParameters.Add("id", id);
        var result = await HttpHelperMethods.GetDataAsync<ADLDataModel>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/adl", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result is ADLDataModel ? result : null);
    }

    /// <summary>
    /// Checks whether the remote optimization service is available or not.
    /// </summary>
    /// <returns>Truth value if the remote optimization service is available or not.</returns>
    internal async Task<bool> IsRemoteOptimizationServiceAvailableAsync()
    {
        var result = false;
        // The same ros endpoint without parameters returns general service availability. With
        // HIID/BTAddress it returns per-instrument eligibility.
        result = await HttpHelperMethods.GetDataAsync<bool>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/ros");
        return HttpHelperMethods.ValidateAndThrow(result);
    }

    /// <summary>
    /// Checks whether the remote optimization service could be performed on hearing instrument data given or not.
    /// </summary>
    /// <param name="hiModelData">Given hearing instrument data model on which the remote optimization service to be checked.</param>
    /// <returns>Truth value if the remote optimization service could be performed on hearing instrument data or not.</returns>
    internal async Task<bool> CanPerformRemoteOptimizationServiceOnGivenHIAsync(HearingInstrumentDataModel hiModelData)
    {
        var result = false;
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        // A null instrument leaves the query empty, which makes this the same request as the
        // general availability check.
        if (hiModelData != null)
        {
            queryParameters.Add("HIID", hiModelData.HIID);
            queryParameters.Add("BTAddress", hiModelData.BTAddress);
        }
        result = await HttpHelperMethods.GetDataAsync<bool>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/ros", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result);
    }

    /// <summary>
    /// Updates the state of the RFT indicator for the specified hearing instrument.
    /// </summary>
    /// <remarks>This method performs a remote update operation, and may be subject to network or
    /// authentication errors.</remarks>
    /// <param name="HIID">The unique identifier of the hearing instrument whose RFT indicator status is to be updated.</param>
    /// <param name="BTAddress">The Bluetooth address of the hearing instrument associated with the specified HIID.</param>
    /// <param name="RFTInd">The new state of the RFT indicator. Specify <see langword="true"/> to enable the indicator; otherwise, <see
    /// langword="false"/>.</param>
    /// <param name="PatientID">The identifier of the patient to whom the hearing instrument is assigned.</param>
    /// <returns>A value indicating whether the RFT indicator was successfully updated. Returns <see langword="true"/> if the
    /// update succeeded; otherwise, <see langword="false"/>.</returns>
    internal async Task<bool> UpdateHIRFTIndicator(string HIID, string BTAddress, bool RFTInd, string PatientID)
    {
        // An anonymous object gives the JSON body its property names, so these names must match
        // what the service expects.
        var obj = new
        {
            HearingInstrumentID = HIID,
            HearingInstrumentBTAddress = BTAddress,
            IsRftSessionAllowed = RFTInd,
            PatientID = PatientID,
        };
        // Shares the ros PUT endpoint with the RFU indicator. The two differ only by the
        // IsRftSessionAllowed or IsRfuAllowed field in the body.
        var result = await HttpHelperMethods.PutDataAsync<object, ServiceResponse>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/ros", obj);
        return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
    }

    /// <summary>
    /// Updates the remote firmware update (RFU) indicator state for the specified hearing instrument.
    /// </summary>
    /// <remarks>This method performs a remote operation to update the RFU indicator and may be subject to
    /// network or access restrictions.</remarks>
    /// <param name="HIID">The unique identifier of the hearing instrument whose RFU indicator status is to be updated.</param>
    /// <param name="BTAddress">The Bluetooth address of the hearing instrument associated with the specified HIID.</param>
    /// <param name="RFUInd">true to enable the RFU indicator; false to disable it.</param>
    /// <param name="PatientID">The identifier of the patient to whom the hearing instrument is assigned.</param>
    /// <returns>A value indicating whether the RFU indicator was successfully updated.</returns>
    internal async Task<bool> UpdateHIRFUIndicator(string HIID, string BTAddress, bool RFUInd, string PatientID)
    {
        var obj = new
        {
            HearingInstrumentID = HIID,
            HearingInstrumentBTAddress = BTAddress,
            IsRfuAllowed = RFUInd,
            PatientID = PatientID,
        };
        // The same endpoint as the RFT indicator update, but this body carries IsRfuAllowed.
        var result = await HttpHelperMethods.PutDataAsync<object, ServiceResponse>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/ros", obj);
        return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
    }

    /// <summary>
    /// Retrieves detailed information about one or both hearing instruments based on the specified identifiers.
    /// </summary>
    /// <remarks>At least one pair of identifiers (right or left ear) must be provided to retrieve hearing
    /// instrument information. The method performs a remote operation to fetch details from the server.</remarks>
    /// <param name="rightHIID">The unique identifier for the right hearing instrument to retrieve. If null, information for the right ear is
    /// not included.</param>
    /// <param name="rightBTAddress">The Bluetooth address associated with the right hearing instrument. If null and <paramref name="rightHIID"/>
    /// is provided, the result may be incomplete.</param>
    /// <param name="leftHIID">The unique identifier for the left hearing instrument to retrieve. If null, information for the left ear is not
    /// included.</param>
    /// <param name="leftBTAddress">The Bluetooth address associated with the left hearing instrument. If null and <paramref name="leftHIID"/> is
    /// provided, the result may be incomplete.</param>
    /// <returns>A HearingInstrumentDataModelCollection containing the details for the requested hearing instruments. Returns
    /// null if no information is found.</returns>
    internal async Task<HearingInstrumentDataModelCollection> GetHIDetailsAsync(string rightHIID = null, string rightBTAddress = null, string leftHIID = null, string leftBTAddress = null)
    {
        // All four keys are always added, including those whose value is null. This differs from
        // the other instrument queries, which leave out absent sides.
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>
        {
            { "RightHIID", rightHIID },
            { "RightBTAddress", rightBTAddress },
            { "LeftHIID", leftHIID },
            { "LeftBTAddress", leftBTAddress }
        };
        var result = await HttpHelperMethods.GetDataAsync<HearingInstrumentDataModelCollection>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/jallerix/hi", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result is not null ? result : null);
    }

    #endregion

    #region RFTSession

    /// <summary>
    /// Obtains the cloud service to obtain Telekey and Session Code.
    /// </summary>
    /// <param name="rightHISecurityInfo">Right hearing instrument's unlock data containing HIID, BTAddress and serial number.</param>
    /// <param name="leftHiSecurityInfo">Left hearing instrument's unlock data containing HIID, BTAddress and serial number.</param>
    /// <returns>Telekey and session code for both the instruments based on input</returns>
    internal async Task<RemoteFittingSessionKeys> GetRftSessionKeysAsync(String patientID, uint lastFittedId, HearingInstrumentSecurityDataModel rightHISecurityInfo, HearingInstrumentSecurityDataModel leftHiSecurityInfo)
    {
        // The right instrument is added to RFTSessions before the left, so the list order follows
        // that sequence. An absent side is simply not added.
        var queryParameters = new HearingInstrumentSecurityDataModelCollection()
        {
            LastFittedID = lastFittedId.ToString(),
            RFTSessions = [],
            PatientID = patientID
        };
        if (rightHISecurityInfo != null)
        {
            queryParameters.RFTSessions.Add(rightHISecurityInfo);
        }
        if (leftHiSecurityInfo != null)
        {
            queryParameters.RFTSessions.Add(leftHiSecurityInfo);
        }
        var result = await HttpHelperMethods.PostDataAsync<HearingInstrumentSecurityDataModelCollection, RemoteFittingSessionKeys>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/jallerix/rft/session", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result is not null ? result : null);
    }

    #endregion

    #region RFT

    /// <summary>
    /// Creates the remote fine tuning package.
    /// </summary>
    /// <param name="packageContent">Content of the remote fine tuning package.</param>
    /// <returns>RFT ID created.</returns>
    internal async Task<String> UploadRemoteFineTuningPackageAsync(string packageContent)
    {
        // The package content is posted as the body. Only the RFTID from the returned model is
        // given back.
        var result = await HttpHelperMethods.PostDataAsync<string, RemoteFineTuningDataModel>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/rft", packageContent);
        return HttpHelperMethods.ValidateAndThrow(result?.RFTID);
    }

    /// <summary>
    /// Get the last device fitting mode for the given pateint id and Hearing instrument id
    /// </summary>
    /// <param name="patientID">Patient id used for fitting</param>
    /// <param name="hearingInstrumentID">id of hearing instrument used in last fitting session</param>
    /// <returns>DeviceFittingModeModel</returns>
    internal async Task<DeviceFittingModeModel> GetLastDeviceFittingMode(string patientID, string hearingInstrumentID)
    {
        // Both IDs are always sent, even when null.
        var queryParameters = new System.Collections.Generic.Dictionary<string, string> { { "patientID", patientID },
            { "hearingInstrumentID", hearingInstrumentID } };
        var data = await HttpHelperMethods.GetDataAsync<DeviceFittingModeModel>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/rft/GetLastDeviceFittingMode", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(data);
    }

    /// <summary>
    /// Updates the remote fine tuning session status and patient notes.
    /// </summary>
    /// <param name="rftID">Unique rft ID.</param>
    /// <param name="status">Pass RFTStatus. Eg. uploading, uploaded, viewed.</param>
    /// <param name="patientNotes">Description for the update.</param>
    /// <returns>Update sucess or failure.</returns>
    internal async Task<Boolean> UpdateRemoteFineTuningStatusAsync(String rftID, RFTStatus status, string patientNotes)
    {
        var rft = new RemoteFineTuningDataModel() { RFTID = rftID, RFTStatus = status, Description = patientNotes };
        var result = await HttpHelperMethods.PutDataAsync<RemoteFineTuningDataModel, ServiceResponse>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/rft", rft);
        return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
    }

    /// <summary>
    /// Get list of Remote Fine Tuning based on HIID and BTAddress provided.
    /// </summary>
    /// <param name="patientID">ID of the patient for which the RFT are to be obtained.</param>
    /// <param name="hiModelRight">Right hearing instrument data model for which the RFT are to be obtained.</param>
    /// <param name="hiModelLeft">Left hearing instrument data model for which the RFT are to be obtained.</param>
    /// <returns>List of Remote Fine Tuning</returns>
    internal async Task<System.Collections.Generic.List<RemoteFineTuningDataModel>> GetAllRemoteFineTuningDataForHisAsync(string patientID, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft)
    {
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        if (hiModelRight != null)
        {
            queryParameters.Add("RightHIID", hiModelRight.HIID);
            queryParameters.Add("RightBTAddress", hiModelRight.BTAddress);
        }
        if (hiModelLeft != null)
        {
            queryParameters.Add("LeftHIID", hiModelLeft.HIID);
            queryParameters.Add("LeftBTAddress", hiModelLeft.BTAddress);
        }
        // The patient ID is always added, after the optional instrument pairs.
        queryParameters.Add("PatientID", patientID);
        var result = await HttpHelperMethods.GetDataAsync<RemoteFineTuningDataModelCollection>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/hi/rft", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result?.RFTs);
    }

    /// <summary>
    /// Get list of Remote Fine Tuning based on HIID and BTAddress provided.
    /// </summary>
    /// <param name="patientID">ID of the patient for which the RFT are to be obtained.</param>
    /// <returns>List of Remote Fine Tuning</returns>
    internal async Task<System.Collections.Generic.List<RemoteFineTuningDataModel>> GetAllRemoteFineTuningDataForPatientAsync(string patientID)
    {
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        queryParameters.Add("PatientID", patientID);
        var result = await HttpHelperMethods.GetDataAsync<RemoteFineTuningDataModelCollection>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/hi/rft", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result?.RFTs);
    }

    #endregion

    #region Store

    /// <summary>
    /// Get the list of stores for the logged in HCP
    /// </summary>
    /// <returns>List of stores</returns>
    internal async Task<StoreCollection> GetStoreListAsync()
    {
        var result = await HttpHelperMethods.GetDataAsync<StoreCollection>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/store");
        return HttpHelperMethods.ValidateAndThrow(result is StoreCollection ? result : null);
    }

    #endregion

    #region Consent

    /// <summary>
    /// Gets available consents.
    /// </summary>
    /// <param name="storeID">ID of the store</param>
    /// <returns>List of consents and terms and conditions</returns>
    internal async Task<ConsentCollection> GetAllConsentsAsync(string storeID)
    {
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        queryParameters.Add("storeID", storeID);
        var result = await HttpHelperMethods.GetDataAsync<ConsentCollection>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/consent", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result is not null ? result : null);
    }

    /// <summary>
    /// Gets latest consent for particualar language and storeID.
    /// </summary>
    /// <param name="language">language in ISO-639-1 format. Ex: English = En, Spanish = Es</param>
    /// <param name="storeID">ID of the store</param>
    /// <returns>latest version of Consent</returns>
    internal async Task<ConsentModel> GetLatestConsentAsync(string language, string storeID)
    {
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        queryParameters.Add("language", language);
        queryParameters.Add("storeID", storeID);
        var result = await HttpHelperMethods.GetDataAsync<ConsentModel>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/consent", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result is not null ? result : null);
    }

    /// <summary>
    /// Gets patient details
    /// </summary>
    /// <param name="patientID">ID of the patient</param>
    /// <param name="storeID">ID of the store</param>
    internal async Task<PatientModel> GetPatientConsentedInfoAsync(string patientID, string storeID)
    {

        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        queryParameters.Add("PatientID", patientID);
        queryParameters.Add("storeID", storeID);
        var result = await HttpHelperMethods.GetDataAsync<PatientModel>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/patient", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result is not null ? result : null);
    }

    /// <summary>
    /// Gets patient details
    /// </summary>
    /// <param name="patientID">ID of the patient</param>
    /// <param name="storeID">ID of the store</param>
    internal async Task<PatientModel> GetPatientConsentStatusAsync(string patientID, string storeID)
    {
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        queryParameters.Add("PatientID", patientID);
        queryParameters.Add("storeID", storeID);
        // This asks for the patient without the consent body, so it differs from
        // GetPatientConsentedInfoAsync only by this flag.
        queryParameters.Add("includeConsent", "false");
        var result = await HttpHelperMethods.GetDataAsync<PatientModel>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/patient", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result is not null ? result : null);
    }

    /// <summary>
    /// Gets the consent status containing current consent version and status for all hearing instruments involved.
    /// </summary>
    /// <param name="HIID">ID of the hearing instrument</param>
    /// <param name="LastFittedID">last fitted id</param>
    /// <param name="StoreID">ID of the store</param>
    /// <param name="HCPUserID">ID of the hearing care professional</param>
    internal async Task<PatientModel> GetPatientConsentStatusDetails(string HIID, uint LastFittedID, string StoreID, string HCPUserID)
    {
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        queryParameters.Add("HIID", HIID);
        queryParameters.Add("StoreID", StoreID);
        queryParameters.Add("HCPUserID", HCPUserID);
        // The fitting ID is sent as unsigned decimal text.
        queryParameters.Add("LastFittedID", LastFittedID.ToString());
        var result = await HttpHelperMethods.GetDataAsync<PatientModel>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/patient/GetPatientConsentStatus", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result is not null ? result : null);
    }

    /// <summary>
    /// Submits patient and consent information.
    /// </summary>
    /// <param name="patient">The patient details.</param>
    /// <returns>Response having success or failure</returns>
    internal async Task<PatientModel> SubmitPatientConsent(PatientModel patient)
    {
        var result = await HttpHelperMethods.PostDataAsync<PatientModel, PatientModel>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/patient", patient);
        return HttpHelperMethods.ValidateAndThrow(result is PatientModel ? result : null);
    }

    /// <summary>
    /// Updates the consent status for particular consentid for a patientid.
    /// </summary>
    /// <param name="patientID">ID of the patient</param>
    /// <param name="consentID">ID of the consent</param>
    /// <param name="status">consent status of the hearing instrument</param>
    /// <returns>Response having success or failure</returns>
    internal async Task<Boolean> UpdatePatientConsent(String patientID, String consentID, ConsentStatus status)
    {
        // Only the IDs and the status are filled in, so the PUT carries just a status change for
        // that consent.
        var patient = new PatientModel() { PatientID = patientID, Consent = new ConsentModel() { ConsentID = consentID, Status = status } };
        var result = await HttpHelperMethods.PutDataAsync<PatientModel, ServiceResponse>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/patient", patient);
        return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
    }

    /// <summary>
    /// Updates the consent detail for a patient and return submitted or upadted on success
    /// </summary>
    /// <param name="patient">patient detail which needed to be updated</param>
    /// <returns>Submitted or Updated</returns>
    internal async Task<Boolean> UpdatePatientConsent(PatientModel patient)
    {
        var result = await HttpHelperMethods.PutDataAsync<PatientModel, ServiceResponse>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/patient", patient);
        return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
    }

    /// <summary>
    /// Updates the consent for remote tuning for a patientid and consentid.
    /// </summary>
    /// <param name="patientID">ID of the patient</param>
    /// <param name="consentID">ID of the consent</param>
    /// <param name="optionalConsents">remote tuning consent as string</param>
    /// <returns>Response having success or failure</returns>
    internal async Task<Boolean> UpdateOptionalConsents(String patientID, String consentID, String optionalConsents)
    {
        var patientModel = new PatientModel()
        {
            PatientID = patientID,
            Consent = new ConsentModel()
            {
                ConsentID = consentID,
                OptionalConsents = optionalConsents
            }
        };
        // Marks the update as covering only the optional consents, which tells the service which
        // part of the model to apply.
        patientModel.SetMode(UpdateType.OptionalConsents);
        var result = await HttpHelperMethods.PutDataAsync<PatientModel, ServiceResponse>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/patient", patientModel);
        return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
    }

    /// <summary>
    /// Gets the pre consent.
    /// </summary>
    /// <param name="rightHIID">HIID of the patient's right instrument. Set to null or empty if just one instrument is fitted.</param>
    /// <param name="leftHIID">HIID of the patient's left instrument. Set to null or empty if just one instrument is fitted.</param>
    /// <param name="countryCode">Country Code of the patient 2-digit Alpha ex. US = United States, CA = Canada</param>
    /// <param name="stateCode">State Code of the patient 2-digit Alpha ex. NY = New York, TX = Texas</param>
    /// <returns>Pre-Consent details</returns>
    internal async Task<ConsentModel> GetPreConsentAsync(string rightHIID, string leftHIID, string countryCode, string stateCode)
    {
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        // Both HIIDs are always added, so a one-sided fitting sends the other side as null or
        // empty.
        queryParameters.Add("RightHIID", rightHIID);
        queryParameters.Add("LeftHIID", leftHIID);
        queryParameters.Add("CountryCode", countryCode);
        // A blank or whitespace state code is left out entirely.
        if (!string.IsNullOrWhiteSpace(stateCode))
        {
            queryParameters.Add("StateCode", stateCode);
        }
        var result = await HttpHelperMethods.GetDataAsync<ConsentModel>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/consent/GetPreConsent", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result is not null ? result : null);
    }

    #endregion

    #region RFU

    /// <summary>
    /// Gets the RFU release notes for a given RFUID and language code.
    /// </summary>
    /// <param name="languageCode">language code of the release notes</param>
    /// <param name="firmwareID">firmwareID for which the release notes needed</param>
    /// <returns>RFU release notes</returns>
    internal async Task<RFUReleaseNotesDataModel> GetRFUReleaseNotesAsync(string languageCode, int firmwareID)
    {
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        queryParameters.Add("languageCode", languageCode);
        queryParameters.Add("firmwareID", firmwareID.ToString());
        var result = await HttpHelperMethods.GetDataAsync<RFUReleaseNotesDataModel>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/rfu", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result is not null ? result : null);
    }

    /// <summary>
    /// Check to see if a given HI fitted is subjected to RFU, local upgrade or no new FW is available.
    /// </summary>
    /// <param name="hiRight">right hearing instrument data model for which the RFU status has to be identified.</param>
    /// <param name="hiLeft">left hearing instrument data model for which the RFU status has to be identified.</param>
    /// <returns>RFU Status</returns>
    internal async Task<System.Collections.Generic.List<RemoteFirmwareUpdateDataModel>> GetRFUHIStatusAsync(HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft)
    {
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        if (hiRight != null)
        {
            // The _1 suffix carries the right instrument and _2 the left. The FittingID is sent
            // with each side.
            queryParameters.Add("HIID_1", hiRight.HIID);
            queryParameters.Add("BTAddress_1", hiRight.BTAddress);
            queryParameters.Add("FittingID_1", hiRight.LastFittedID.ToString());
        }
        if (hiLeft != null)
        {
            queryParameters.Add("HIID_2", hiLeft.HIID);
            queryParameters.Add("BTAddress_2", hiLeft.BTAddress);
            queryParameters.Add("FittingID_2", hiLeft.LastFittedID.ToString());
        }
        var result = await HttpHelperMethods.GetDataAsync<RemoteFirmwareUpdateDataModelCollection>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/hi/rfu", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result?.RFUs);
    }

    /// <summary>
    /// Gets the list of firmware released on or after the given date.
    /// </summary>
    /// <param name="releaseDate">earliest date to consider</param>
    /// <returns>List of Released Firmware.</returns>
    public async Task<System.Collections.Generic.List<FirmwareModel>> GetAllReleasedFirmwaresAsync(DateTimeOffset releaseDate)
    {
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        // Only the lower bound is sent, in UTC 'Z' format.
        queryParameters.Add("releaseDate", releaseDate.UtcDateTime.ToString(_DateFormat, CultureInfo.InvariantCulture));
        var result = await HttpHelperMethods.GetDataAsync<FirmwareModelCollection>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/rfu/list", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result?.Firmwares);
    }

    /// <summary>
    /// Gets the package for given RFUID.
    /// </summary>
    /// <param name="RFUID">ID of the package</param>
    /// <returns>RFU package</returns>
    internal async Task<RemoteFirmwareUpdateDataModel> DownloadRFUAsync(string RFUID)
    {
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        queryParameters.Add("RFUID", RFUID);
        var result = await HttpHelperMethods.GetDataAsync<RemoteFirmwareUpdateDataModel>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/rfu/package", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result is not null ? result : null);
    }

    /// <summary>
    /// GEt the RFU package for the given patient and its hearing instruments given.
    /// </summary>
    /// <param name="PatientID">patient Id (optional)</param>
    /// <param name="hiRight">right hi data model </param>
    /// <param name="hiLeft">left hi data model </param>
    /// <returns>RFU packages</returns>
    internal async Task<System.Collections.Generic.List<RemoteFirmwareUpdateDataModel>> GetRFUListAsync(string PatientID, HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft)
    {
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        // Only null is checked here. An empty patient ID is still sent.
        if (PatientID != null)
        {
            queryParameters.Add("PatientID", PatientID);
        }
        if (hiRight != null)
        {
            queryParameters.Add("HIID_1", hiRight.HIID);
            queryParameters.Add("BTAddress_1", hiRight.BTAddress);
        }
        if (hiLeft != null)
        {
            queryParameters.Add("HIID_2", hiLeft.HIID);
            queryParameters.Add("BTAddress_2", hiLeft.BTAddress);
        }
        var result = await HttpHelperMethods.GetDataAsync<RemoteFirmwareUpdateDataModelCollection>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/rfu/package", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result?.RFUs);
    }

    /// <summary>
    /// Checks whether the remote firmware update service is available or not.
    /// </summary>
    /// <returns>Truth value if the remote firmware update service is available or not.</returns>
    internal async Task<bool> IsRemoteFirmwareUpdateServiceAvailableAsync()
    {
        var result = false;
        // The feature endpoint without parameters reports whether RFU is available at all. With an
        // instrument it reports eligibility for that device.
        result = await HttpHelperMethods.GetDataAsync<bool>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/rfu/feature");
        return HttpHelperMethods.ValidateAndThrow(result);
    }

    /// <summary>
    /// Checks whether the remote firmware update service could be performed on hearing instrument data given or not.
    /// </summary>
    /// <param name="hiData">hearing instrument data model</param>
    /// <returns>Truth value if the remote firmware update could be performed on hearing instrument data or not.</returns>
    internal async Task<bool> CanPerformRemoteFirmwareUpdateOnGivenHIAsync(HearingInstrumentDataModel hiData)
    {
        var result = false;
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        if (hiData != null)
        {
            queryParameters.Add("HIID", hiData.HIID);
            queryParameters.Add("BTAddress", hiData.BTAddress);
        }
        result = await HttpHelperMethods.GetDataAsync<bool>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/rfu/feature", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result);
    }

    #endregion

    #region FWL

    /// <summary>
    /// Retrieves the collection of available firmware names from the cloud API for the specified product category and
    /// country.
    /// </summary>
    /// <param name="brandId">The identifier of the device brand used to filter the firmware list.</param>
    /// <param name="countryCode">The country code used to filter the firmware list.</param>
    /// <returns>A FirmwareCollection containing the firmware names available for the specified device brand and country.</returns>
    internal async Task<FirmwareCollection> GetFirmwareNames(byte brandId, string countryCode)
    {
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>
        {
            { "brandId", brandId.ToString() },
            { "countryCode", countryCode }
        };
        // The firmware list is requested without a bearer token, so it works before login.
        var result = await HttpHelperMethods.GetDataAsync<FirmwareCollection>(null, AuthenticationType.NA, $"ixdetor/api/firmware", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result is not null ? result : null);
    }

    /// <summary>
    /// Retrieves the firmware file with the specified name.
    /// </summary>
    /// <param name="fileName">The name of the firmware file to retrieve. Cannot be null or empty.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the <see cref="FirmwareFile"/>
    /// object representing the requested firmware file.</returns>
    internal async Task<FirmwareFile> GetFirmwareFile(string fileName)
    {
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>
        {
            { "fileName", fileName }
        };
        // The file is fetched anonymously from the same firmware endpoint, selected by the
        // fileName key instead of brand and country.
        var result = await HttpHelperMethods.GetDataAsync<FirmwareFile>(null, AuthenticationType.NA, $"ixdetor/api/firmware", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result is not null ? result : null);
    }

    #endregion

    #region PatientDetails

    /// <summary>
    /// Updates the patient details.
    /// </summary>
    /// <param name="patient">Details of the patient such as First Name, Last Name.</param>
    /// <returns>Response indicating update sucess or failure.</returns>
    internal async Task<bool> UpdatePatientDetailsAsync(PatientModel patient)
    {
        var result = await HttpHelperMethods.PutDataAsync<PatientModel, ServiceResponse>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/patient/details", patient);
        return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
    }

    #endregion

    #region Callano pairing

    /// <summary>
    /// Gets the paired instrument information using the Callano pairing integration.
    /// </summary>
    /// <param name="hiModelData">hearing instrument data model</param>
    /// <returns>Callano paired state and RSL instrument data</returns>
    internal async Task<CallanoPairingInfoModel> GetCallanoPairingInformation(HearingInstrumentDataModel hiModelData)
    {
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        if (hiModelData != null)
        {
            queryParameters.Add("HIID", hiModelData.HIID);
            queryParameters.Add("BTAddress", hiModelData.BTAddress);
        }
        var result = await HttpHelperMethods.GetDataAsync<CallanoPairingInfoModel>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/hi/callanopairing", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result is not null ? result : null);
    }

    #endregion

    #region FittingSoftwareProducts

    /// <summary>
    /// Get all  available software products the user has access to
    /// </summary>
    /// <returns>Collection of JALLERIX products</returns>
    internal async Task<System.Collections.Generic.List<JALLERIXApplicationProduct>> GetAllFittingSoftwareProductsAsync()
    {
        var result = await HttpHelperMethods.GetDataAsync<JALLERIXApplicationProductCollection>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/fswapplications");
        return HttpHelperMethods.ValidateAndThrow(result?.JALLERIXApplications);
    }

    #endregion

    #region remote tuning ratings

    /// <summary>
    /// Gets the fitting rating
    /// </summary>
    /// <param name="rftId">Remote fitting ID</param>
    /// <returns>rating details</returns>
    internal async Task<RemoteFineTuningRatingsModel> GetFittingRatingAsync(string rftId)
    {
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        queryParameters.Add("RFTID", rftId);
        var result = await HttpHelperMethods.GetDataAsync<RemoteFineTuningRatingsModel>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/rft/ratings", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result is not null ? result : null);
    }

    /// <summary>
    /// Updates the rating object with whether it is hidden from the HCP or not.
    /// </summary>
    /// <param name="RftID">Remote fitting ID</param>
    /// <param name="status">visibility status</param>
    /// <returns>status whether the visibility is updated or not</returns>
    internal async Task<Boolean> UpdateFittingRatingVisibilityAsync(string RftID, VisibilityStatus status)
    {
        var rating = new RemoteFineTuningRatingsModel() { RFTID = RftID, Visibility = status };
        var result = await HttpHelperMethods.PutDataAsync<RemoteFineTuningRatingsModel, ServiceResponse>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/rft/ratings", rating);
        return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
    }

    #endregion

    #region Telekey

    /// <summary>
    /// Obtains the cloud service to obtain Telekey and Session Code.
    /// </summary>
    /// <param name="storeID">The id of the store to which the store belongs.</param>
    /// <param name="hiModel">Data structure containing HIID, BTAddress and serial number.</param>
    /// <param name="patientID">PatientID. Optional</param>
    /// <returns>Telekey and RFT session code </returns>
    internal async Task<TeleKey> GetTelekeyInfoAsync(string storeID, HearingInstrumentDataModel hiModel, string patientID = null)
    {
        var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
        queryParameters.Add("StoreID", storeID);
        // The patient ID is added even when it is null.
        queryParameters.Add("PatientID", patientID);
        if (hiModel != null)
        {
            queryParameters.Add("HIID", hiModel.HIID);
            queryParameters.Add("BTAddress", hiModel.BTAddress);
            // LastFittedID is sent only together with an instrument.
            queryParameters.Add("LastFittedID", hiModel.LastFittedID.ToString());
        }
        var result = await HttpHelperMethods.GetDataAsync<TeleKey>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/telekey", queryParameters);
        return HttpHelperMethods.ValidateAndThrow(result is not null ? result : null);
    }

    #endregion

    #region RemoteFineTuning
    /// <summary>
    /// Delete Test Remote Fine Tuning files.
    /// </summary>
    /// <param name="rightHIID">right hearing instrument id.</param>
    /// <param name="leftHIID">left hearing instrument id.</param>
    /// <returns>If Deleted successfully or not.</returns>
    internal async Task<Boolean> DeleteTestRemoteFinetuningData(string rightHIID, string leftHIID)
    {
        // The delete is sent only for this exact pair of instrument IDs, with fixed Bluetooth
        // addresses. Any other pair returns false without a request.
        if (rightHIID == "eO_xtgUOQh09Wd9Ln6lKRnFGiS8" && leftHIID == "6NaDOo1xI8pvwVCuICl2MttUHbQ")
        {
            var queryParameters = new System.Collections.Generic.Dictionary<string, string>();
            queryParameters.Add("RightHIID", rightHIID);
            queryParameters.Add("RightBTAddress", "fKFdLLFd");
            queryParameters.Add("LeftHIID", leftHIID);
            queryParameters.Add("LeftBTAddress", "fKFdLLFu");
            var result = await HttpHelperMethods.DeleteDataAsync<ServiceResponse>(_Token.AccessTokenChars, AuthenticationType.Bearer, $"ixdetor/api/rft", queryParameters);
            // A missing response counts as failure, the same as a response that is not a success.
            return HttpHelperMethods.ValidateAndThrow(result != null ? result.IsSuccess() : false);
        }
        return false;
    }
    #endregion


    #region IDisposable implementation

    /// <summary>
    /// No resources are released here. Disposing only marks the instance as disposed, and the
    /// shared static token is left as it is.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            disposedValue = true;
        }
    }

    /// <summary>
    /// Calls the virtual overload so that subclasses can add cleanup.
    /// </summary>
    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
    }

    #endregion IDisposable implementation
}
