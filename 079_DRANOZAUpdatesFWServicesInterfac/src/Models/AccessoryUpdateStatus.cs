/*
 * Lists the outcomes an accessory update can report, including failure when unpaired.
 */
namespace DRANOZA.Updates.FW.Services.Interfaces.AccessoryFWUpdater.Models
{
    public enum AccessoryUpdateStatus
    {
        Success,
        CommandFailed,
        CommandFailedNotPaired
    }
}
