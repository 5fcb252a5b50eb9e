using System;
using ModuleApiProxyLib;
using SharedLib.Models;

namespace CyveZo.Fuse2.Hosts.Interfaces
{
    /// <summary>
    /// The Noah office system as host; it keeps the last error its module API reported.
    /// </summary>
    public interface INoahHost : IHost
    {
        NoahExceptionType? GetLastModuleApiExceptionType();
        ConnectRes? GetLastModuleApiConnectRes();

        Func<string, string> PlainTextToRtfAction { get; set; }
        Func<string, string> RtfToPlainTextAction { get; set; }

        /// <summary>
        /// Whether an audiogram the host sent is being taken in.
        /// </summary>
        bool ProcessingAudiogram { get; set; }
    }
}
