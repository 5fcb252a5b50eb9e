/*
 * Builds database key strings by joining a caller prefix with a fixed word chosen from a
 * DatabaseSuffix value.
 */
using DRANOZA.Steganography.Common;

namespace DRANOZA.Steganography.Extensions;

public static class DatabaseSuffixExtensions
{
    /// <summary>
    /// For example, prefix "Image" with Salt gives "ImageSalt". NoExtension, or any value outside
    /// the named members, hits the default branch, so nothing is appended to the prefix.
    /// </summary>
    public static string ToDatabaseKey(this DatabaseSuffix databaseSuffix, string prefix = "")
    {
        return prefix + databaseSuffix.ToSuffixString();
    }

    private static string ToSuffixString(this DatabaseSuffix databaseSuffix) => databaseSuffix switch
                                                                                {
                                                                                    DatabaseSuffix.Value => "Value",
                                                                                    DatabaseSuffix.Password => "Password",
                                                                                    DatabaseSuffix.Salt => "Salt",
                                                                                    _ => string.Empty
                                                                                };
}
