namespace CyveZo.Fuse.Library.RealEarMeasurement.AutoRemWizard
{
  using CyveZo.Fuse.Library.RealEarMeasurement.Interfaces;

  using PublicApi.Enums;

  /// <summary>
  /// The CalibrationBackend class implements the functionality of the ICalibrate interface - it provides the functionality for performing a speaker calibration using an IRemBridge object.
  /// </summary>
  public class CalibrationBackend : ICalibrate
  {
    private readonly IRemBridge _REMBridge;
    /// <summary>
    /// Levels are passed to the bridge in tenths of dB, so 65 dB becomes 650.
    /// </summary>
    private const int CENT_MULT = 10;
    private const int TestInputLevel = 65 * CENT_MULT;

    /// <summary>
    /// Initializes a new instance of the CalibrationBackend class.
    /// </summary>
    /// <param name="remBridge">A bridge to the LS&R manager.</param>
    public CalibrationBackend(IRemBridge remBridge)
    {
      _REMBridge = remBridge;
    }

    /// <summary>
    /// Starts a speaker calibration.
    /// </summary>
    /// <returns>A RemOperationResult code indicating whether the calibration was completed successfully or not.</returns>
    public RemOperationResult StartCalibration()
    {
      if (_REMBridge == null)
      {
        return RemOperationResult.UnspecifiedError;
      }

      _REMBridge.TestInputLevel = TestInputLevel;
      return _REMBridge.PerformTubeCalibration();
    }

    /// <summary>
    /// Stops the currently executing speaker calibration.
    /// </summary>
    public void StopCalibration()
    {
      if (_REMBridge == null)
      {
        return;
      }

      _REMBridge.CancelCurrentRemOperation();
    }
  }
}
