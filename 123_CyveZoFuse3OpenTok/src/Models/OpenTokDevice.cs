/*
 * Describes a media device by id, label and kind, and renders all three as pipe-separated
 * name-value text.
 */
using CyveZo.Fuse3.OpenTok.Common;

namespace CyveZo.Fuse3.OpenTok.Models
{
	public class OpenTokDevice
	{
		public string DeviceId { get; set; }
		public string Label { get; set; }
		public OpenTokDeviceKind Kind { get; set; }

		public string GetLabelWithRemovedVidAndPid()
		{
			// Forwards the current Label to the OpenTokCommon helper, which does the actual
			// stripping.
			return OpenTokCommon.GetLabelWithRemovedVidAndPid(Label);
		}
        public override string ToString()
        {
            return $"{nameof(DeviceId)}: {DeviceId} | " +
                   $"{nameof(Label)}: {Label} | " +
                   $"{nameof(Kind)}: {Kind}";
        }
    }
}
