using System.Diagnostics;
using System.IO;

namespace CyveZo.Fuse.DeviceAccessLayer
{
    /// <summary>
    /// The communication device test (behind the preferences' and the wireless wizard's test buttons): runs the device's test tool and tells whether it passed (exit code 0); with no tool
    /// there, the test fails.
    /// </summary>
    public class CommunicationDeviceTest : ICommunicationDeviceTest
    {
        public bool TestCommDevice(string CommDevice)
        {
            if (string.IsNullOrEmpty(CommDevice) || !File.Exists(CommDevice))
                return false;
            using (Process tool = Process.Start(new ProcessStartInfo(CommDevice) { UseShellExecute = false }))
            {
                tool.WaitForExit();
                return tool.ExitCode == 0;
            }
        }
    }
}
