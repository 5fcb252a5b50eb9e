using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.XPlatform.FittingRules.Interfaces;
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

        /// <summary>
        /// The action the host started the module with.
        /// </summary>
        int LaunchActionID { get; }

        /// <summary>
        /// The host's session of the audiogram in use.
        /// </summary>
        int AudiogramSessionId { get; }

        /// <summary>
        /// Asked before the host disconnects the module; answers whether it may.
        /// </summary>
        Func<Task<bool>> AcceptDisconnectCallback { get; set; }

        /// <summary>
        /// Asked before the host switches patient; answers whether it may.
        /// </summary>
        Func<Task<bool>> CanSwitchPatientCallback { get; set; }

        /// <summary>
        /// The real-ear measurements the host holds for the patient, both ears.
        /// </summary>
        Task<List<RealEarMeasurementData>> LoadRealEarMeasurementData();
    }
}
