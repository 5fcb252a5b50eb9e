/*
 * Selection flag setter that UpdateContext calls when it assigns or clears a side.
 */
namespace DRANOZA.Web.FirmwareUpdate.Models
{
    public interface IDeviceEntity
    {
        void SetSelected(bool isSelected);
    }
}
