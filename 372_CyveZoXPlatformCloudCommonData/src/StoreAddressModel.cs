/*
 * Holds a postal address as two address lines plus city, state, zip code and country strings, with
 * no validation.
 */
namespace CyveZo.XPlatform.CloudCommonData
{
    public class StoreAddressModel
    {
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }
    }
}
