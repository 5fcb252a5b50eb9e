/*
 * Describes a store by ID, name and number, with its TelekeyStatus and a StoreAddressModel
 * address.
 */
namespace CyveZo.XPlatform.CloudCommonData
{
    public class StoreModel
    {
        public string StoreID { get; set; }
        public string StoreName { get; set; }
        public string StoreNumber { get; set; }
        public TelekeyStatus TelekeyStatus { get; set; }
        public StoreAddressModel Address { get; set; }
    }
}
