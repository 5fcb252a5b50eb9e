/*
 * Holds the command-line options for an SEE destination. It extends the SqlCipher destination
 * options with a required license ID and entity, plus optional old and new passwords given in
 * base64. Each text value the parser sets is stored in another form: license values as
 * SecureString properties and passwords as decoded byte arrays. The string getters rebuild text
 * from those stores, and Dispose releases them after the base class.
 */
using System;
using System.ComponentModel;
using System.Security;

using CommandLine;

using CyveZo.XPlatform.Encryption.Extensions;

namespace DRANOZA.SqlCeToSQLiteMigration.Core.CommandLine
{
    public class SqlSEEDestinationOptions : SqlCipherDestinationOptions
    {

        [Option("license-id", Required = true, HelpText = "License ID.")]
        public required string LicenseId
        {
            // Reads go through the SecureString property, so no plain-text field backs this value.
            get => LicenseIdSecureString.ToUnsecureString();
            set
            {
                LicenseIdSecureString = value.ToSecureString();
                value.Clear();
            }
        }

        [Option("license-entity", Required = true, HelpText = "License Entity.")]
        public required string LicenseEntity
        {
            get => LicenseEntitySecureString.ToUnsecureString();
            set
            {
                LicenseEntitySecureString = value.ToSecureString();
                value.Clear();
            }
        }


        [Option("old-see-password", HelpText = "Old SEE password (base64 encoded).")]
        [TypeConverter(typeof(ByteArrayConverter))]
        public string OldSeePassword
        {
            get => Convert.ToBase64String(OldSeePasswordBytes ?? []);
            set
            {
                // A null value is decoded as an empty string, giving an empty array. For example,
                // "AQI=" becomes the bytes {1, 2}, and the getter turns them back into "AQI=".
                OldSeePasswordBytes = Convert.FromBase64String(value ?? string.Empty);
                value.Clear();
            }
        }

        [Option("new-see-password", HelpText = "New SEE password (base64 encoded).")]
        [TypeConverter(typeof(ByteArrayConverter))]
        public string NewSeePassword
        {
            // A null byte array reads as an empty array, so the getter returns an empty string
            // rather than failing.
            get => Convert.ToBase64String(NewSeePasswordBytes ?? []);
            set
            {
                NewSeePasswordBytes = Convert.FromBase64String(value ?? string.Empty);
                value.Clear();
            }
        }

        public SecureString LicenseIdSecureString { get; private set; }
        public SecureString LicenseEntitySecureString { get; private set; }

        /// <summary>
        /// These start as empty arrays, so the getters and Dispose have an array even when the
        /// option is not given.
        /// </summary>
        public byte[] OldSeePasswordBytes { get; private set; } = [];
        public byte[] NewSeePasswordBytes { get; private set; } = [];

        public override void Dispose()
        {
            // Base cleanup runs first, and then this class's own stores. The null checks cover
            // license strings that were never set.
            base.Dispose();
            LicenseIdSecureString?.Dispose();
            LicenseEntitySecureString?.Dispose();
            OldSeePasswordBytes?.Clear();
            NewSeePasswordBytes?.Clear();
        }
    }
}
