namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    /// Holds the device properties read for one connected USB device; the identifier getters parse
    /// HardwareId.
    /// </summary>
    public struct USBDevice
    {
        const string VENDOR_ID = "VID_";
        const string PRODUCT_ID = "PID_";
        const string REVISION_ID = "REV_";
        const string MULTIPLE_INTERFACE_ID = "MI_";

        #region USB Properties

        public string Address { get; set; }
        public string BusNumber { get; set; }
        public string BusTypeGuid { get; set; }
        public string Capabilities { get; set; }
        public string Characteristics { get; set; }
        public string Class { get; set; }
        public string ClassGUID { get; set; }
        public string CompatibleIds { get; set; }
        public string ConfigFlags { get; set; }
        public string DeviceDescription { get; set; }
        public string DevicePowerData { get; set; }
        public string DeviceType { get; set; }
        public string Driver { get; set; }
        public string EnumeratorName { get; set; }
        public string Exclusive { get; set; }
        public string FriendlyName { get; set; }
        public string HardwareId { get; set; }
        public string InstallState { get; set; }
        public string LegacyBusType { get; set; }
        public string LocationInformation { get; set; }
        public string LocationPath { get; set; }
        public string LowerFilters { get; set; }
        public string Manufacturer { get; set; }
        public string PhysicalDeviceObjectName { get; set; }
        public string RemovalPolicy { get; set; }
        public string RemovalPolicyHardwareDefault { get; set; }
        public string RemovalPolicyOverride { get; set; }
        public string Security { get; set; }
        public string SecurityDescriptor { get; set; }
        public string Service { get; set; }
        public string UINumber { get; set; }
        public string UINumberDescription { get; set; }
        public string UpperFilters { get; set; }

        #endregion

        /// <summary>
        /// Returns the four characters after the first occurrence of idType, or two when only two
        /// or three remain, or null when idType is absent or fewer than two characters follow.
        /// Matching is case-sensitive. Example: "USB\VID_1234&amp;PID_5678&amp;MI_00" gives "1234"
        /// for "VID_" and "00" for "MI_".
        /// </summary>
        private string GetIdFromHardwareId(string idType)
        {
            string id = null;

            if (!string.IsNullOrWhiteSpace(HardwareId) && !string.IsNullOrWhiteSpace(idType)
                                                       && HardwareId.Contains(idType))
            {
                // IndexOf finds the first occurrence only, so a prefix repeated later in
                // HardwareId is ignored.
                int idSearchResult = HardwareId.IndexOf(idType) + idType.Length;
                if (idSearchResult + 4 <= HardwareId.Length)
                {
                    // Four characters are taken even if a separator follows sooner, so a shorter
                    // field such as "MI_00&..." yields "00&." instead of "00".
                    id = HardwareId.Substring(idSearchResult, 4);
                }
                else if (idSearchResult + 2 <= HardwareId.Length)
                {
                    id = HardwareId.Substring(idSearchResult, 2);
                }
            }

            return id;
        }

        public string GetVenderId()
        {
            return GetIdFromHardwareId(VENDOR_ID);
        }

        public string GetProductId()
        {
            return GetIdFromHardwareId(PRODUCT_ID);
        }

        public string GetRevisionId()
        {
            return GetIdFromHardwareId(REVISION_ID);
        }

        public string GetMultipleInterfaceId()
        {
            return GetIdFromHardwareId(MULTIPLE_INTERFACE_ID);
        }

        /// <summary>
        /// Exact, case-sensitive comparison; a null id never matches, even when the device has no
        /// vendor id.
        /// </summary>
        public bool IsVendorIdMatch(string id)
        {
            if (id == null)
            {
                return false;
            }

            return GetVenderId() == id;
        }

        /// <summary>
        /// Substring test on the parsed id, so "12" is contained in "1234"; an empty id matches any
        /// device that has a vendor id.
        /// </summary>
        public bool IsVendorIdContained(string id)
        {
            string devVenderId = GetVenderId();
            if (id == null || devVenderId == null)
            {
                return false;
            }

            return devVenderId.Contains(id);
        }

        public bool IsProductIdMatch(string id)
        {
            if (id == null)
            {
                return false;
            }

            return GetProductId() == id;
        }

        public bool IsProductIdContained(string id)
        {
            string devProductId = GetProductId();
            if (id == null || devProductId == null)
            {
                return false;
            }

            return devProductId.Contains(id);
        }

        public bool IsRevisionIdMatch(string id)
        {
            if (id == null)
            {
                return false;
            }

            return GetRevisionId() == id;
        }

        public bool IsRevisionIdContained(string id)
        {
            string devRevisionId = GetRevisionId();
            if (id == null || devRevisionId == null)
            {
                return false;
            }

            return devRevisionId.Contains(id);
        }

        public bool IsMultipleInterfaceIdMatch(string id)
        {
            if (id == null)
            {
                return false;
            }

            return GetMultipleInterfaceId() == id;
        }

        public bool IsMultipleInterfaceIdContained(string id)
        {
            string devMiId = GetMultipleInterfaceId();
            if (id == null || devMiId == null)
            {
                return false;
            }

            return devMiId.Contains(id);
        }

        /// <summary>
        /// True only when both the vendor and the product id match exactly.
        /// </summary>
        public bool IsVendorAndProductIdMatch(string venderId, string productId)
        {
            return IsVendorIdMatch(venderId) && IsProductIdMatch(productId);
        }
    }
}
