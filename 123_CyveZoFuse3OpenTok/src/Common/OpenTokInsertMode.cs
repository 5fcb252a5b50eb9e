using System.Runtime.Serialization;
using Newtonsoft.Json;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse3.OpenTok.Common
{
    /// <summary>
    /// Open Tok Insert Mode
    /// </summary>
    [JsonConverter(typeof(StringNullableEnumConverter))]
    public enum OpenTokInsertMode
    {
        /// <summary>
        /// Replace
        /// </summary>
        [EnumMember(Value = "replace")]
        Replace,

        /// <summary>
        /// After
        /// </summary>
        [EnumMember(Value = "after")]
        After,

        /// <summary>
        /// Before
        /// </summary>
        [EnumMember(Value = "before")]
        Before,

        /// <summary>
        /// Append
        /// </summary>
        [EnumMember(Value = "append")]
        Append,

        /// <summary>
        /// Undefinded
        /// </summary>
        [EnumMember(Value = "Undefined")]
        Undefinded
    }
}
