/*
 * Bundles the firmware certificate with an optional NVRAM layout item whose certificate must be a
 * DfuCertificate. A null firmware certificate is rejected, and DfuCertificate is worked out from
 * the stored item on each read.
 */
using System;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Ratatosk.DeviceUpdate
{
    [CLSCompliant(false)]
    public sealed class CertificateConfiguration
    {
        public CertificateConfiguration(Certificate firmwareCertificate, CertificateLayoutItem dfuCertificateLayoutItem = null)
        {
            // Assigned before the check, because the DfuCertificate property reads through this
            // property and would be null otherwise.
            DfuCertificateLayoutItem = dfuCertificateLayoutItem;

            if (DfuCertificateLayoutItem != null && DfuCertificate == null)
            {
                throw new InvalidOperationException("dfuCertificateLayoutItem does not contain a DfuCertificate");
            }

            FirmwareCertificate = firmwareCertificate ?? throw new ArgumentNullException(nameof(firmwareCertificate));
        }

        public CertificateLayoutItem DfuCertificateLayoutItem { get; }

        public Certificate FirmwareCertificate { get; }

        public DfuCertificate DfuCertificate => DfuCertificateLayoutItem?.Certificate as DfuCertificate;
    }
}
