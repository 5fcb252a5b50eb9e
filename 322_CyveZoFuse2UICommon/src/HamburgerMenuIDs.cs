/*
 * String ids for hamburger menu groups; each value is the field name in PascalCase, such as
 * "ClientLocation" for CLIENTLOCATION, and matching by text uses these values, not the upper-case
 * field names.
 */
namespace CyveZo.Fuse2.UICommon
{
    public static class HamburgerMenuIDs
    {
        public const string CLIENTLOCATION = "ClientLocation";
        public const string INSTRUMENTSLOCATION = "InstrumentsLocation";
        public const string FITTINGLOCATION = "FittingLocation";
        public const string HELPSLOCATION = "HelpsLocation";
        public const string NOTIFICATIONSLOCATION = "NotificationsLocation";
        public const string OTHERLOCATION = "OtherLocation";
    }
}
