namespace CyveZo.Ratatosk.Communication.Windows.DeviceChangeNotification
{
    /// <summary>
    /// Whether a device arrived or was removed.
    /// </summary>
    public enum DeviceChangeEventType
    {
        Arrive,
        Remove,
        None
    }
}
