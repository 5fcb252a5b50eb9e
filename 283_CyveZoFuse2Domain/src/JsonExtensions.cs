/*
 * Writes any non-null object to a file as indented JSON with camelCase property names, ISO dates
 * and null values left out, creating the parent directory first if it is missing. A null object or
 * a blank path is ignored. Every exception from serializing or writing goes to the optional logger
 * and is otherwise swallowed, so callers cannot tell from the returned task whether the file was
 * written.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.IO;
using System.Threading.Tasks;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Domain
{
    public static class JsonExtensions
    {
        /// <summary>
        /// Serializes the given object and writes it to a file.
        /// </summary>
        /// <typeparam name="T">Given Type</typeparam>
        /// <param name="json">Json that need to save file.</param>
        /// <param name="fileName">the file will store.</param>
        /// <param name="cyvezoLogger">The cyvezo logger.</param>
        public static async Task ToJson<T>(this T json, string fileName, ICyveZoLogger cyvezoLogger = default)
        {
            if (json == null || string.IsNullOrWhiteSpace(fileName))
            {
                return;
            }

            try
            {
                var serializeText = JsonConvert.SerializeObject(json, InitializeJsonSerializerSettings());
                if (serializeText != null)
                {
                    var directory = Path.GetDirectoryName(fileName);
                    // A bare file name has no directory part, so no directory is created and the
                    // file is written relative to the current directory.
                    if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    await File.WriteAllTextAsync(fileName, serializeText);
                }
            }
            catch (Exception ex)
            {
                cyvezoLogger?.LogException(ex);
            }
        }

        /// <summary>
        /// Built fresh on each call; the CamelCaseNamingStrategy renames properties, e.g. FirstName
        /// is written as firstName.
        /// </summary>
        private static JsonSerializerSettings InitializeJsonSerializerSettings()
        {
            var jsonSerializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new DefaultContractResolver
                {
                    NamingStrategy = new CamelCaseNamingStrategy()
                },
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore
            };
            return jsonSerializerSettings;
        }
    }
}
