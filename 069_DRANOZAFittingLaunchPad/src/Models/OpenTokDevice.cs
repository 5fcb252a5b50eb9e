/*
 * Plain holder for a device's id, label and kind strings.
 */
namespace DRANOZA.Fitting.LaunchPad.Models
{
    internal class OpenTokDevice
    {
        public string DeviceId { get; set; }
        public string Label { get; set; }
        public string Kind { get; set; }
    }
}
