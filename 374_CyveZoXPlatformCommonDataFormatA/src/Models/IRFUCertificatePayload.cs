/*
 * Exposes a certificate payload's package hash and header version, its raw byte form, and an
 * obsolete initializer taking RFUCertificatePayLoadData.
 */
using System;
using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    public interface IRFUCertificatePayload
    {
        byte[] PackageHash { get; set; }
        CertificateHeaderVersions CertificateHeaderVersion { get; set; }

        byte[] GetRawBytes();

        [Obsolete]
        void InitializeMembers(RFUCertificatePayLoadData payload);
    }
}
