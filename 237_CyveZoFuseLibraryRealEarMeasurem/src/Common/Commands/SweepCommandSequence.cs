/*
 * A one-command sequence that starts calibration with the CalibrateAndStart parameter.
 */
namespace CyveZo.Fuse.Library.RealEarMeasurement.Common.Commands
{
  internal class SweepCommandSequence : RemCommandSequence
  {
    internal SweepCommandSequence()
    {
      BuildSequence();
    }

    internal override void BuildSequence()
    {
      var param = ImcCommandParameters.StartCalibration;

      // IgnoreStatus keeps its default of false, so the command is sent only when the device
      // reports SuccessOrReady. Otherwise the device status is returned.
      var startMeasureCommand = new ImcCommand
                                {
                                  ExpectedStatus = 1,
                                  Parameters = param
                                };
      Add(startMeasureCommand);
    }
  }
}
