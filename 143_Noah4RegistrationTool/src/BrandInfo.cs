/*
 * Plain data holder pairing manufacturer and module ids with display and module names.
 */
namespace Noah4RegistrationTool
{
    public class BrandInfo
    {
        public int ManufacturerId { get; set; }
        public int ManufacturerModuleId { get; set; }
        public string DisplayName { get; set; }
        public string ModuleName { get; set; }
    }
}
