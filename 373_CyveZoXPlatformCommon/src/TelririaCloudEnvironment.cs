/*
 * Cloud environments keying SubscriptionKeys.Telriria; the zero value is the default.
 */
namespace CyveZo.XPlatform.Common
{
    public enum TelririaCloudEnvironment
    {
        Undefinded = 0,
        Staging,
        Production
    }
}
