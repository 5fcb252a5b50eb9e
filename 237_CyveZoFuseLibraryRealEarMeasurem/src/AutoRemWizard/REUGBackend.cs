namespace CyveZo.Fuse.Library.RealEarMeasurement.AutoRemWizard
{
  using Interfaces;

  using PublicApi.Enums;

  /// <summary>
  /// The REUGBackend class implements the functionality of the IREUGMeasurement interface.  It provides the functionality for performing unaided ear canal measurements using an IRemBridge object.
  /// </summary>
  public class REUGBackend : IREUGMeasurement
  {
    private readonly IRemBridge _REMBridge;

    /// <summary>
    /// Initializes a new instance of the REUGBackend class.
    /// </summary>
    /// <param name="remBridge">A bridge to the LS&R manager.</param>
    public REUGBackend(IRemBridge remBridge)
    {
      if (remBridge == null)
      {
        throw new System.ArgumentNullException("remBridge");
      }

      _REMBridge = remBridge;
    }

    /// <summary>
    /// Measures unaided ear canal.
    /// </summary>
    /// <param name="measurementLevelInTenthsdB">Input level for the probe tone during the REUG measurement (in tenths of dB).</param>
    /// <returns>A RemOperationResult code indicating whether the measurement was completed successfully or not.</returns>
    public RemOperationResult MeasureREUG(int measurementLevelInTenthsdB)
    {
      var result = RemOperationResult.UnspecifiedError;
      if (_REMBridge != null)
      {
        _REMBridge.TestInputLevel = measurementLevelInTenthsdB; // set level
        result = _REMBridge.PerformUnaidedMeasurement();
      }

      return result;
    }

    /// <summary>
    /// Stops measuring ear canal.
    /// </summary>
    /// <returns>A RemOperationResult code indicating whether the measurement was stopped successfully or not.</returns>
    public RemOperationResult StopMeasureREUG()
    {
      return _REMBridge != null
             ? _REMBridge.CancelCurrentRemOperation()
             : RemOperationResult.UnspecifiedError;
    }
  }
}
