/*
 * Holds an icon name and title describing one device badge.
 */
namespace DRANOZA.Web.FirmwareUpdate.Models
{
    public record struct DeviceBadge(string Icon, string Title)
    {
        public string Icon { get; set; } = Icon;
        public string Title { get; set; } = Title;
    }
}
