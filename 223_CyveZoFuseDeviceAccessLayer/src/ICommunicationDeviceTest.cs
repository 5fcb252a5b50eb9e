namespace CyveZo.Fuse.DeviceAccessLayer
{
    /// <summary>
    /// Communication device test for provisioner.
    /// </summary>
    public interface ICommunicationDeviceTest
    {
        /// <summary>
        /// Runs the communication device test from the HIT.
        /// </summary>
        bool TestCommDevice(string CommDevice);
    }
}
