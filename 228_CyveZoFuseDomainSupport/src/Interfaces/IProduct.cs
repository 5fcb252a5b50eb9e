/*
 * Contract for a product with an ID, driver version, custom flag and optional platform upgrade.
 */
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DomainSupport.Interfaces
{
    public interface IProduct
    {
        string ProductID { get; set; }
        bool IsCustom { get; }
        StringVersion Driver { get; set; }
        StringVersion GetDeviceName();
        IProduct GetPlatformUpgrade();
    }
}
