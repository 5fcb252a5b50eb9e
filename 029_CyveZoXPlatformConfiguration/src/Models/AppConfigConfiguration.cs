/*
 * Root model serialized as the XML configuration element, holding a single appSettings child named
 * the same in JSON.
 */
using System.Xml.Serialization;

using Newtonsoft.Json;

using System.Text.Json.Serialization;

namespace CyveZo.XPlatform.Configuration.Models; 

[XmlRoot("configuration")]
public class AppConfigConfiguration
{
    [XmlElement("appSettings")]
    [JsonProperty("appSettings")]
    [JsonPropertyName("appSettings")]
    public AppConfigAppSettings AppSettings { get; set; }
}
