/*
 * Declares the callback signatures shared across the program. Progress handlers receive a double,
 * status handlers receive an ear side or a result, and a few return a value that the caller acts
 * on.
 */
using System;


namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// The delegate declaration for FittingSystem events
    /// </summary>
    public delegate void ActiveProductHandler(FittingSystemEvents CallbackID, EarSide EarSide, object Args);

    public delegate void AccessoryDiscoveredHandler(CommunicationStatusMessage result, FuseAccessory DetectInfo);

    /// <summary>
    /// Returns the chosen MessageBoxButtonOptions, whereas ConfirmProcess below returns only a
    /// bool.
    /// </summary>
    public delegate MessageBoxButtonOptions ConfirmAction(EventArgs<object> e);
    public delegate bool ConfirmProcess(EventArgs<object> e);

    public delegate void ConnectChannelsProgressHandler(double Progress);
    public delegate void ConnectionLostHandler(EarSide side);

    public delegate void DetectionCompletedHandler(bool Cancelled);
    public delegate void DetectionProgressHandler(double Progress);
    public delegate void DeviceDetectedHandler(DetectedDeviceInformation DeviceInfo);
    public delegate void DeviceStatusChangedHandler(object sender, CommServiceEventArgs e);
    public delegate void DeviceUpdateBackUpProgressHandler(double Progress);

    public delegate void DeviceUpdateRestoreProgressHandler(double Progress);

    public delegate bool BeforePropertyChangeEventHandler(object sender, PropertyChangingEventArgs<object> e);

    public delegate void FdiWriteProgressHandler(double Progress);
    public delegate void FdiWriteProgressMessageChangedHandler(string message);

    public delegate string EnvironmentMapper(string id);

    /// <summary>
    /// Receives the message parts as plain objects, plus the requested buttons and a DeviceStates
    /// value, and returns the buttons the handler settles on.
    /// </summary>
    public delegate MessageBoxButtonOptions DeviceResponseHandler(object message, object caption, object details, object tips, MessageBoxButtonOptions requested, DeviceStates state);
}
