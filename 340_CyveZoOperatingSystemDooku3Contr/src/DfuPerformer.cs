/*
 * Declares two byte-valued enums for BLE DFU notifications. BleDfuNotifyType holds the
 * notification kinds Waiting (0x01) and DfuStatus (0x20). DfuStatus holds the status codes
 * RequestNextData (0x01) and AllCheckPassed (0x0E). Both enums use 0x01, so the same byte names a
 * different member depending on which enum it is cast to.
 */
using System;
using CyveZo.Ratatosk.Communication.GenericDevice;
using CyveZo.Hybrid.Dooku3.Controls.BleFitting.DfuPackaging;
using CyveZo.OperatingSystem.Dooku3.Controls.BleFitting;
using CyveZo.Ratatosk.Communication.Events;
using static CyveZo.OperatingSystem.Dooku3.Controls.BleFitting.FwImageType;
using CyveZo.OperatingSystem.Dooku3.Controls.AudioFitting.DspData;
using CyveZo.Hybrid.Dooku3.Controls.BleFitting.ImagePackaging;
using CyveZo.OperatingSystem.Dooku3.Controls.Diagnostic;
using CyveZo.Ratatosk.Framework.Logging;
using CyveZo.Ratatosk.Core;
using NLog.Targets;
using CyveZo.Ratatosk.Product.Specialized.Firmware;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product.Environment.VentApproximation;
using static CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku2.DataConversions.PhysicalConversion;
using CyveZo.Dooku;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    public enum BleDfuNotifyType : byte
    {
        Waiting = 0x01,
        DfuStatus = 0x20
    }
    public enum DfuStatus : byte
    {
        RequestNextData = 0x01,
        AllCheckPassed = 0x0E
    }
}
