/*
 * Names the two organizations used by TargetOrganization tags; GN is 0, so it is the default.
 */
namespace CyveZo.XPlatform.BleIdentifier.Organization
{
    public enum Organizations
    {
        GN = 0,
        Callano = 1
    }
}
