using CommandLine;
using DRANOZA.SqlCeToSQLiteMigration.Core.CommandLine;
using CyveZo.XPlatform.Encryption.Extensions;
using System;
using System.ComponentModel;

namespace DRANOZA.SQLiteManager.SEE.CommandLine;

/// <summary>
/// Represents the command-line options specific to changing database passwords, extending the base options with new password fields.
/// </summary>
/// <remarks>
/// This class is used when the "change-password" verb is invoked. It provides options for specifying a new password (base64 encoded),
/// along with all base options inherited from <see cref="BaseOptions"/>. The class implements IDisposable to securely clear
/// sensitive password data when disposed.
/// </remarks>
[Verb("change-password", HelpText = "Change the password of the database.")]
public class ChangePasswordOptions : BaseOptions, IDisposable
{
    /// <summary>
    /// Gets or sets the new password as a base64-encoded string.
    /// </summary>
    [Option("new-password", HelpText = "New password (base64 encoded).")]
    [TypeConverter(typeof(ByteArrayConverter))]
    public string NewPassword
    {
        // Decoded the same way as Password, so an empty value means the key will be removed.
        get => Convert.ToBase64String(NewPasswordBytes ?? []);
        set
        {
            NewPasswordBytes = Convert.FromBase64String(value ?? string.Empty);
            value.Clear();
        }
    }

    /// <summary>
    /// Releases allresources used by the current instance and securely clears sensitive password data.
    /// </summary>
    /// <remarks>
    /// This method first releases resources by calling the base <see cref="Dispose"/> implementation, then
    /// clears the <see cref="NewPasswordBytes"/> array by securely zeroing out its contents. This ensures that sensitive
    /// password data is not left in memory after disposal, helping to prevent security issues such as memory leaks
    /// of confidential information.
    /// </remarks>
    public override void Dispose()
    {
        // The base class clears the current password and the license strings first; the new
        // password is cleared after that.
        base.Dispose();

        if (NewPasswordBytes == null)
            return;
        // The array is cleared in place, so this must run only after the password change and its
        // verification have finished.
        NewPasswordBytes.Clear();
    }

    /// <summary>
    /// Gets the new password as a byte array.
    /// </summary>
    public byte[] NewPasswordBytes { get; private set; } = [];
}
