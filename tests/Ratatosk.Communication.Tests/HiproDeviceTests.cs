using System.Runtime.InteropServices;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using Xunit;

namespace Ratatosk.Communication.Tests
{
    [Collection("CommunicationReflector")]
    public class HiproDeviceTests
    {
        // The FTDI driver stand-in reads the devices present from the process environment, which
        // Environment.SetEnvironmentVariable does not change on Linux.
        [DllImport("libc", EntryPoint = "setenv")]
        private static extern int SetNativeEnvironmentVariable(string name, string value, int overwrite);

        [Fact]
        public void HiProsTheFtdiDriverListsAreDetectedAndOpenThroughTheirServiceProgram()
        {
            SetNativeEnvironmentVariable("FTD2XX_DEVICES", "HP000001=HI-PRO USB;HP000002=HI-PRO USB", 1);
            CommunicationReflector.Instance.AddAdditionalAssemblyForReflectionScan(typeof(Hipro).Assembly.GetName().Name);
            CommunicationReflector.Instance.Rescan();

            var ids = CommunicationReflector.Instance.DetectDevices();
            Assert.Equal("HP000002", ids["Hipro:1"].DevicePath);

            // Opening starts the HiPro service program (349); it refuses to run as a 64-bit
            // process, so the contract reports the failed start as a CommunicationException.
            Assert.Throws<CommunicationException>(() => CommunicationDevice.CreateDevice(new CommunicationDeviceId("Hipro:1")));
        }
    }
}
