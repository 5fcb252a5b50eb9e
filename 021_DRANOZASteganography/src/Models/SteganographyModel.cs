/*
 * Describes the JSON payload of a yek, with System.Text.Json names for its encrypted value,
 * password, salt and SQLite cipher options, and compares two payloads by content.
 */
using System.Text.Json.Serialization;
using CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Models;
using static System.Linq.Enumerable;

namespace DRANOZA.Steganography.Models;

public class SteganographyModel
{
    [JsonPropertyName("value")]
    public byte[]? Value { get; set; }

    [JsonPropertyName("password")]
    public byte[]? Password { get; set; }

    [JsonPropertyName("salt")]
    public byte[]? Salt { get; set; }

    [JsonPropertyName("sqliteOptions")]
    public SQLiteEncryptionOptions? Options { get; set; }

    /// <summary>
    /// Two nulls are equal and a single null is not; otherwise every byte array and every option
    /// must match.
    /// </summary>
    public static bool AreEqual(SteganographyModel? obj1, SteganographyModel? obj2)
    {
        if (obj1 == null || obj2 == null)
            return obj1 == null && obj2 == null;

        return
            AreByteArraysEqual(obj1.Value, obj2.Value) &&
            AreByteArraysEqual(obj1.Password, obj2.Password) &&
            AreByteArraysEqual(obj1.Salt, obj2.Salt) &&
            AreSqliteOptionsEqual(obj1.Options, obj2.Options);
    }

    private static bool AreByteArraysEqual(byte[]? arr1, byte[]? arr2)
    {
        if (arr1 == null || arr2 == null)
            return arr1 == null && arr2 == null;

        // SequenceEqual compares contents, so two distinct arrays holding the same bytes count as
        // equal.
        return arr1.SequenceEqual(arr2);
    }

    private static bool AreSqliteOptionsEqual(SQLiteEncryptionOptions? opt1, SQLiteEncryptionOptions? opt2)
    {
        if (opt1 == null || opt2 == null)
            return opt1 == null && opt2 == null;

        // Only these seven settings are compared, so any other members of the options type don't
        // affect the result.
        return 
            opt1.CipherHmacAlgorithm == opt2.CipherHmacAlgorithm &&
            opt1.CipherKdfAlgorithm == opt2.CipherKdfAlgorithm &&
            opt1.CipherPageSize == opt2.CipherPageSize &&
            opt1.JournalMode == opt2.JournalMode &&
            opt1.SynchronousMode == opt2.SynchronousMode &&
            opt1.TempStore == opt2.TempStore &&
            opt1.KdfIterations == opt2.KdfIterations;
    }
}
