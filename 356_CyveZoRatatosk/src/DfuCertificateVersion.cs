/*
 * Names one DFU certificate version, Version1, with value 1.
 */
namespace CyveZo.Ratatosk
{
    public enum DfuCertificateVersion
    {
        Version1 = 1
    }
}
