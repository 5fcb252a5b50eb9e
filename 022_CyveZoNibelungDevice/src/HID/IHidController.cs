namespace CyveZo.Nibelung.Device.HID
{
    /// <summary>
    /// Sends commands to a HID device and reads its responses.
    /// </summary>
    public interface IHidController
    {
        IHidDevice Device { get; }

        void SendHidCommand(params byte[] data);

        byte[] ReadHidResponse();
    }
}
