using System;
using System.Text;


namespace CyveZo.Ratatosk.Communication.Authentication
{
    /// <summary>
    /// Represents the metadata associated with a stored credential.
    /// </summary>
    public class CredentialMetadata
    {
        /// <summary>
        /// Gets the Key Version, a version of a group of key indices.
        /// </summary>
        public ushort KeyVersion { get; }

        /// <summary>
        /// Gets the Key Index, a key index for a credential type.
        /// </summary>
        public ushort KeyIndex { get; }

        /// <summary>
        /// Gets the Fitting Type, a fitting type like Left Right.
        /// </summary>
        public ushort FittingType { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CredentialMetadata"/> class.
        /// </summary>
        /// <param name="keyVersion">Gets the Key Version, a version of a group of key indices.</param>
        /// <param name="keyIndex">Gets the Key Index, a key index for a credential type.</param>
        /// <param name="fittingType">Gets the Fitting Type, a fitting type like Left Right.</param>
        public CredentialMetadata(ushort keyVersion, ushort keyIndex, ushort fittingType)
        {
            KeyVersion = keyVersion;
            KeyIndex = keyIndex;
            FittingType = fittingType;
        }

        /// <summary>
        /// This does not check other for null. It is only reached from Equals(object), after the
        /// null and type checks.
        /// </summary>
        protected bool Equals(CredentialMetadata other)
        {
            return KeyVersion == other.KeyVersion && KeyIndex == other.KeyIndex && FittingType == other.FittingType;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // This is an exact runtime type match, so a derived instance never equals a base
            // instance with the same fields.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((CredentialMetadata)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = KeyVersion.GetHashCode();
                hashCode = (hashCode * 397) ^ KeyIndex.GetHashCode();
                hashCode = (hashCode * 397) ^ FittingType.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Formats the Credential meta data to a string.
        /// </summary>
        /// <param name="credentialMetadata">Is the array of credential meta data to convert to a printable string format.</param>
        /// <returns>Returns the formatted string.</returns>
        public static string FormatCredentialsToString(CredentialMetadata[] credentialMetadata)
        {
            if (credentialMetadata == null)
            {
                throw new ArgumentNullException(nameof(credentialMetadata));
            }

            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Version Key-Index  Type");
            builder.AppendLine("=======================");
            // An empty array prints a placeholder line, so a log never shows a header with no rows
            // under it.
            if (credentialMetadata.Length == 0)
            {
                builder.AppendLine("No credentials");
            }            
            else
            {
                // A null element in the array throws NullReferenceException when its properties
                // are read.
                foreach (var metadata in credentialMetadata)
                {
                    // The widths match the header: "{0,-6}" plus two spaces fills "Version " (8
                    // chars), and "{1,-10}" plus one space fills "Key-Index  " (11 chars).
                    // FittingType is a plain ushort here, so it prints as a decimal number, not an
                    // enum name.
                    builder.AppendFormat("{0,-6}  {1,-10} {2}{3}",
                        metadata.KeyVersion,
                        metadata.KeyIndex,
                        metadata.FittingType,
                        Environment.NewLine
                    );
                }
            }
            return builder.ToString();
        }


        public override string ToString()
        {
            return $"KeyVersion: {KeyVersion}, KeyIndex: {KeyIndex}, FittingType: {FittingType}";
        }
    }
}
