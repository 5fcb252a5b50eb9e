/*
 * One appSettings entry; Key and Value are XML attributes, and in JSON they use "@key" and
 * "@value" to mirror attribute naming.
 */
using System.Xml.Serialization;

using Newtonsoft.Json;

using System.Text.Json.Serialization;

namespace CyveZo.XPlatform.Configuration.Models; 

public class AppConfigKeyValuePair
{
    [XmlAttribute("key")]
    [JsonProperty("@key")]
    [JsonPropertyName("@key")]
    public string Key { get; set; }

    [XmlAttribute("value")]
    [JsonProperty("@value")]
    [JsonPropertyName("@value")]
    public string Value { get; set; }
}
