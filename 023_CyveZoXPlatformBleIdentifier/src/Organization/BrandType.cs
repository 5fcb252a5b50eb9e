/*
 * Classifies a brand; NotSpecified is the zero default, and the values are implicit ints.
 */
namespace CyveZo.XPlatform.BleIdentifier.Organization {
    public enum BrandType {
        NotSpecified,
        MainBrand,
        KeyAccount
    }
}
