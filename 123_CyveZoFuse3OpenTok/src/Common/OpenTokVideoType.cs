using System.Runtime.Serialization;
using Newtonsoft.Json;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse3.OpenTok.Common
{
    /// <summary>
    /// Open Tok Video Type
    /// </summary>
    [JsonConverter(typeof(StringNullableEnumConverter))]
    public enum OpenTokVideoType
    {
        /// <summary>
        /// Camera
        /// </summary>
        [EnumMember(Value = "camera")]
        Camera,

        /// <summary>
        /// Screen
        /// </summary>
        [EnumMember(Value = "screen")]
        Screen,

        /// <summary>
        /// Custom
        /// </summary>
        [EnumMember(Value = "custom")]
        Custom,

        /// <summary>
        /// Undefinded
        /// </summary>
        [EnumMember(Value = "Undefined")]
        Undefinded
    }
}
