/*
 * Describes a USB device by vendor, product, revision and interface identifier strings and formats
 * them as one USB\VID_…&PID_…&REV_…&MI_… string. The collection is a plain list of such
 * descriptions, with an extra constructor that copies an existing sequence.
 */
namespace CyveZo.Fuse2.UICommon
{
	using System.Collections.Generic;

	public class USBConfiguration
    {
		public string? VendorID { get; set; }
		public string? ProductID { get; set; }
		public string? RevisionID { get; set; }
		public string? MultipleInterfaceID { get; set; }

        public USBConfiguration() { }

        public override string ToString()
        {
            // Null parts become empty, e.g. VendorID "1234" alone gives
            // "USB\VID_1234&PID_&REV_&MI_".
            return
                $"USB\\VID_{VendorID ?? string.Empty}&PID_{ProductID ?? string.Empty}&REV_{RevisionID ?? string.Empty}&MI_{MultipleInterfaceID ?? string.Empty}";

        }
    }

    public class USBConfigurationCollection : List<USBConfiguration>
    {
        public USBConfigurationCollection() : base() { }
        /// <summary>
        /// Copies the given items into the new list; a null sequence makes List&lt;T&gt; throw
        /// ArgumentNullException.
        /// </summary>
        public USBConfigurationCollection(IEnumerable<USBConfiguration> collection) : base(collection) { }
    }
}
