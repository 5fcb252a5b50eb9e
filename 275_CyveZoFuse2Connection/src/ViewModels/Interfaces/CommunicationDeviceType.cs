namespace CyveZo.Fuse2.Connection.ViewModels.Interfaces;

/// <summary>
/// Represents the type of communication device to check against in connection
/// </summary>
public enum CommunicationDeviceType
{
    /// <summary>
    /// The PreWeblink device identifier (bluetooth transmitter)
    /// </summary>
    PreWeblinkDevice,

    /// <summary>
    /// The Current device identifier
    /// </summary>
    CurrentDevice
}
