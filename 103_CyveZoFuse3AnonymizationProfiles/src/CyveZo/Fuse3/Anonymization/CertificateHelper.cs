using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CyveZo.Fuse3.Anonymization;

/// <summary>
/// Finds the client certificate the data capture service accepts: one of the user's own
/// certificates, with its private key, valid now and meant for client authentication.
/// </summary>
internal static class CertificateHelper
{
    private const string ClientAuthenticationOid = "1.3.6.1.5.5.7.3.2";

    public static X509Certificate2 FetchClientCertificate()
    {
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadOnly);
        var certificate = store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false)
            .Where(c => c.HasPrivateKey)
            .FirstOrDefault(c => c.Extensions.OfType<X509EnhancedKeyUsageExtension>().Any(e => e.EnhancedKeyUsages[ClientAuthenticationOid] != null));
        return certificate ?? throw new CryptographicException("No client certificate for the data capture service.");
    }
}
