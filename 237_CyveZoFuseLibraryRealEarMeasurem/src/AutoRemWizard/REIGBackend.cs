namespace CyveZo.Fuse.Library.RealEarMeasurement.AutoRemWizard
{
  using System;
  using Interfaces;
  using PublicApi.Enums;

  /// <summary>
  /// The REIGBackend class implements the functionality of the IMeasureREIG interface - it provides interfaces for performing AutoREMs and REIG measurements using an IRemBridge object.
  /// </summary>
  public class REIGBackend : IMeasureREIG
  {
    private readonly IRemBridge _REMBridge;

    /// <summary>
    /// Initializes a new instance of the REIGBackend class.
    /// </summary>
    /// <param name="remBridge">A bridge to the LS&R manager.</param>
    public REIGBackend(IRemBridge remBridge)
    {
      if (remBridge == null)
      {
        throw new ArgumentNullException("remBridge");
      }

      _REMBridge = remBridge;
    }

    /// <summary>
    /// Stops measuring aided response.
    /// </summary>
    /// <returns>A RemOperationResult code indicating whether the measurement was stopped successfully or not.</returns>
    public RemOperationResult StopMeasureREIG()
    {
      var retVal = RemOperationResult.UnspecifiedError;
      if (_REMBridge != null)
      {
        retVal = _REMBridge.CancelCurrentRemOperation();
      }

      return retVal;
    }

    /// <summary>
    /// Measures aided response.
    /// </summary>
    /// <param name="isAutoRem">Specifies whether to perform a REIG or an AutoRem.</param>
    /// <param name="measurementLevelInTenthsdB">Input level for the probe tone during the REIG measurement (in tenths of dB).</param>
    /// <returns>A RemOperationResult code indicating whether the measurement was completed successfully or not.</returns>
    public RemOperationResult MeasureREIG(bool isAutoRem, int measurementLevelInTenthsdB)
    {
      var retVal = RemOperationResult.UnspecifiedError;
      if (_REMBridge != null)
      {
        _REMBridge.TestInputLevel = measurementLevelInTenthsdB; // Set level
        if (isAutoRem)
        {
          retVal = _REMBridge.PerformAutoRem();
        }
        else
        {
          retVal = _REMBridge.PerformREIG();
        }
      }

      return retVal;
    }
  }
}
