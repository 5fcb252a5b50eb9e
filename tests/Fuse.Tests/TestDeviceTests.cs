using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.UI.TestDevice.ViewModels;
using Xunit;

namespace Fuse.Tests
{
    /// <summary>
    /// The test device dialog's test flow (265 on 224's TD states): what Next does on each screen.
    /// </summary>
    public class TestDeviceTests
    {
        [Fact]
        public void NextGoesOnOnlyWithEveryInstrumentConnectedAndWarnsBeforeLeavingTestSettings()
        {
            Assert.Equal(ConnectionStateEvents.None, TestFlowEvents.Next(ConnectionStates.TDBackupTransfer, false, false));
            Assert.Equal(ConnectionStateEvents.None, TestFlowEvents.Next(ConnectionStates.TDRestore, false, false));
            Assert.Equal(ConnectionStateEvents.ShowWarning, TestFlowEvents.Next(ConnectionStates.TDTest, true, false));

            Assert.Equal(ConnectionStateEvents.Continue, TestFlowEvents.Next(ConnectionStates.TDWarning, true, true));
            Assert.Equal(ConnectionStateEvents.ShowWarning, TestFlowEvents.Next(ConnectionStates.TDConnectionLost, true, true));
            Assert.Equal(ConnectionStateEvents.CloseDialog, TestFlowEvents.Next(ConnectionStates.TDConnectionLost, false, false));
            Assert.Null(TestFlowEvents.Next(ConnectionStates.TDStart, false, false));
        }
    }
}
