/*
 * Names unauthorized states with fixed numbers from 0 to 11, and None is 0, so None is also the
 * enum's default value.
 */
namespace CyveZo.Fuse2.RemoteFineTuning
{
    public enum UnauthorizedStates
    {
        None = 0,
        Invalid = 1,	    
        Inactive = 2,		    
        Locked = 3,		    
        PrivacyNotAccepted = 4,
        UserNotAuthorized = 5,	    
        ExpiredLicense = 6,		    
        RevokedLicense = 7,		    
        AccessForbidden = 8,
        TrustedBondFailedForHI = 9,
        PartnerTokenInvalid = 10,
        PartnerUserLoginNotAllowed = 11
    }
}
