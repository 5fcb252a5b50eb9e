using System.Runtime.Serialization;
using Newtonsoft.Json;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse3.OpenTok.Common
{
    /// <summary>
    /// Open Tok Stream Property
    /// </summary>
    [JsonConverter(typeof(StringNullableEnumConverter))]
    public enum OpenTokStreamProperty
    {
        /// <summary>
        /// hasAudio
        /// </summary>
        [EnumMember(Value = "hasAudio")]
        HasAudio,

        /// <summary>
        /// hasVideo
        /// </summary>
        [EnumMember(Value = "hasVideo")]
        HasVideo,

        /// <summary>
        /// videoDimensions
        /// </summary>
        [EnumMember(Value = "videoDimensions")]
        VideoDimensions,

        /// <summary>
        /// Undefinded
        /// </summary>
        [EnumMember(Value = "Undefined")]
        Undefinded
    }
}
