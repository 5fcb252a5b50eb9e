/*
 * Builds a per-ear summary of one remote firmware update record, copying its status, device name,
 * firmware versions and ear side in the constructor and deriving when its status last changed.
 */
using System;
using System.Linq;
using CyveZo.Fuse2.Patient.Support;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Patient.Models;

public class RFUSideViewModel
{
    public ROSStatus Status { get; private set; }

    public string HIModel { get; private set; }

    public string FirmwareVersion { get; private set; }

    public string TargetedFirmwareVersion { get; private set; }

    public EarSide Side { get; private set; }

    public DateTime? LastModifiedDate { get; private set; }

    public RFUSideViewModel(RemoteFirmwareUpdateDataModel rfu)
    {
        // A null record is rejected up front, since every property below is read from it.
        if (rfu == null)
        {
            throw new ArgumentNullException(nameof(rfu), "RemoteFirmwareUpdateDataModel cannot be null");
        }

        Status = rfu.Status.ToROSStatus();
        HIModel = rfu.HearingInstrument.DeviceName;
        FirmwareVersion = rfu.FirmwareVersion;
        TargetedFirmwareVersion = rfu.TargetedFirmwareVersion;
        Side = rfu.HearingInstrument.EarSide;
        // Takes the newest StatusChangeDate in AuditHistory, as its LocalDateTime; a null or empty
        // history leaves this null.
        LastModifiedDate = rfu.AuditHistory?.OrderByDescending(item => item.StatusChangeDate).FirstOrDefault()
            ?.StatusChangeDate.LocalDateTime;
    }
}
