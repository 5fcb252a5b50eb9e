namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    /// <summary>
    /// The keys under which a failing call screen hands its OpenTok exceptions to its error screen
    /// (DeviceSelectionViewModel adds "SelectDeviceError").
    /// </summary>
    public enum ExceptionType
    {
        SelectDeviceError,
        SelectDeviceInnerError,
    }
}
