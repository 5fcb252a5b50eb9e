using System.Runtime.Serialization;
using Newtonsoft.Json;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse3.OpenTok.Common
{
    /// <summary>
    /// Open Tok Publisher Exception Name
    /// </summary>
    [JsonConverter(typeof(StringNullableEnumConverter))]
    public enum OpenTokPublishExceptionName
    {
        /// <summary>
        /// Chrome Microphone Acquisition Error
        /// </summary>
        [EnumMember(Value = "OT_CHROME_MICROPHONE_ACQUISITION_ERROR")]
        OT_CHROME_MICROPHONE_ACQUISITION_ERROR,

        /// <summary>
        /// Constraints Not Satisfied
        /// </summary>
        [EnumMember(Value = "OT_CONSTRAINTS_NOT_SATISFIED")]
        OT_CONSTRAINTS_NOT_SATISFIED,

        /// <summary>
        /// Create Peer Connection Failed
        /// </summary>
        [EnumMember(Value = "OT_CREATE_PEER_CONNECTION_FAILED")]
        OT_CREATE_PEER_CONNECTION_FAILED,

        /// <summary>
        /// Hard Ware Unavailable
        /// </summary>
        [EnumMember(Value = "OT_HARDWARE_UNAVAILABLE")]
        OT_HARDWARE_UNAVAILABLE,

        /// <summary>
        /// Ice Workflow Failed
        /// </summary>
        [EnumMember(Value = "OT_ICE_WORKFLOW_FAILED")]
        OT_ICE_WORKFLOW_FAILED,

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
        /// Not Connected
        /// </summary>
        [EnumMember(Value = "OT_NOT_CONNECTED")]
        OT_NOT_CONNECTED,

        /// <summary>
        /// Not Supported
        /// </summary>
        [EnumMember(Value = "OT_NOT_SUPPORTED")]
        OT_NOT_SUPPORTED,

        /// <summary>
        /// Permission Denied
        /// </summary>
        [EnumMember(Value = "OT_PERMISSION_DENIED")]
        OT_PERMISSION_DENIED,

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
        /// Set Remote Description Failed
        /// </summary>
        [EnumMember(Value = "OT_SET_REMOTE_DESCRIPTION_FAILED")]
        OT_SET_REMOTE_DESCRIPTION_FAILED,

        /// <summary>
        /// Stream Create Failed
        /// </summary>
        [EnumMember(Value = "OT_STREAM_CREATE_FAILED")]
        OT_STREAM_CREATE_FAILED,

        /// <summary>
        /// Timeout
        /// </summary>
        [EnumMember(Value = "OT_TIMEOUT")]
        OT_TIMEOUT,

        /// <summary>
        /// User Media Access Denied
        /// </summary>
        [EnumMember(Value = "OT_USER_MEDIA_ACCESS_DENIED")]
        OT_USER_MEDIA_ACCESS_DENIED,

        /// <summary>
        /// Unexpected Server Response
        /// </summary>
        [EnumMember(Value = "OT_UNEXPECTED_SERVER_RESPONSE")]
        OT_UNEXPECTED_SERVER_RESPONSE,

        /// <summary>
        /// Undefined
        /// </summary>
        [EnumMember(Value = "Undefined")]        
        Undefinded
    }
}
