using Newtonsoft.Json;

namespace CyveZo.Fuse3.Analytics.Data.Models
{
    /// <summary>
    /// Represents an action analytics item.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class ActionAnalyticsItem : IdAnalyticsItem
    {

    }
}
