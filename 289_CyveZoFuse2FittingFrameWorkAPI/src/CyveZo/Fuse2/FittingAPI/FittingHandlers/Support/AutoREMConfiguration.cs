using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using Newtonsoft.Json;

namespace CyveZo.Fuse2.FittingAPI.FittingHandlers.Support {
  /// <summary>
  /// This file defines classes that are used to specify which third-party items are needed for a given configuration: ModuleConfiguration, ModuleUSBConfiguration, AutoREMConfiguration, and for convenience convert it to a JSON string.
  /// </summary>
  public class AutoREMConfiguration : FittingFrameWorkAPI.Interfaces.IAutoREMConfiguration {
    #region Properties
    //The static fields are just here to make them easier to find
    private const string IMC2_CLIENT_TESTER_MODULE_NAME = "IMC Client Compliance Tester Module";
    //Module configurations
    /// <summary>
    ///   The collection of module configurations
    /// </summary>
    public List<ModuleConfiguration> ModuleConfigurations { get; }
    #endregion
    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    public AutoREMConfiguration() {
      // Starts empty; Combine appends to this list and GetUniqueModuleConfigurations filters it,
      // so it is never replaced after construction.
      ModuleConfigurations = new List<ModuleConfiguration>();
    }
    #endregion
    #region Methods
    /// <summary>
    /// Build a string by looping through the moduleConfigurations
    /// </summary>
    /// <returns>formatted string</returns>
    public override string ToString() {
      var stringBuilder = new StringBuilder();
      var index = 0;
      if (ModuleConfigurations != null) {
        foreach (var moduleConfiguration in ModuleConfigurations) {
          // Entries are numbered from zero in list order, and a null entry still takes an index
          // and prints as empty, e.g. "0: Name: A | 1:  | ".
          stringBuilder.AppendFormat("{0}: {1} | ", index, moduleConfiguration?.ToString() ?? string.Empty);
          index++;
        }
      }
      // Only newline characters are trimmed, so the trailing " | " separator stays on the result.
      return stringBuilder.ToString().TrimEnd(Environment.NewLine.ToCharArray());
    }

    /// <summary>
    /// Combine another AutoREMConfiguration with this one
    /// </summary>
    /// <param name="autoREMConfiguration">Another AutoREMConfiguration</param>
    public void Combine(AutoREMConfiguration autoREMConfiguration) {
      if (this.ModuleConfigurations != null) {
        if (autoREMConfiguration?.ModuleConfigurations != null) {
          // Entries are appended as they are, without removing duplicates; callers that need one
          // entry per name use GetUniqueModuleConfigurations.
          this.ModuleConfigurations.AddRange(autoREMConfiguration.ModuleConfigurations);
        }
      }
    }

    /// <summary>
    /// Get a list of the unique module configurations
    /// </summary>
    /// <param name="shouldIncludeIMC2Compliance">bool</param>
    /// <returns>new list of unique ModuleConfiguration</returns>
    public List<ModuleConfiguration> GetUniqueModuleConfigurations(bool shouldIncludeIMC2Compliance = false) {
      var moduleConfigurationDictionary = new Dictionary<string, ModuleConfiguration>();
      if (this.ModuleConfigurations != null) {
        foreach (var moduleConfiguration in this.ModuleConfigurations) {
          // The first entry with a given name wins and later duplicates are dropped; entries with
          // a null name are skipped.
          if (moduleConfiguration?.Name != null && !moduleConfigurationDictionary.ContainsKey(moduleConfiguration.Name)) {
            var isIMC2ClientTesterModule = moduleConfiguration.Name == IMC2_CLIENT_TESTER_MODULE_NAME;
            // The compliance tester module is left out unless the caller asks for it; every other
            // module is always kept.
            if (!isIMC2ClientTesterModule || shouldIncludeIMC2Compliance && isIMC2ClientTesterModule) {
              moduleConfigurationDictionary.Add(moduleConfiguration.Name, moduleConfiguration);
            }
          }
        }
      }
      // A new list is returned, so changing it does not affect ModuleConfigurations.
      return new List<ModuleConfiguration>(moduleConfigurationDictionary.Values);
    }

    /// <summary>
    /// Get a formatted string of the unique module configurations
    /// </summary>
    /// <returns>Formatted unique module configurations</returns>
    public string GetUniqueModuleConfigurationsString() {
      var uniqueModuleConfigurationsString = string.Empty;
      // Called with the default argument, so the compliance tester module never appears in this
      // text; entries are sorted by name.
      var uniqueModuleConfigurations = this.GetUniqueModuleConfigurations()?.OrderBy(p => p?.Name)?.ToList();
      if (uniqueModuleConfigurations != null) {
        var stringBuilder = new StringBuilder();
        foreach (var moduleConfiguration in uniqueModuleConfigurations) {
          // A module is listed only when both its name and its minimum version are non-blank;
          // otherwise it is silently left out.
          if (moduleConfiguration != null && !string.IsNullOrWhiteSpace(moduleConfiguration.Name) && !string.IsNullOrWhiteSpace(moduleConfiguration.MinimumVersion)) {
            stringBuilder.AppendLine($"   • {moduleConfiguration.Name} {moduleConfiguration.MinimumVersion}");
          }
        }
        // Removes the newline after the last bullet, so an empty configuration yields an empty
        // string.
        uniqueModuleConfigurationsString = stringBuilder.ToString().TrimEnd(Environment.NewLine.ToCharArray());
      }
      return uniqueModuleConfigurationsString;
    }
    #endregion
  }

  /// <summary>
  /// Just some extension methods
  /// </summary>
  public static class AutoREMConfigurationExtensions {
    /// <summary>
    ///   Get the JSON formatted AutoREM configuration
    /// </summary>
    /// <param name="autoREMConfiguration">instance of the API rep of Device REM Config</param>
    /// <returns>JSON of the module requirements. Empty string if config is null.</returns>
    public static string GetJson(this AutoREMConfiguration autoREMConfiguration) {
      //A null object resulting in JSON "null" seems pretty useless, so return empty
      if (autoREMConfiguration == null) {
        return string.Empty;
      }

      // All public properties are serialized, including the nested USB vendor and product IDs.
      return JsonConvert.SerializeObject(autoREMConfiguration);
    }

    /// <summary>
    ///   Security escapes the strings within the json.
    /// </summary>
    /// <param name="autoREMConfiguration">The config</param>
    /// <returns>The escaped string</returns>
    public static string GetJsonEscaped(this AutoREMConfiguration autoREMConfiguration) => SecurityElement.Escape(autoREMConfiguration.GetJson());
  }
}
