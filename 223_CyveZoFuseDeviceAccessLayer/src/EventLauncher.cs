using System;

namespace CyveZo.Fuse.DeviceAccessLayer
{
    /// <summary>
    /// Raises an event for its sender when anything is subscribed to it.
    /// </summary>
    public static class EventLauncher
    {
        public static void RaiseEvent(object sender, EventHandler handler)
        {
            handler?.Invoke(sender, EventArgs.Empty);
        }

        public static void RaiseEvent<T>(object sender, EventHandler<T> handler, T args) where T : EventArgs
        {
            handler?.Invoke(sender, args);
        }
    }
}
