namespace CyveZo.Ratatosk
{
    /// <summary>
    /// The versions of the RFU certificate payload, as stored in the certificate's version field.
    /// </summary>
    public enum RfuCertificateVersionEnum : ushort
    {
        Version1 = 1,
        Version2 = 2,
        Version3 = 3,
        Version4 = 4,
    }
}
