namespace DRANOZA.Fitting.DeviceStorage.Common
{
    /// <summary>
    /// How the HcpId bytes of the patient consent area are read: an 8-byte hex id or a 16-byte GUID.
    /// </summary>
    public enum HcpIdType : byte
    {
        Ssid = 0,
        Guid = 1,
    }
}
