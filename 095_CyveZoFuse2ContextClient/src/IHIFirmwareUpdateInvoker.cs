namespace CyveZo.Fuse2.ContextClient;

/// <summary>
/// Contract for checking instrument firmware and routing to the update flow.
/// </summary>
public interface IHIFirmwareUpdateInvoker
{
    /// <summary>
    /// Determines if the firmware for any of the hearing instrument is older than what can run the fitting software.
    /// If the firmware is older, the application continues to the firmware update screen.
    /// </summary>
    Task BeginHIFirmwareUpdate();
}
