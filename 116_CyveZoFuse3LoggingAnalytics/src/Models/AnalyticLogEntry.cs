/*
 * Describes one analytics log record. It adds process, assembly and context fields to
 * BaseLogEntry, and each field has an explicit camelCase JSON name. Free-form event data is held
 * as a JObject and can be read back as a string dictionary. Equality combines the base entry's
 * equality with a field-by-field comparison, while the hash comes from the base alone.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyveZo.Fuse3.Logging.Models;
using System;
using System.Collections.Generic;

namespace CyveZo.Fuse3.Logging.Analytics.Models
{
    public class AnalyticLogEntry : BaseLogEntry, IEquatable<AnalyticLogEntry>
    {
        [JsonProperty("stackTrace")]
        public string StackTrace { get; set; }

        [JsonProperty("appDomain")]
        public string AppDomain { get; set; }

        [JsonProperty("assemblyVersion")]
        public string AssemblyVersion { get; set; }

        [JsonProperty("assemblyFileVersion")]
        public string AssemblyFileVersion { get; set; }

        [JsonProperty("processName")]
        public string ProcessName { get; set; }

        [JsonProperty("machineId")]
        public string MachineId { get; set; }

        [JsonProperty("sessionId")]
        public string SessionId { get; set; }

        [JsonProperty("clientId")]
        public string ClientId { get; set; }

        [JsonProperty("environment")]
        public string Environment { get; set; }

        [JsonProperty("application")]
        public string Application { get; set; }

        [JsonProperty("market")]
        public string Market { get; set; }

        [JsonProperty("brand")]
        public string Brand { get; set; }

        [JsonProperty("eventProperties")]
        public JObject EventProperties { get; set; }

        /// <summary>
        /// Returns null when there are no event properties or when they cannot be converted to
        /// string values; the conversion error is swallowed.
        /// </summary>
        public IDictionary<string, string> GetEventPropertiesAsDictionary()
        {
            IDictionary<string, string> dictionary = null;

            if (EventProperties != null)
            {
                try
                {
                    dictionary = EventProperties.ToObject<Dictionary<string, string>>();
                }
                catch { }
            }

            return dictionary;
        }

        public override bool Equals(object obj)
        {
            // A non-AnalyticLogEntry or null argument gives false; otherwise the comparison runs
            // from the other object's side.
            return (obj as AnalyticLogEntry)?.Equals(this) ?? false;
        }

        public override int GetHashCode()
        {
            // Fields compared only in the typed Equals do not affect the hash, so entries that
            // differ in them can share a hash code.
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return base.Message;
        }

        public bool Equals(AnalyticLogEntry other)
        {
            // String fields use value equality; base.Equals runs first, and the field checks are
            // skipped if it returns false.
            return base.Equals(other) &&
                   StackTrace == other.StackTrace &&
                   AppDomain == other.AppDomain &&
                   AssemblyVersion == other.AssemblyVersion &&
                   AssemblyFileVersion == other.AssemblyFileVersion &&
                   ProcessName == other.ProcessName &&
                   MachineId == other.MachineId &&
                   ClientId == other.ClientId &&
                   Environment == other.Environment &&
                   Market == other.Market &&
                   Brand == other.Brand &&
                   EventProperties == other.EventProperties;
        }
    }
}
