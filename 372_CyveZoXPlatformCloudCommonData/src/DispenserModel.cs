/*
 * Holds a person's name, email and phone plus their StoreModel; no logic.
 */
namespace CyveZo.XPlatform.CloudCommonData
{
    public class DispenserModel
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string Phone { get; set; }
        public StoreModel Store { get; set; }
    }
}
