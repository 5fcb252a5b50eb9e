using System.Runtime.Serialization;
using Newtonsoft.Json;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse3.OpenTok.Common
{
    /// <summary>
    /// Open Tok Display Mode
    /// </summary>
    [JsonConverter(typeof(StringNullableEnumConverter))]
    public enum OpenTokNameDisplayMode
    {
        /// <summary>
        /// Auto
        /// </summary>
        [EnumMember(Value = "auto")]
        Auto,

        /// <summary>
        /// Off
        /// </summary>
        [EnumMember(Value = "off")]
        Off,

        /// <summary>
        /// On
        /// </summary>
        [EnumMember(Value = "on")]
        On,

        /// <summary>
        /// Undefined
        /// </summary>
        [EnumMember(Value = "Undefined")]
        Undefinded
    }
}
