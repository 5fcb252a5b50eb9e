/*
 * Model of an appSettings section whose entries serialize as repeated add elements in XML and an
 * "add" array in JSON.
 */
using System.Xml.Serialization;

using Newtonsoft.Json;

using System.Text.Json.Serialization;

namespace CyveZo.XPlatform.Configuration.Models; 

public class AppConfigAppSettings
{
    [XmlElement("add")]
    [JsonProperty("add")]
    [JsonPropertyName("add")]
    public List<AppConfigKeyValuePair> Add { get; set; }
}
