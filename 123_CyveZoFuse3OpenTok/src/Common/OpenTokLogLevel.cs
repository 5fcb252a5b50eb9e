using System.Runtime.Serialization;
using Newtonsoft.Json;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse3.OpenTok.Common
{
    /// <summary>
    /// Open Tok Log Level
    /// </summary>
    [JsonConverter(typeof(StringNullableEnumConverter))]
    public enum OpenTokLogLevel
    {
        /// <summary>
        /// Disables logging
        /// </summary>
        [EnumMember(Value = "0")]
        NONE,

        /// <summary>
        /// Enables only error log messages
        /// </summary>
        [EnumMember(Value = "1")]
        ERROR,

        /// <summary>
        /// Enables error and warning log messages
        /// </summary>
        [EnumMember(Value = "2")]
        WARN,

        /// <summary>
        /// Enables error, warning, and information log messages
        /// </summary>
        [EnumMember(Value = "3")]
        INFO,

        /// <summary>
        /// Enables error, warning, information, and log messages; The same as the INFO log level
        /// </summary>
        [EnumMember(Value = "4")]
        LOG,

        /// <summary>
        /// Reserved for future use
        /// </summary>
        [EnumMember(Value = "5")]
        DEBUG,

        /// <summary>
        /// Undefined
        /// </summary>
        [EnumMember(Value = "Undefined")]
        Undefined
    }
}
