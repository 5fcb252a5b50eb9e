using System.Runtime.Serialization;
using Newtonsoft.Json;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse3.OpenTok.Common
{
    /// <summary>
    /// Open Tok Resolution
    /// </summary>
    [JsonConverter(typeof(StringNullableEnumConverter))]
    public enum OpenTokResolution
    {
        /// <summary>
        /// 320x240
        /// </summary>
        [EnumMember(Value = "320x240")]
        W320xH240,

        /// <summary>
        /// 320x180
        /// </summary>
        [EnumMember(Value = "320x180")]
        W320xH180,

        /// <summary>
        /// 640x480
        /// </summary>
        [EnumMember(Value = "640x480")]
        W640xH480,

        /// <summary>
        /// 640x360
        /// </summary>
        [EnumMember(Value = "640x360")]
        W640xH360,

        /// <summary>
        /// 1280x720
        /// </summary>
        [EnumMember(Value = "1280x720")]
        W1280xH720,

        /// <summary>
        /// 1280x960
        /// </summary>
        [EnumMember(Value = "1280x960")]
        W1280xH960,

        /// <summary>
        /// Undefinded
        /// </summary>
        [EnumMember(Value = "Undefined")]
        Undefinded
    }
}
