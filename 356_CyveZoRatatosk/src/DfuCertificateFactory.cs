/*
 * Picks a DfuCertificate subclass for a certificate version number. Versions 0 and 1 both give
 * DfuCertificateVersion1, and any other value ends in ArgumentOutOfRangeException.
 */
using System;

namespace CyveZo.Ratatosk
{
    internal class DfuCertificateFactory
    {
        public DfuCertificate GetCertificate(ushort certificateVersion)
        {
            // Version 0 is treated as version 1.
            if (certificateVersion == 0)
            {
                return new DfuCertificateVersion1();
            }

            try
            {
                switch (certificateVersion)
                {
                    case 1:
                        return new DfuCertificateVersion1();
                    default:
                        throw new ArgumentOutOfRangeException($"Not supported {nameof(DfuCertificate)} version: {certificateVersion}");
                }
            }
            catch (Exception e)
            {
                // Any failure, including the unsupported-version throw just above, is rethrown as
                // ArgumentOutOfRangeException with the caught exception's text embedded.
                throw new ArgumentOutOfRangeException($"Error getting {nameof(DfuCertificate)}, {e}");
            }
        }
    }
}
