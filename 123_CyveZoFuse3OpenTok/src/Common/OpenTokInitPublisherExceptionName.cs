using System.Runtime.Serialization;
using Newtonsoft.Json;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse3.OpenTok.Common
{
    /// <summary>
    /// Open Tok Init Publisher Exception Name
    /// </summary>
    [JsonConverter(typeof(StringNullableEnumConverter))]
    public enum OpenTokInitPublisherExceptionName
    {
        /// <summary>
        /// Hard Ware Unavailable
        /// </summary>
        [EnumMember(Value = "OT_HARDWARE_UNAVAILABLE")]
        OT_HARDWARE_UNAVAILABLE,

        /// <summary>
        /// Invalid Parameter
        /// </summary>
        [EnumMember(Value = "OT_INVALID_PARAMETER")]
        OT_INVALID_PARAMETER,

        /// <summary>
        /// Media Err Aborted
        /// </summary>
        [EnumMember(Value = "OT_MEDIA_ERR_ABORTED")]
        OT_MEDIA_ERR_ABORTED,

        /// <summary>
        /// Media Err Decode
        /// </summary>
        [EnumMember(Value = "OT_MEDIA_ERR_DECODE")]
        OT_MEDIA_ERR_DECODE,

        /// <summary>
        /// Media Err Network
        /// </summary>
        [EnumMember(Value = "OT_MEDIA_ERR_NETWORK")]
        OT_MEDIA_ERR_NETWORK,

        /// <summary>
        /// Media Err Src Not Supported
        /// </summary>
        [EnumMember(Value = "OT_MEDIA_ERR_SRC_NOT_SUPPORTED")]
        OT_MEDIA_ERR_SRC_NOT_SUPPORTED,

        /// <summary>
        /// Not Supported
        /// </summary>
        [EnumMember(Value = "OT_NOT_SUPPORTED")]
        OT_NOT_SUPPORTED,

        /// <summary>
        /// No Devices Found
        /// </summary>
        [EnumMember(Value = "OT_NO_DEVICES_FOUND")]
        OT_NO_DEVICES_FOUND,

        /// <summary>
        /// No Valid Constraints
        /// </summary>
        [EnumMember(Value = "OT_NO_VALID_CONSTRAINTS")]
        OT_NO_VALID_CONSTRAINTS,

        /// <summary>
        /// Screen Sharing Not Supported
        /// </summary>
        [EnumMember(Value = "OT_SCREEN_SHARING_NOT_SUPPORTED")]
        OT_SCREEN_SHARING_NOT_SUPPORTED,

        /// <summary>
        /// Screen Sharing Extension Not Registered
        /// </summary>
        [EnumMember(Value = "OT_SCREEN_SHARING_EXTENSION_NOT_REGISTERED")]
        OT_SCREEN_SHARING_EXTENSION_NOT_REGISTERED,

        /// <summary>
        /// Screen Sharing Extension Not Installed
        /// </summary>
        [EnumMember(Value = "OT_SCREEN_SHARING_EXTENSION_NOT_INSTALLED")]
        OT_SCREEN_SHARING_EXTENSION_NOT_INSTALLED,

        /// <summary>
        /// Undefinded
        /// </summary>
        [EnumMember(Value = "Undefined")]
        Undefinded
    }
}
