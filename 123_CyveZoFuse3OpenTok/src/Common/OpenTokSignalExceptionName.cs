using System.Runtime.Serialization;
using Newtonsoft.Json;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse3.OpenTok.Common
{
    /// <summary>
    /// Open Tok Signal Exception Name
    /// </summary>
    [JsonConverter(typeof(StringNullableEnumConverter))]
    public enum OpenTokSignalExceptionName
    {
        /// <summary>
        /// Invalid Parameter
        /// </summary>
        [EnumMember(Value = "OT_INVALID_PARAMETER")]
        OT_INVALID_PARAMETER,

        /// <summary>
        /// Not Connected
        /// </summary>
        [EnumMember(Value = "OT_NOT_CONNECTED")]
        OT_NOT_CONNECTED,

        /// <summary>
        /// Not Found
        /// </summary>
        [EnumMember(Value = "OT_NOT_FOUND")]
        OT_NOT_FOUND,

        /// <summary>
        /// Limit Exceeded
        /// </summary>
        [EnumMember(Value = "OT_RATE_LIMIT_EXCEEDED")]
        OT_RATE_LIMIT_EXCEEDED,

        /// <summary>
        /// Undefinded
        /// </summary>
        [EnumMember(Value = "Undefined")]
        Undefinded
    }
}
