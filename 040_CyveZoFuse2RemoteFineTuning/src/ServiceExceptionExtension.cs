/*
 * Converts cloud failures into values the client can log or act on. ServiceException errors, keyed
 * by error-code strings, are either logged one by one or turned into an ErrorCodes value by
 * matching the first key against enum descriptions or names. ErrorCodes values and HTTP status
 * codes are mapped to login, unauthorized and cloud status enums through fixed switch tables, and
 * no method keeps state.
 */
namespace CyveZo.Fuse2.RemoteFineTuning;

using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Reflection;
using Fuse3.Exceptions;
using Fuse3.Logging;
using XPlatform.Helpers;

public static class ServiceExceptionExtension
{
    /// <summary>
    /// Logs one InvalidOperationException per entry; for example, key "E1" with value "bad" gives
    /// "Error Code E1. Description = bad". A null exception or null error table logs nothing.
    /// </summary>
    public static void LogException(this ServiceException svcEx)
    {
        if (svcEx?.Errors != null)
        {
            foreach (var key in svcEx.Errors.Keys)
            {
                var desc = "Error Code " + key + ". Description = " + svcEx.Errors[key];
                CyveZoLogger.Instance.LogXPlatformException(
                    new InvalidOperationException(desc));
            }
        }
    }

    /// <summary>
    /// Codes not listed, such as 500, map to Unreachable.
    /// </summary>
    public static ResultStatus ToLoginStatus(this HttpStatusCode statusCode)
    {
        // The initial value is always overwritten, because the default case covers every code not
        // listed.
        var ret = ResultStatus.Accepted;
        switch (statusCode)
        {
            // Only 100, 200 and 202 count as accepted. Another success code such as 201 Created
            // falls to the default and maps to Unreachable.
            case HttpStatusCode.Continue:
            case HttpStatusCode.OK:
            case HttpStatusCode.Accepted:
                ret = ResultStatus.Accepted;
                break;
            case HttpStatusCode.Unauthorized:
                ret = ResultStatus.Unauthorized;
                break;
            // These listed codes share the default branch and give the same result as unlisted
            // ones.
            case HttpStatusCode.BadRequest:
            case HttpStatusCode.Forbidden:
            case HttpStatusCode.NotFound:
            case HttpStatusCode.BadGateway:
            case HttpStatusCode.ServiceUnavailable:
            default:
                ret = ResultStatus.Unreachable;
                break;
        }

        return ret;
    }
    public static UnauthorizedStates UnauthorizedStateToLoginStatus(this ErrorCodes errorCode)
    {
        // Any code without a case below returns None.
        var ret = UnauthorizedStates.None;
        switch (errorCode)
        {
            case ErrorCodes.ERR_SEC_USER_INVALID:
                ret = UnauthorizedStates.Invalid;
                break;
            case ErrorCodes.ERR_SEC_USER_INACTIVE:
                ret = UnauthorizedStates.Inactive;
                break;
            case ErrorCodes.ERR_SEC_USER_LOCKED:
                ret = UnauthorizedStates.Locked;
                break;
            case ErrorCodes.ERR_SEC_USER_PRIVACY:
                ret = UnauthorizedStates.PrivacyNotAccepted;
                break;
            case ErrorCodes.ERR_SEC_NOT_AUTHORIZED:
                ret = UnauthorizedStates.UserNotAuthorized;
                break;
            case ErrorCodes.ERR_SEC_EXPIRED_LICENSE:
                ret = UnauthorizedStates.ExpiredLicense;
                break;
            case ErrorCodes.ERR_SEC_REVOKED_LICENSE:
                ret = UnauthorizedStates.RevokedLicense;
                break;
            case ErrorCodes.ERR_SEC_ACCESS_FORBIDDEN:
                ret = UnauthorizedStates.AccessForbidden;
                break;
            case ErrorCodes.ERR_SEC_TRUSTED_BOND_FAILED_FOR_HI:
                ret = UnauthorizedStates.TrustedBondFailedForHI;
                break;
            case ErrorCodes.ERR_SEC_PARTNER_TOKEN_INVALID:
                ret = UnauthorizedStates.PartnerTokenInvalid;
                break;
            case ErrorCodes.ERR_SEC_PARTNER_USER_LOGIN_NOT_ALLOWED:
                ret = UnauthorizedStates.PartnerUserLoginNotAllowed;
                break;
        }

        return ret;
    }

    public static CloudStatus ToCloudStatus(this HttpStatusCode statusCode)
    {
        // Unknown is never returned, because the default branch sends every other code to Down.
        // For example, 403 gives Down and 401 gives AuthenticationRequired.
        var ret = CloudStatus.Unknown;
        switch (statusCode)
        {
            case HttpStatusCode.Continue:
            case HttpStatusCode.OK:
            case HttpStatusCode.Accepted:
                ret = CloudStatus.Up;
                break;
            case HttpStatusCode.Unauthorized:
                ret = CloudStatus.AuthenticationRequired;
                break;
            default:
                ret = CloudStatus.Down;
                break;
        }

        return ret;
    }

    public static ErrorCodes GetFirstErrorCode(this ServiceException svcEx)
    {
        // Only the first key is used; with a null exception or null error table the key passed on
        // is null.
        var firstKey = svcEx?.Errors?.Keys?.FirstOrDefault();
        var errorCode = GetValueFromDescription<ErrorCodes>(firstKey);
        return errorCode;
    }
    
    /// <summary>
    /// A field carrying a DescriptionAttribute matches only on that description, never on its name,
    /// while other fields match on their name. The comparison is exact and case-sensitive: a field
    /// named A with Description "X" matches "X" but not "A".
    /// </summary>
    private static T GetValueFromDescription<T>(string description)
    {
        var type = typeof(T);
        if (!type.IsEnum) throw new InvalidOperationException();
        foreach (var field in type.GetFields())
            if (Attribute.GetCustomAttribute(field,
                    typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
            {
                if (attribute.Description == description)
                    return (T)field.GetValue(null);
            }
            else
            {
                if (field.Name == description)
                    return (T)field.GetValue(null);
            }

        // No match yields default(T), the enum's zero value.
        return default;
    }
}
