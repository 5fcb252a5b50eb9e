using System.Runtime.Serialization;
using Newtonsoft.Json;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse3.OpenTok.Common
{
    /// <summary>
    /// Open Tok Subscribe Exception Name
    /// </summary>
    [JsonConverter(typeof(StringNullableEnumConverter))]
    public enum OpenTokSubscribeExceptionName
    {
        /// <summary>
        /// Create Peer Connection Failed
        /// </summary>
        [EnumMember(Value = "OT_CREATE_PEER_CONNECTION_FAILED")]
        OT_CREATE_PEER_CONNECTION_FAILED,

        /// <summary>
        /// Disconnected
        /// </summary>
        [EnumMember(Value = "OT_DISCONNECTED")]
        OT_DISCONNECTED,

        /// <summary>
        /// Invalid Parameter
        /// </summary>
        [EnumMember(Value = "OT_INVALID_PARAMETER")]
        OT_INVALID_PARAMETER,

        /// <summary>
        /// Ice Workflow Failed
        /// </summary>
        [EnumMember(Value = "OT_ICE_WORKFLOW_FAILED")]
        OT_ICE_WORKFLOW_FAILED,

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
        /// Not Connected
        /// </summary>
        [EnumMember(Value = "OT_NOT_CONNECTED")]
        OT_NOT_CONNECTED,

        /// <summary>
        /// Set Remote Description Failed
        /// </summary>
        [EnumMember(Value = "OT_SET_REMOTE_DESCRIPTION_FAILED")]
        OT_SET_REMOTE_DESCRIPTION_FAILED,

        /// <summary>
        /// Stream Destroyed
        /// </summary>
        [EnumMember(Value = "OT_STREAM_DESTROYED")]
        OT_STREAM_DESTROYED,

        /// <summary>
        /// Limit Exceeded
        /// </summary>
        [EnumMember(Value = "OT_STREAM_LIMIT_EXCEEDED")]
        OT_STREAM_LIMIT_EXCEEDED,

        /// <summary>
        /// Not Found
        /// </summary>
        [EnumMember(Value = "OT_STREAM_NOT_FOUND")]
        OT_STREAM_NOT_FOUND,

        /// <summary>
        /// Undefinded
        /// </summary>
        [EnumMember(Value = "Undefined")]
        Undefinded
    }
}
