/*
 * Declares one lookup that returns an organization's BLE property set, and it accepts a null
 * organization.
 */
namespace CyveZo.XPlatform.BleIdentifier.Organization {
    public interface IOrganizationBlePropertiesHelper {
        IOrganizationBleProperties ReadOrganizationBleProperties(Organizations? organization);
    }
}
