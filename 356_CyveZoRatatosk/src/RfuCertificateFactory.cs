using System;

// ReSharper disable CheckNamespace
namespace CyveZo.Ratatosk
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Rfu certificate factory based on the version number
    /// </summary>
    internal class RfuCertificateFactory
    {
        /// <summary>
        /// Returns the certificate version based on version number
        /// </summary>
        /// <param name="certificateVersion">Certificate version</param>
        /// <returns>Certificate version</returns>
        public RfuCertificate GetCertificate(ushort certificateVersion)
        {
            try
            {
                switch ((RfuCertificateVersionEnum)certificateVersion)
                {
                    case RfuCertificateVersionEnum.Version1:
                        return new RfuCertificateVersion1();

                    case RfuCertificateVersionEnum.Version2:
                        return new RfuCertificateVersion2();

                    case RfuCertificateVersionEnum.Version3:
                        return new RfuCertificateVersion3();

                    case RfuCertificateVersionEnum.Version4:
                        return new RfuCertificateVersion4();

                    default:
                        // Values outside the four known versions end here.
                        throw new ArgumentOutOfRangeException(string.Format("Not supported {0} version: {1}", typeof(RfuCertificate).Name, certificateVersion));
                }
            }
            catch (Exception ex)
            {
                // This also catches the throw in the default branch, so callers always see an
                // ArgumentOutOfRangeException whose message includes the inner exception's text.
                throw new ArgumentOutOfRangeException(string.Format("Error getting {0}, {1}", typeof(RfuCertificate).Name, ex));
            }
        }
    }
}
