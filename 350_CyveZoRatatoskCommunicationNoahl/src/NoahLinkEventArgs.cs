namespace CyveZo.Ratatosk.Communication.Noahlink.Service;

/// <summary>
/// The programmer's events as the driver raises them; the service copies them into the event
/// stream.
/// </summary>
internal sealed class NoahLinkSysErrorEventArgs(string reason, int location, string eventString) : EventArgs
{
    public string Reason { get; } = reason;
    public int Location { get; } = location;
    public string EventString { get; } = eventString;
}

internal sealed class NoahLinkPowerOffErrorEventArgs(string powerOffSource) : EventArgs
{
    public string PowerOffSource { get; } = powerOffSource;
}

internal sealed class NoahLinkChannelErrorEventArgs(int hresult, string message) : EventArgs
{
    public int Hresult { get; } = hresult;
    public string Message { get; } = message;
}

internal sealed class NoahLinkBatteryStatusErrorEventArgs(int batteryLow, int reminderMinutes, int showMessageBox, string message) : EventArgs
{
    public int BatteryLow { get; } = batteryLow;
    public int ReminderMinutes { get; } = reminderMinutes;
    public int ShowMessageBox { get; } = showMessageBox;
    public string Message { get; } = message;
}
