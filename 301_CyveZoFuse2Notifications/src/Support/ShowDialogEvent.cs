using Prism.Events;

namespace CyveZo.Fuse2.Notifications.Support
{
    /// <summary>
    /// Send string with content of the required popup.
    /// </summary>
    public class ShowDialogEvent : PubSubEvent<string>
    {
    }
}
