/*
 * Numbers the certificate kinds with explicit values 1 through 17; no member has the value 0.
 */
namespace CyveZo.Ratatosk
{
    public enum CertificateTypes
    {
        /// <summary>
        /// Explicit numbers keep each value fixed if members are reordered or added.
        /// </summary>
        DeviceFamily = 1,
        Firmware = 2,
        Hybrid = 3,
        AirLink2CFitting = 4,
        AirLink2SFitting = 5,
        Tablet1Fitting = 6,
        Tablet2Fitting = 7,
        SecuritySettings = 8,
        AirLinkRAndDCertificate = 9,
        AirLinkFirmwareCertificate = 10,
        PricePointAndTimeCertificate = 11,
        RftCommonPackageCertificate = 12,
        RfuCommonPackageCertificate = 13,
        InProductionCertificate = 14,
        InServiceRepairCertificate = 15,
        AccDeviceCertificate = 16,
        DfuCertificate = 17
    }
}
