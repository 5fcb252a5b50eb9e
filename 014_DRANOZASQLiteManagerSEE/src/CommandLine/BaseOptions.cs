using CommandLine;
using DRANOZA.SqlCeToSQLiteMigration.Core.CommandLine;
using CyveZo.XPlatform.Encryption.Extensions;
using System;
using System.ComponentModel;
using System.Security;

namespace DRANOZA.SQLiteManager.SEE.CommandLine;

/// <summary>
/// Represents the base configuration options for cli command line executions.
/// </summary>
public abstract class BaseOptions : IDisposable
{
    /// <summary>
    /// Gets or sets the path to the database.
    /// </summary>
    [Option("database-path", Required = true, HelpText = "Path to the database.")]
    public required string DatabasePath { get; set; }

    /// <summary>
    /// Gets or sets the license identifier.
    /// </summary>
    [Option("license-id", Required = true, HelpText = "License ID.")]
    public required string LicenseId
    {
        // The getter turns the secure copy back into a plain string on each read.
        get => LicenseIdSecureString.ToUnsecureString(false);
        set
        {
            // The SecureString is the copy that is kept; the parsed string is cleared right after
            // it is copied.
            LicenseIdSecureString = value.ToSecureString();
            value.Clear();
        }
    }

    /// <summary>
    /// Gets or sets the license entity.
    /// </summary>
    [Option("license-entity", Required = true, HelpText = "License Entity.")]
    public required string LicenseEntity
    {
        get => LicenseEntitySecureString.ToUnsecureString(false);
        set
        {
            LicenseEntitySecureString = value.ToSecureString();
            value.Clear();
        }
    }

    /// <summary>
    /// Gets or sets the password used to access or authenticate the resource.
    /// </summary>
    /// <remarks>
    /// The setter clears the provided value from memory after decoding it.
    /// Ensure that sensitive data is handled securely and that passwords are not logged or exposed inadvertently.
    /// </remarks>

    [Option("password", HelpText = "password (base64 encoded).")]
    [TypeConverter(typeof(ByteArrayConverter))]
    public string Password
    {
        // An empty password gives an empty Base64 string.
        get => Convert.ToBase64String(PasswordBytes ?? []);
        set
        {
            // A null value decodes to an empty array; invalid Base64 throws FormatException while
            // the options are parsed.
            PasswordBytes = Convert.FromBase64String(value ?? string.Empty);
            value.Clear();
        }
    }

    /// <summary>
    /// Gets a value indicating whether the current process is running in debug mode.
    /// </summary>
    [Option("idebug", Default = false, Hidden = true)]
    public bool? IsDebug { get; set; } = false;

    /// <summary>
    /// Gets the decoded password as a byte array derived from the Base64 string representation.
    /// </summary>
    public byte[] PasswordBytes { get; private set; } = [];

    /// <summary>
    /// Gets the secure string representation of the license identifier.
    /// </summary>
    public SecureString LicenseIdSecureString { get; private set; }

    /// <summary>
    /// Gets the secure string representation of the license entity.
    /// </summary>
    public SecureString LicenseEntitySecureString { get; private set; }

    /// <summary>
    /// Releases allresources used by the current instance, including any contained <see cref="SecureString"/> and password data.
    /// </summary>
    public virtual void Dispose()
    {
        // Null checks cover instances whose license options were never set.
        LicenseIdSecureString?.Dispose();
        LicenseEntitySecureString?.Dispose();

        if (PasswordBytes == null)
            return;
        // The array is cleared in place, so any code still holding a reference sees zeros.
        PasswordBytes.Clear();
    }
}
