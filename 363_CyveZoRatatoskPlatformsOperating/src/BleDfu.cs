using System;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
    /// <summary>
    /// enum define in iOS
    /// </summary>
    public enum BleDfuNotifyType : byte
    {
        /// <summary>
        /// Waiting
        /// </summary>
        Waiting = 1,
        /// <summary>
        /// DfuStatus
        /// </summary>
        DfuStatus = 0x20,
    }

    /// <summary>
    /// define in firmware HiProfileNotify_t
    /// Sent UART Host
    /// </summary>
    public enum DfuStatus : byte
    {
        /// <summary>
        /// Request next data from host to start DSU
        /// </summary>
        RequestNextData = 1,  
        /// <summary>
        /// The payload integrity check has passed
        /// </summary>
        AllCheckPassed = 0x0E,  
    }
}
