/*
 * Turns a RemOperationResult into a localized error message. A fixed table maps each result code
 * to a string-resource id, and IStringServiceManager.GetString resolves that id to an ObjectName.
 * If the result is not in the table, a second lookup is made for UnspecifiedError. The method
 * returns null when no id is found or when no string service manager is given.
 */
namespace CyveZo.Fuse.Library.RealEarMeasurement.AutoRemWizard
{
  using System.Collections.Generic;

  using CyveZo.Fuse.Common;
  using CyveZo.Fuse.Library.StringService;

  using PublicApi.Enums;

  /// <summary>
  /// Helper to convert RemOperationResult to string resource and do localization.
  /// </summary>
  public static class RemErrorToString
  {
    /// <summary>
    /// Keys are the error results shown in the wizard, and values are the resource ids passed to
    /// GetString. UnspecifiedError has no entry here. So a result outside the table, such as
    /// SuccessOrReady, fails the fallback lookup as well and yields null.
    /// </summary>
    private static readonly Dictionary<RemOperationResult, string> _RemErrors = new Dictionary<RemOperationResult, string>
                                        {
                                          { RemOperationResult.SoundCardNotSelected, "8413" },
                                          { RemOperationResult.SoundCardNotPoweredOn, "8414" },
                                          { RemOperationResult.SpeakerNotCalibrated, "8415" },
                                          { RemOperationResult.SpeakerCalibrationOverdue, "8416" },
                                          { RemOperationResult.RealEarDeviceNotSelected, "8417" },
                                          { RemOperationResult.RealEarDeviceFirmwareUpgradeAvailable, "8418" },
                                          { RemOperationResult.RealEarDeviceRefMicCalibrationOverdue, "8419" },
                                          { RemOperationResult.RealEarDeviceNotConnected, "8420" },
                                          { RemOperationResult.CouplerDeviceNotConnected, "8421" },
                                          { RemOperationResult.CouplerDeviceAccessDenied, "8422" },
                                          { RemOperationResult.CouplerDeviceFirmwareUpgradeAvailable, "8423" },
                                          { RemOperationResult.CouplerDeviceRefMicCalibrationOverdue, "8424" },
                                          { RemOperationResult.CouplerDeviceCouplerMicCalibrationOverdue, "8425" }
                                        };
    /// <summary>
    /// This retrieves the corresponding error message given a RemOperationResult
    /// </summary>
    /// <param name="resultID">Result to convert</param>
    /// <param name="stringServiceManager">Instance of stringServiceManager to get localized strings</param>
    /// <returns>The corresponding error message as an ObjectName otherwise null</returns>
    public static ObjectName GetRemErrorString(RemOperationResult resultID, IStringServiceManager stringServiceManager)
    {
      // Stays null when stringServiceManager is null or when neither lookup finds an id.
      ObjectName result = null;
      if (stringServiceManager != null)
      {
        string errorMessage = string.Empty;
        // On a miss, TryGetValue sets errorMessage to null and overwrites the string.Empty it
        // started with.
        if (_RemErrors.TryGetValue(resultID, out errorMessage) == false)
        {
          _RemErrors.TryGetValue(RemOperationResult.UnspecifiedError, out errorMessage);
        }

        // GetString is reached only with an id taken from the table, never with the null left by
        // failed lookups.
        if (errorMessage != null)
        {
          result = stringServiceManager.GetString(errorMessage);
        }
      }
      return result;
    }
  }
}
