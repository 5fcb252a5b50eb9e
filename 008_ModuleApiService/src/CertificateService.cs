/*
 * Keeps a self-signed TLS certificate for a server name in the Root store and binds it to a range
 * of local HTTPS ports. CreateOrUpdateCertificate opens the store and finds certificates by
 * subject and friendly name. It makes a new one when none matches, none is in date with more than
 * seven days left, or an update is forced. It then generates an RSA certificate, removes expired
 * matches (or every match when forced), adds the new one and binds it. Binding runs netsh through
 * cmd.exe for each port, deleting the old binding first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Net;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using log4net;

namespace ModuleApiService
{
    /// <summary>
    /// Holds no state but the logger, so the one instance registered in the container serves both
    /// the hosted loop and the command-line paths.
    /// </summary>
    internal class CertificateService
    {
        private readonly ILog _log;

        // Only Windows lets a program add to the machine's Root store; elsewhere the user's Root store is used.
        private static readonly StoreLocation RootStoreLocation = OperatingSystem.IsWindows() ? StoreLocation.LocalMachine : StoreLocation.CurrentUser;

        public CertificateService(ILog log)
        {
            _log = log;
        }

        /// <summary>
        /// Returns true when a suitable certificate already exists or a new one was added and
        /// bound, and false only when generation yields null. The store stays open read-write for
        /// the whole call because lookup, removal and addition all happen inside the same using
        /// block.
        /// </summary>
        public bool CreateOrUpdateCertificate(string serverName, string friendlyName, bool forceUpdate)
        {
            _log.DebugFormat("CertificateService.CreateOrUpdateCertificate: ServerName: {0}, FriendlyName: {1}, ForceUpdate: {2}", serverName, friendlyName, forceUpdate);

            // Ensure the 'Root Certificate Authorities' store is used
            using (var store = new X509Store(StoreName.Root, RootStoreLocation))
            {
                store.Open(OpenFlags.ReadWrite);

                var existingCerts = FindMatchingCertificates(store, serverName, friendlyName);
                // Example: with forceUpdate false, a single match with 3 days left has no valid
                // match (3 is within 7), so a new certificate is made, while one with 30 days left
                // returns early. With no match at all, the empty list makes the condition true.
                var shouldCreateNewCertificate = forceUpdate || !existingCerts.Any() || !existingCerts.Any(IsCertificateValidAndNotExpiringSoon);

                if (!shouldCreateNewCertificate)
                {
                    _log.Debug("CertificateService.CreateOrUpdateCertificate: Valid certificate exists and is not expiring soon");
                    return true;
                }

                var newCert = GenerateCertificate(serverName, friendlyName);

                if (newCert == null)
                {
                    _log.Warn("CertificateService.CreateOrUpdateCertificate: New generated certificate is null");
                    return false;
                }

                // Only matches already past NotAfter are removed here, so an in-date match that
                // was merely near expiry stays in the store beside the new certificate unless
                // forceUpdate is set.
                var expiredCertificates = existingCerts.Where(cert => cert.NotAfter < DateTime.Now).ToList();
                foreach (var cert in expiredCertificates)
                {
                    _log.DebugFormat("CertificateService.CreateOrUpdateCertificate: Removing expired certificate - SubjectName: {0}, FriendlyName: {1}, NotBefore: {2}, NotAfter: {3}", cert.SubjectName, friendlyName, cert.NotBefore, cert.NotAfter);
                    store.Remove(cert);
                }

                // existingCerts was captured before the add, so the new certificate can never be
                // among those removed.
                if (forceUpdate)
                {
                    foreach (var cert in existingCerts)
                    {
                        _log.DebugFormat("CertificateService.CreateOrUpdateCertificate: Forced Removal of certificate - SubjectName: {0}, FriendlyName: {1}, NotBefore: {2}, NotAfter: {3}", cert.SubjectName, friendlyName, cert.NotBefore, cert.NotAfter);
                        store.Remove(cert);
                    }
                }
                // Added before binding because netsh refers to the certificate by thumbprint in
                // the Root store named in each binding.
                store.Add(newCert);
                _log.DebugFormat("CertificateService.CreateOrUpdateCertificate: Adding certificate - SubjectName: {0}, FriendlyName: {1}, NotBefore: {2}, NotAfter: {3}", newCert.SubjectName, friendlyName, newCert.NotBefore, newCert.NotAfter);
                BindCertificateToAllPorts(newCert);

                return true;
            }
        }


        /// <summary>
        /// Covers ports 5025 through 5049, which is 25 ports because 5050 is excluded, all under
        /// one fixed application id. Each port is unbound first so the add starts from no binding.
        /// Failures are only logged, so one failing port does not stop the loop.
        /// </summary>
        private void BindCertificateToAllPorts(X509Certificate2 certificate)
        {
            string appid = "3bbadb24-0b15-4d11-871f-9dbef14fa481";

            for (int port = 5025; port < 5050; port++)
            {
                UnBindCertificate(port);
                BindCertificate(certificate, port, StoreName.Root, appid);
            }
        }

        /// <summary>
        /// Generates first and then adds, without searching or removing, so repeated calls leave
        /// several matching certificates in the store. The validity window is the one given, or the
        /// default three years when either bound is missing.
        /// </summary>
        private bool CreateTestCertificate(string serverName, string friendlyName, bool bind, DateTimeOffset? notBefore = default, DateTimeOffset? notafter = default)
        {
            _log.DebugFormat("CertificateService.CreateTestCertificate: ServerName: {0}, FriendlyName: {1}, NotBefore: {2}, NotAfter: {3}", serverName, friendlyName, notBefore, notafter);

            // Generate a new certificate
            var newCert = GenerateCertificate(serverName, friendlyName, notBefore, notafter);

            if (newCert == null)
            {
                _log.Warn("CertificateService.CreateOrUpdateCertificate: New generated certificate is null");
                return false;
            }

            // Ensure the 'Root Certificate Authorities' store is used
            using (var store = new X509Store(StoreName.Root, RootStoreLocation))
            {
                store.Open(OpenFlags.ReadWrite);

                store.Add(newCert);
                _log.DebugFormat("CertificateService.CreateOrUpdateCertificate: Adding certificate - SubjectName: {0}, FriendlyName: {1}, NotBefore: {2}, NotAfter: {3}", newCert.SubjectName, friendlyName, newCert.NotBefore, newCert.NotAfter);

                if (bind)
                {
                    BindCertificateToAllPorts(newCert);
                }
                return true;
            }
        }

        private List<X509Certificate2> FindMatchingCertificates(X509Store store, string serverName, string friendlyName)
        {
            // The subject match is a substring test, so a name such as CN=localhost2 also matches
            // "localhost". The friendly name is set, and so compared, on Windows only.
            return store.Certificates.Where(cert =>
                cert.Subject.Contains("CN=" + serverName, StringComparison.OrdinalIgnoreCase) &&
                (!OperatingSystem.IsWindows() || cert.FriendlyName.Equals(friendlyName, StringComparison.OrdinalIgnoreCase))).ToList();
        }

        /// <summary>
        /// Seven days is the renewal margin. A certificate in its window with 10 days left passes,
        /// while one with 7 days or less fails. The logged day count is truncated.
        /// </summary>
        private bool IsCertificateValidAndNotExpiringSoon(X509Certificate2 cert)
        {
            var isValid = IsCertificateValid(cert) && !IsExpiringWithin(cert, TimeSpan.FromDays(7));
            if (isValid)
            {
                _log.DebugFormat("CertificateService.IsCertificateValidAndNotExpiringSoon: Valid certificate - expires in {0} days", (cert.NotAfter - DateTime.Now).Days);
            }
            return isValid;
        }

        private bool IsCertificateValid(X509Certificate2 cert)
        {
            // Both bounds are inclusive and are compared against local DateTime.Now, the same
            // local time in which X509Certificate2 reports NotBefore and NotAfter.
            return DateTime.Now >= cert.NotBefore && DateTime.Now <= cert.NotAfter;
        }

        private bool IsExpiringWithin(X509Certificate2 cert, TimeSpan timeSpan)
        {
            // An already expired certificate gives a negative span, which also counts as within
            // any non-negative timeSpan.
            return (cert.NotAfter - DateTime.Now) <= timeSpan;
        }

        /// <summary>
        /// A name counts as valid when IdnMapping can convert it to ASCII. A null name is caught
        /// too, because ArgumentNullException derives from ArgumentException.
        /// </summary>
        private bool IsValidDnsName(string machineName)
        {
            try
            {
                var idn = new IdnMapping();
                idn.GetAscii(machineName);
                _log.DebugFormat("CertificateService.IsValidDnsName: MachineName:'{0}' is considered valid", machineName);
                return true;
            }
            catch (ArgumentException)
            {
                _log.WarnFormat("'{0}' is not a valid DNS name and will be skipped.", machineName);
                return false;
            }
        }

        private X509Certificate2 GenerateCertificate(string serverName, string friendlyName, DateTimeOffset? notBefore = default, DateTimeOffset? notafter = default)
        {
            _log.Debug("CertificateService.GenerateCertificate: Enter");
            var san = new SubjectAlternativeNameBuilder();
            san.AddIpAddress(IPAddress.Loopback);
            san.AddIpAddress(IPAddress.IPv6Loopback);
            san.AddDnsName(serverName);

            //Get the machine name and check that it is a valid DNS name
            var machineName = Environment.MachineName;
            _log.DebugFormat("CertificateService.GenerateCertificate: MachineName: {0}", machineName);
            IsValidDnsName(machineName);

            var subjectName = $"CN={serverName}";

            using (var rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest(subjectName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                // Marks the certificate as not a certificate authority, with the path length
                // constraint absent, and the extension as critical.
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DigitalSignature, true));
                // Restricts use to TLS server authentication.
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, true));
                request.CertificateExtensions.Add(san.Build(true)); // Update to mark as critical
                request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));

                X509Certificate2 cert;
                if (notBefore.HasValue && notafter.HasValue)
                {
                    cert = request.CreateSelfSigned(notBefore.Value, notafter.Value); // If using custom period
                }
                else
                {
                    cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(3));
                }

                if(OperatingSystem.IsWindows())
                {
                    // FriendlyName can be set only on Windows, which is why
                    // FindMatchingCertificates compares it only there.
                    cert.FriendlyName = friendlyName;
                }

                // Round-trips through PFX so the private key is reloaded as a persisted machine
                // key set. The key from CreateSelfSigned is tied to the rsa object that this using
                // block disposes.
                X509KeyStorageFlags x509 = X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet;
                var cert2 = new X509Certificate2(cert.Export(X509ContentType.Pfx, "<pfx-password>"), "<pfx-password>", x509);

                return cert2;
            }
        }

        private void UnBindCertificate(int port)
        {
            // Removes the binding for all IPv4 addresses on the port. A non-zero exit, as when
            // nothing was bound, is logged at debug level and otherwise ignored.
            var arg = $"http delete sslcert ipport=0.0.0.0:{port}";
            int exitCode = RunNetShCommand(arg);
            if (exitCode != 0)
            {
                _log.DebugFormat("CertificateService.UnBindCertificate: ExitCode:{0}, Port:{1}", exitCode, port);
            }
        }

        private void BindCertificate(X509Certificate2 certificate, int port, StoreName storeName, string appid)
        {
            var arg = $"http add sslcert ipport=0.0.0.0:{port} certstorename={storeName} certhash={certificate.Thumbprint} appid={{{appid}}}";
            int exitCode = RunNetShCommand(arg);
            if (exitCode != 0)
            {
                _log.DebugFormat("CertificateService.BindCertificate: ExitCode:{0}, Port:{1}, Thumbprint:{2}", exitCode, port, certificate.Thumbprint);
            }
        }

        private int RunNetShCommand(string argument)
        {
            // Runs netsh through cmd /c with a hidden window and blocks until it exits. Output is
            // not redirected, so the exit code is the only report of the outcome.
            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    FileName = "cmd.exe",
                    Arguments = $"/c netsh {argument}"
                }
            };
            process.Start();
            process.WaitForExit();
            return process.ExitCode;
        }

        /// <summary>
        /// Forces a new localhost certificate even when a valid one exists, removing every matching
        /// certificate first.
        /// </summary>
        internal void PerformRenewal()
        {
            _log.Debug("CertificateService.PerformRenewal: Enter");
            CreateOrUpdateCertificate("localhost", "ModuleApiProxy", true);
            _log.Debug("CertificateService.PerformRenewal: Leave");
        }

        /// <summary>
        /// Adds and binds a certificate valid from now for the given hours, without removing
        /// anything. With the 6 hours passed by --test it sits inside the seven-day margin, so if
        /// it is the only match, the next CreateOrUpdateCertificate call replaces it.
        /// </summary>
        internal void AddCertWithExpirationInHours(int hoursBeforeExpiration)
        {
            _log.Debug("CertificateService.AddCertWithExpirationInHours: Enter");
            _log.DebugFormat("CertificateService.AddCertWithExpirationInHours: hoursBeforeExpiration: {0}", hoursBeforeExpiration);
            var result = CreateTestCertificate("localhost", "ModuleApiProxy", true, DateTimeOffset.Now, DateTimeOffset.Now.AddHours(hoursBeforeExpiration));
            _log.DebugFormat("CertificateService.AddCertWithExpirationInHours: CreateOrUpdateCertificate: {0}", result);
            _log.Debug("CertificateService.AddCertWithExpirationInHours: Leave");
        }
    }
}
