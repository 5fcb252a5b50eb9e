/*
 * Names the suffixes that ToDatabaseKey appends to database key prefixes.
 */
using System.Text.Json.Serialization;

namespace DRANOZA.Steganography.Common;

public enum DatabaseSuffix
{
    Value,
    Password,
    Salt,
    NoExtension
}
