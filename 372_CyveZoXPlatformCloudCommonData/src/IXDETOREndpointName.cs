/*
 * Compile-time URN string constants for service, portal and data API endpoint names.
 */
namespace CyveZo.XPlatform.CloudCommonData
{
    public struct IXDETOREndpointName
    {
        public const string Service = "urn:ixdetor:services";
        public const string Portal = "urn:ixdetor:portal";
        public const string DataAPI = "urn:jallerix:dataapi";        
    }
}
