#region

using System.Collections.Generic;

#endregion

#pragma warning disable 1591

namespace CyveZo.Fuse2.FittingAPI.FittingHandlers.Support
{
  /// <summary>
  /// These values are compile-time constants, so assemblies that reference them need a rebuild when
  /// a value changes.
  /// </summary>
  public class Constants
  {
    /// <summary>
    /// In milliseconds, so 30000 is 30 seconds.
    /// </summary>
    public const int RedetectTimeout = 30000;
    public const short HearInNoiseId = 15;
    public const short RestaurantId = 2;
    public const short REMTestId = 8;
    public const short TelecoilLoopId = 7;
    public const short TelecoilPhoneId = 6;
    public const short DAIId = 9;
    public const short OutdoorId = 4;
    public const short MusicId = 3;
    /// <summary>
    /// The string IDs are kept as text, unlike the numeric program IDs above.
    /// </summary>
    public const string SpeechInNoise_ID = "10921";
    public const string StringIDRestaurantName = "769";
    public const string StringIDRestaurantDescription = "5000";
    public const string StringIDDisplayName = "8309";
  }

  /// <summary>
  /// Module config, which includes a name, list of usb configs, and a minimum version for REM.
  /// Serialized to JSON and passed to REM.
  /// </summary>
  public class ModuleConfiguration {
    /// <summary>
    ///   Name of the module this config is for
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    ///   The list of third party module usb configurations
    /// </summary>
    public List<ModuleUSBConfiguration> ModuleUSBConfigurations { get; set; }

    /// <summary>
    ///   Module minimum version for appropriate REM
    /// </summary>
    public string MinimumVersion { get; set; }

    /// <summary>
    ///   Used to determine if the V1 hid device connection is failing or if the third party module is.
    /// </summary>
    public bool IsIgnoreConnection { get; set; }

    /// <summary>
    ///   Constructor
    /// </summary>
    public ModuleConfiguration() {
    }

    /// <summary>
    /// Build a string from object properties
    /// </summary>
    /// <returns>formatted string</returns>
    public override string ToString() {
      // Only the name is printed; the USB configurations and the minimum version are left out of
      // log text.
      return $"Name: {Name ?? string.Empty}";
    }
  }

  /// <summary>
  /// Item in ModuleConfiguration.ModuleUSBConfigurations
  /// VendorID and ProductID are kept as strings
  /// </summary>
  public class ModuleUSBConfiguration {
    #region Properties

    /// <summary>
    /// The USB vendor ID
    /// </summary>
    public string VendorID { get; set; }

    /// <summary>
    /// The USB product ID
    /// </summary>
    public string ProductID { get; set; }

    #endregion
    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    public ModuleUSBConfiguration() {
    }
    #endregion
    #region Methods
    /// <summary>
    /// Build a string from object properties
    /// </summary>
    /// <returns>formatted string</returns>
    public override string ToString() {
      // Null IDs print as empty, e.g. "VID:  | PID: ".
      return $"VID: {VendorID ?? string.Empty} | PID: {ProductID ?? string.Empty}";
    }
    #endregion
  }
}

#pragma warning restore 1591
