/*
 * Plain data bag naming a product, serial number, ear side and desired ID.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.DomainSupport
{
    public class ReconfigureWorkItem
    {

        public Product Product { get; set; }
        public string SerialNumber { get; set; }
        public EarSide EarSide { get; set; }
        public string DesiredID { get; set; }
    }
}
