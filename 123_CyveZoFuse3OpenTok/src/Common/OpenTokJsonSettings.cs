using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace CyveZo.Fuse3.OpenTok.Common;

/// <summary>
/// Sets camelCase serializations and null values handling for JsonConvert.
/// </summary>
public static class OpenTokJsonSettings
{
    /// <summary>
    /// One shared settings instance is used both to serialize and to deserialize. Property names go
    /// out in camelCase, and null properties are left out so that the receiving side falls back to
    /// its own defaults. Enums go through StringNullableEnumConverter.
    /// </summary>
    public static readonly JsonSerializerSettings JsonSerializerSettings =
        new()
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.Indented,
            Converters = new List<JsonConverter> { new StringNullableEnumConverter(true) },
        };

    /// <summary>
    /// Serializes an object to a JSON string and catches errors. Sets camelCase serialization.
    /// </summary>
    /// <param name="json">The object to serialize</param>
    /// <returns>The JSON string of the serialized object</returns>
    public static string? SafeSerializeOpenTokObject(object? json)
    {
        // Null is the only failure signal. It is returned for null input and for any exception
        // thrown while serializing.
        string? result = null;
        if (json != null)
        {
            try
            {
                // Any exception is swallowed here, so a caller cannot tell a null input from a
                // failed serialization.
                result = JsonConvert.SerializeObject(json, JsonSerializerSettings);
            }
            catch
            {
                // Do nothing
            }
        }

        return result;
    }

    /// <summary>
    /// Deserializes a string based json to an object and catches errors. Sets camelCase deserialization.
    /// </summary>
    /// <param name="json">The string to deserialize to an object.</param>
    /// <typeparam name="T">The type to deserialize to.</typeparam>
    /// <returns>The object of type T the json string was deserialized to.</returns>
    public static T? SafeDeserializeOpenTokObject<T>(string? json)
    {
        // For value types default is the zero value, not null, so a failed or empty parse of an
        // int comes back as 0.
        T? result = default;
        // Null, empty and whitespace-only strings are skipped without parsing and return the
        // default.
        if (!string.IsNullOrWhiteSpace(json))
        {
            try
            {
                // Malformed JSON or a type mismatch throws inside the try and ends with the
                // default result.
                result = JsonConvert.DeserializeObject<T>(json, JsonSerializerSettings);
            }
            catch
            {
                // Do nothing
            }
        }

        // Callers must check for null or default. A JSON "null" literal also deserializes to the
        // default.
        return result;
    }
}
