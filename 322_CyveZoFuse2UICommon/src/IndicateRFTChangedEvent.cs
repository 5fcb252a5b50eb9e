using Prism.Events;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    /// Published by the switch that shows or hides the settings the patient changed remotely; the
    /// payload is whether they are shown.
    /// </summary>
    public class IndicateRFTChangedEvent : PubSubEvent<EventArgs<bool>> { }
}
