using CyveZo.Hybrid.Dooku3.Controls.Shared;
using CyveZo.Ratatosk.Core;
using System;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    /// <summary>
    /// Values are not consecutive, so a received status must be compared against the listed values.
    /// Not verified is zero, which is the default.
    /// </summary>
    public enum EpsonFlashParameterStatus : ushort
    {
        RhiEpsonRxNotVerified = 0x0000,                 // RHI Epson Rx Not verified
        RhiEpsonRxConfigOutdated = 0x31,                // RHI Epson rx config != MARKBOOK config
        RhiEpsonRxConfigUpdating = 0x54,                // RHI Epson rx config is being updated with MARKBOOK config
        RhiEpsonRxConfigUpdated = 0x84,                 // RHI Epson rx config has been updated with MARKBOOK config
        RhiEpsonRxConfigOk = 0xB0                       // RHI Epson config is MARKBOOK config
    }
}
