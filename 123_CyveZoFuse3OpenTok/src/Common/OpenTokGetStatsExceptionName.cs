using System.Runtime.Serialization;
using Newtonsoft.Json;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse3.OpenTok.Common
{
    /// <summary>
    /// Open Tok Get Stats Exception Name
    /// </summary>
    [JsonConverter(typeof(StringNullableEnumConverter))]
    public enum OpenTokGetStatsExceptionName
    {
        /// <summary>
        /// Not Connected
        /// </summary>
        [EnumMember(Value = "OT_NOT_CONNECTED")]
        OT_NOT_CONNECTED,

        /// <summary>
        /// Undefinded
        /// </summary>
        [EnumMember(Value = "Undefined")]
        Undefinded
    }
}
