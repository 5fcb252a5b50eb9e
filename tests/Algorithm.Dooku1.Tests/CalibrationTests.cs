using CyveZo.Algorithm.Dooku1;
using CyveZo.Ratatosk.Product;
using Xunit;

namespace Algorithm.Dooku1.Tests
{
    [Property("DeviceCalibrationSetup", typeof(string), DefaultValue = "0", IsShared = true)]
    public class DeviceSetupComponent : BlackboardComponent
    {
    }

    public class CalibrationTests
    {
        [Fact]
        public void TinnitusNoiseLevelOffsetComesFromTheSetTheDeviceSetupSelects()
        {
            var blackboard = new Blackboard();
            blackboard.Add(new DeviceSetupComponent());
            blackboard.Add(new CalibrationSetup());
            blackboard.Add(new TinnitusSoundGenerator());
            new BlackboardsController().AddBlackboard(blackboard);
            var calibration = (Calibration)blackboard.Properties["Calibrations"].Value;

            Assert.Equal(-90, calibration.TinnitusNoiseLevelOffset());
            blackboard.Properties["DeviceCalibrationSetup"].Value = "1";
            Assert.Equal(-85, calibration.TinnitusNoiseLevelOffset());
        }
    }
}
