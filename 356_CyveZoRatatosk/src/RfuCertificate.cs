using System;

// ReSharper disable CheckNamespace
namespace CyveZo.Ratatosk
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Rfu certificate class.
    /// </summary>
    public abstract class RfuCertificate : Certificate
    {
        /// <summary>
        /// Length of the hash in bytes.
        /// </summary>
        protected const int HashLengthInBytes = 32;
        
        /// <summary>
        /// Gets or sets rfu package type.
        /// </summary>
        [CLSCompliant(false)]
        public ushort RfuPackageType { get; set; }

        /// <summary>
        /// Gets or sets platform.
        /// </summary>
        [CLSCompliant(false)]
        public ushort Platform { get; set; }

        /// <summary>
        /// Gets or sets hash.
        /// </summary>
        public byte[] Hash { get; set; }

        /// <summary>
        /// Gets or sets the documented (public) certificate version.
        /// </summary>
        [CLSCompliant(false)]
        public new ushort CertificateVersion
        {
            get
            {
                return base.CertificateVersion;
            }

            set
            {
                // The version can be set once, while it is 0; after that only the same value is
                // accepted. Each subclass constructor sets its own version, so a certificate
                // cannot be switched to another layout.
                if (base.CertificateVersion == 0)
                {
                    base.CertificateVersion = value;
                }
                else if (base.CertificateVersion != value)
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Validates the version value.
        /// </summary>
        /// <param name="value">Value to validate.</param>
        /// <param name="versionLength">Expected length of version.</param>
        /// <param name="versionName">Name of version property being validated.</param>
        [CLSCompliant(false)]
        protected void ValidateVersionValue(byte[] value, int versionLength, string versionName)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // Minimum and maximum are both versionLength, so only an exact length passes.
            ValidateRange(Convert.ToUInt32(value.Length), Convert.ToUInt32(versionLength), Convert.ToUInt32(versionLength), versionName);
        }
    }
}
