using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.ResourceManaging;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Represents the certificate area of an internal IC-memory.
    /// </summary>
    public class CertificateLayoutItem : FixedSizeLayoutItem
    {
        private const string LayoutItemDisplayName = "CertificateLayoutArea"; // The display name of this layout item, will also be used as name in custom-data result.
        private const int InitialLayoutAddress = 0;
        private const int DefaultSizeInBytes = 1124;
        private const bool NoCrc = true;// Always without CRC

        private string fileName;
        private int certificateSizeInBytes = 0; // 0 indicates no certificate has been put yet

        /// <summary>
        /// Gets or sets the type of the certificate. Accessing the certificate will create a new default certificate with the present version unless already set. 
        /// </summary>
        public CertificateTypes CertificateType
        {
            // Each read of Certificate parses it anew from the raw bytes, so this getter returns a
            // fresh object every time.
            get { return this.Certificate.CertificateType; }
            set
            {
                if (this.Certificate.CertificateType != value)
                {
                    // Changing type keeps the current version but replaces the whole certificate
                    // with a new default one, discarding its content.
                    ushort oldVersion = this.Certificate.CertificateVersion;
                    this.Certificate = Certificate.GetCertificateInstance(value, oldVersion);
                }
            }
        }

        /// <summary>
        /// Gets or sets the certificate
        /// </summary>
        [CustomDataSerializer(typeof(CertificateSerializer))]
        public Certificate Certificate
        {
            get
            {
                // The whole fixed-size area, padding included, is handed to the parser.
                using (MemoryStream stream = new MemoryStream(this.RawContent.ToArray(), 0, this.RawContent.Count))
                {
                    return Certificate.Parse(stream);
                }
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                byte[] certificateData = value.ToBytes();
                // Recorded before the size check, so a too-large certificate still updates this
                // field even though the set then throws.
                this.certificateSizeInBytes = certificateData.Length;            
                // The layout item is always of a fixed size, that is larger than the certificates
                int paddingSize = this.RawContent.Count - certificateSizeInBytes;
                if (paddingSize < 0)
                {
                    throw new FirmwareException("The certificate data is larger than the allocated layout item length.");
                }
                // Zero padding fills the rest of the area so that bytes from a longer earlier
                // certificate never survive.
                IEnumerable<byte> paddedCertificateData = certificateData.Concat(Enumerable.Repeat((byte)0, paddingSize));
                this.SetRange(0, paddedCertificateData.ToArray());
            }
        }

        /// <summary>
        /// Gets or sets the filename of the <see cref="Certificate" />.
        /// </summary>
        [FilePath(Extension = ".bin", Description = "Certificate")]
        public string FileName
        {
            get
            {
                return this.fileName;
            }

            set
            {
                if (value != null)
                {
                    // Only the bare file name is kept; any directory part is dropped before the
                    // resource lookup.
                    this.fileName = Path.GetFileName(value);
                    try
                    {
                        string path = ResourceManager.LocateResource(this.fileName, ".bin");
                        using (var stream = ResourceManager.GetResourceStream(path))
                        {
                            Certificate parsedCertificate = Certificate.Parse(stream);
                            // Set the certificate. This will overwrite presently contained certificate.
                            this.Certificate = parsedCertificate;
                        }
                    }
                    catch (Exception x)
                    {
                        // Any failure, including a parse error or an oversized certificate, is
                        // reported as a missing file.
                        throw new FileNotFoundException("Could not find certificate file.", this.fileName, x);
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateLayoutItem"/> class, describing the
        /// layout of a certificate.
        /// </summary>
        public CertificateLayoutItem()
            : base(CertificateLayoutItem.LayoutItemDisplayName, CertificateLayoutItem.InitialLayoutAddress, CertificateLayoutItem.DefaultSizeInBytes, CertificateLayoutItem.NoCrc)
        {
            // Create a default firmware certificate (All zeros).
            this.Certificate = new FirmwareCertificate();
        }

        /// <summary>
        /// Gets an enumerable collection of key-value pairs containing layout specific display strings and their corresponding default values. 
        /// </summary>
        /// <returns>An enumerable collection of key-value pairs.</returns>
        /// <remarks>This is useful to get custom data from the units.</remarks>
        public override IEnumerable<KeyValuePair<string, object>> GetCustomData()
        {
            // The certificate is left out of custom data; it is meant to be rebuilt from FileName
            // instead.
            return base.GetCustomData().Where(k => k.Key != "Certificate"); // Special case because a certificate cannot know it it is encrypted. Only whoever created it can do that.
        }

        /// <summary>
        /// Sets (overrides) the collection of key-value pairs containing layout specific data. This implementation assumes that all the key
        /// comes from the <see cref="LayoutLanguage"/>, which is by design read-only. Thus it is not permitted to call this method with a key that is not preset
        /// from the <see cref="LayoutLanguage"/> object.
        /// </summary>
        /// <param name="pairs">The enumerable collection of key value pairs.</param>
        /// <exception cref="System.ArgumentException">Unexpected key is found in the collection of key-value pairs.</exception>
        /// <exception cref="System.FormatException">A value in the collection of  key-value pairs could not be parsed to the expected formatting.</exception>
        public override void SetCustomData(IEnumerable<KeyValuePair<string, object>> pairs)
        {
            // A serialized Certificate object is created when loading a certificate file. The serialized object
            // must be removed and not assigned to the certificate, since it will be destructed anyway.
            List<KeyValuePair<string, object>> guardedPairs = pairs.ToList();
            // The serialized certificate is dropped only when FileName is also present, since
            // setting FileName reloads the certificate from file.
            if (guardedPairs.Any(kp => kp.Key == "Certificate"))
            {
                if (guardedPairs.Any(kp => kp.Key == "FileName"))
                {
                    // Remove the serialized object
                    guardedPairs.RemoveAll(kp => kp.Key == "Certificate");
                }
            }
            base.SetCustomData(guardedPairs);
        }

        /// <summary>
        /// Sets (overrides) the collection of key-value pairs containing layout specific data. This implementation assumes that all the key
        /// comes from the <see cref="LayoutLanguage"/>, which is by design read-only. Thus it is not permitted to call this method with a key that is not preset
        /// from the <see cref="LayoutLanguage"/> object.
        /// </summary>
        /// <param name="pairs">The enumerable collection of key value pairs.</param>
        /// <exception cref="System.ArgumentException">Unexpected key is found in the collection of key-value pairs.</exception>
        /// <exception cref="System.FormatException">A value in the collection of  key-value pairs could not be parsed to the expected formatting.</exception>
        public override void SetCustomData(IEnumerable<KeyValuePair<string, string>> pairs)
        {
            // A serialized Certificate object is created when loading a certificate file. The serialized object
            // must be removed and not assigned to the certificate, since it will be destructed anyway.
            var guardedPairs = pairs.ToList();
            if (guardedPairs.Any(kp => kp.Key == "Certificate"))
            {
                if (guardedPairs.Any(kp => kp.Key == "FileName"))
                {
                    // Remove the serialized object
                    guardedPairs.RemoveAll(kp => kp.Key == "Certificate");
                }
            }
            base.SetCustomData(guardedPairs);
        }

        /// <summary>
        /// Resets the certificate, using the existing certificate type and certificate version presently contained in the certificate object.
        /// </summary>
        public void Reset()
        {
            // Version is read first because each Certificate read parses the raw bytes again.
            var version = this.Certificate.CertificateVersion;
            this.Certificate = Certificate.GetCertificateInstance(this.Certificate.CertificateType, version);
        }
    }
}
