/*
 * Short-backed login failure reasons, numbered 1 to 4 after an undefined zero.
 */
namespace CyveZo.XPlatform.CloudCommonData.Models
{
    public enum LoginError : short
    {
        undefined = 0,
        InvalidUsernameOrPassword,
        UserInactive,
        UserLocked,
        RefreshTokenInvalidOrExpired
    }
}
