using NLog;
using CyveZo.Ratatosk;
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Helpers;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.OperatingSystem.Dooku3.Controls.Properties;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
  public class ScenarioConfiguration : BlackboardComponent
  {
    private static readonly ScenarioSettings Settings;

    /// <summary>
    /// Layout item name for access the string.
    /// </summary>
    public const string ProductConfigurationVersionLayoutName = "ProductConfigurationVersion";
    public const string ConfigurationDataLayoutName = "ConfigurationData";
    private static readonly Logger Log = LogManager.GetLogger("Ratatosk.ScenarioConfiguration");

    /// <summary>
    /// Writes to the console when DisplayLogTrace is set and to NLog when trace is enabled; both
    /// can happen for one message.
    /// </summary>
    private static void LogTrace(string message)
    {
      if (OsFunctions.DisplayLogTrace)
      {
        // Write debug line to output
        Console.WriteLine(message);
      }

      if (Log.IsTraceEnabled)
      {
        Log.Trace("C " + message);
      }
    }

    /// <summary>
    ///  This is used from extended tester.
    /// </summary>
    [HiddenAttribute]
    public void EnableConsoleLogging()
    {
      OsFunctions.DisplayLogTrace = true;
    }

    [HiddenAttribute]
    public string[] ScenarioList(string scenario)
    {
      // A missing list and an empty list both end up returning null, never an empty array.
      var scenarioLines = (GetScenarioList(scenario) ?? new string[0]).ToList();
      if (scenarioLines.Count == 0)
      {
        return null;
      }

      // Cleanup DNN extra layoutitems, both include and exclude lines depending on if it is currently enabled or not).
      var scenarioLinesInclude = new List<string>(scenarioLines.Where(x => x.StartsWith("{Exclude:")));
      foreach (string scenarioLine in scenarioLinesInclude)
      {
        // The text between "[" and ";" is the layout item name and the text between ";" and "]" is
        // the configuration key; a line missing "[", ";" or "]" makes Substring throw.
        string layoutItemName = scenarioLine.Substring(scenarioLine.IndexOf("[") + 1,
          scenarioLine.IndexOf(";") - scenarioLine.IndexOf("[") - 1);
        string configName = scenarioLine.Substring(scenarioLine.IndexOf(";") + 1,
          scenarioLine.IndexOf("]") - scenarioLine.IndexOf(";") - 1);

        var hardwareInitDataLayoutItemConfigurationData =
          Blackboard.StorageLayout.GetLayoutItemByDisplayName<HardwareInitDataItem>(ConfigurationDataLayoutName);
        if (hardwareInitDataLayoutItemConfigurationData.HardwareConfiguration.ContainsKey(configName) &&
            hardwareInitDataLayoutItemConfigurationData.HardwareConfiguration[configName] != 1)
        {
          // Found exclude line for feature not enabled, so add item to disabled list
          LogTrace("This product doesn't have DnnEnabled so adding an exclude-line for DNN-layoutitem to the list");
          // The appended line starts with "," so it is not a curly-bracket line and survives the
          // final filter; a key absent from HardwareConfiguration adds nothing.
          scenarioLines.Add("," + layoutItemName);
        }
      }

      var scenarioLinesExclude = new List<string>(scenarioLines.Where(x => x.StartsWith("{Include:")));
      foreach (string scenarioLine in scenarioLinesExclude)
      {
        string layoutItemName = scenarioLine.Substring(scenarioLine.IndexOf("[") + 1,
          scenarioLine.IndexOf(";") - scenarioLine.IndexOf("[") - 1);
        string configName = scenarioLine.Substring(scenarioLine.IndexOf(";") + 1,
          scenarioLine.IndexOf("]") - scenarioLine.IndexOf(";") - 1);

        var hardwareInitDataLayoutItemConfigurationData =
          Blackboard.StorageLayout.GetLayoutItemByDisplayName<HardwareInitDataItem>(ConfigurationDataLayoutName);
        if (hardwareInitDataLayoutItemConfigurationData.HardwareConfiguration.ContainsKey(configName) &&
            hardwareInitDataLayoutItemConfigurationData.HardwareConfiguration[configName] == 1)
        {
          // Found include line for feature enabled, so add item to included list
          LogTrace("This product do have DnnEnabled so adding an Include-line for layoutitem=" + layoutItemName + " to the list");
          // Anchoring makes the include match this item name exactly rather than any name
          // containing it.
          scenarioLines.Add("+,^" + layoutItemName + "$"); // The "^.." and "$" are the caret and dollar metacharacter which matches searched string from start of string and to the end of string.
        }
      }

      // Remove all lines with curly brackets on both sides
      scenarioLines = scenarioLines.Where(x => !x.StartsWith("{") || !x.EndsWith("}")).ToList();

      return scenarioLines.ToArray();
    }

    [HiddenAttribute]
    public string GetDfuCertificateItemName(Scenario scenarios)
    {
      return GetCertificateNameFromScenario(scenarios, "DfuCertificateLayoutname");
    }

    [HiddenAttribute]
    public CertificateLayoutItem GetDfuCertificateLayoutItem(Scenario scenarios)
    {
      var dfuCertificateName = GetCertificateNameFromScenario(scenarios, "DfuCertificateLayoutname");

      // SingleOrDefault throws if more than one certificate item carries the same display name.
      var dfuCertificate = Blackboard.StorageLayout.LayoutItems.Values.OfType<CertificateLayoutItem>()
        .SingleOrDefault(x => x.DisplayName == dfuCertificateName);
      if ((dfuCertificate == null))
      {
        LogTrace("No DfuCertificate-layoutitem with name " + dfuCertificateName + " found in StorageLayout");
        return null;
      }

      // Get product version number
      var productConfigurationVersion = Blackboard.StorageLayout.LayoutItems.Values.OfType<VersionLayoutItem>()
        .SingleOrDefault(x => x.DisplayName == ProductConfigurationVersionLayoutName);
      if ((productConfigurationVersion == null))
      {
        LogTrace("No layoutitem with name ProductConfigurationVersion found in StorageLayout");
        return null;
      }

      var xdiNameLayoutItem = Blackboard.StorageLayout.LayoutItems.Values.OfType<XdiNameLayoutItem>()
        .SingleOrDefault(x => x.DisplayName == "CdiName");
      if ((xdiNameLayoutItem == null))
      {
        LogTrace("No layoutitem with name CdiName found in StorageLayout");
        return null;
      }

      var dfuCertificateVersion = dfuCertificate.Certificate as DfuCertificateVersion1;
      if ((dfuCertificateVersion != null))
      {
        // Eight bytes zero-filled; a version string such as "1.2.3" takes 5 bytes and leaves 3
        // zero bytes. A string longer than 8 bytes makes BlockCopy throw.
        var cdiVersionBytes = new byte[8];
        byte[] cdiVersionText = System.Text.Encoding.ASCII.GetBytes(productConfigurationVersion.Version.ToString(3));
        Buffer.BlockCopy(cdiVersionText, 0, cdiVersionBytes, 0, cdiVersionText.Length);

        // The certificate field takes exactly 52 bytes, so any other length stops here instead of
        // writing a wrong-sized name.
        if (xdiNameLayoutItem.GetXdiNameAsBytes().Length != 52)
        {
          throw new BlackboardException(String.Format("CdiName read from XdiNameLayoutItem has to be 52 bytes long, but is {0} bytes",
                                                      xdiNameLayoutItem.GetXdiNameAsBytes().Length));
        }

        dfuCertificateVersion.CdiName = xdiNameLayoutItem.GetXdiNameAsBytes();
        dfuCertificateVersion.CdiVersion = cdiVersionBytes;
        dfuCertificateVersion.DfuHashFormat = DfuHashFormats.Sha2_256;
        dfuCertificateVersion.DfuType = DfuTypes.Enhanced;
        dfuCertificateVersion.SignatureType = SigningAlgorithms.Rsa;

        // Work around for setting datagram length so we can support larger datagrams than default size 512 bytes.
        try
        {
          // A failure here is only logged, so the certificate is still returned with its previous
          // MaximumSize.
          ReflectionHelper.SetProperty(dfuCertificate, "MaximumSize", 1564);
        }
        catch (Exception ex)
        {
          LogTrace("Error: Wasn't able to set MaximumSize in dfuCertificate");
          LogTrace("  Exception: " + ex.Message);
        }
        dfuCertificate.Certificate = dfuCertificateVersion;
        return dfuCertificate;
      }

      // A null Certificate would make GetType throw here instead of logging.
      LogTrace(String.Format("DfuCertificate.Certificate (type='{0}') is not of type DfuCertificateVersion1",
                             dfuCertificate.Certificate.GetType()));
      return null;
    }

    /// <summary>
    /// Scenario is split on its string form, so a flags value such as "A, B" yields one list per
    /// name, searched in that order; the first match wins and "" means none was found.
    /// </summary>
    private string GetCertificateNameFromScenario(Scenario scenarios, string certificateType)
    {
      var scenariosList = scenarios.ToString().Split(',');
      string certificateName = "";

      // Walk through all scenarios to try to find one line with name of certificateType
      foreach (var scenario in scenariosList)
      {
        var sceneriaLines = GetScenarioList(scenario.Trim());
        if (sceneriaLines == null || sceneriaLines.Length == 0)
        {
          continue;
        }

        // First, try to find matching line at top of file
        certificateName = GetCertificateName(sceneriaLines[0], certificateType);
        if (certificateName != "")
        {
          break; // Found a certificate name, so we can exit the loop
        }

        // Second, try to find matching line as second line in file 
        if (sceneriaLines.Length >= 2)
        {
          certificateName = GetCertificateName(sceneriaLines[1], certificateType);
          if (certificateName != "")
          {
            break; // Found a certificate name, so we can exit the loop
          }
        }
      }
      return certificateName;
    }

    private string GetCertificateName(string line, string certificateType)
    {
      // The name is the text between the first "[" and the first "]", e.g.
      // "{DfuCertificateLayoutname:[DfuCert]}" gives "DfuCert".
      if (line.StartsWith("{" + certificateType + ":") && line.EndsWith("}") &&
          line.IndexOf("[", StringComparison.CurrentCulture) > -1 &&
          line.IndexOf("]", StringComparison.CurrentCulture) > -1)
      {
        return line.Substring(line.IndexOf("[", StringComparison.CurrentCulture) + 1,
          line.IndexOf("]", StringComparison.CurrentCulture) - line.IndexOf("[", StringComparison.CurrentCulture) - 1);
      }
      return "";
    }

    /// <summary>
    /// The key is the product config variant prefixed to the scenario name; if that lookup throws
    /// and a variant is set, the plain scenario name is tried once. Any failure yields null.
    /// </summary>
    private string[] GetScenarioList(string scenario)
    {
      string productConfigVariant = "";
      var productConfigVariantLI = Blackboard.StorageLayout.LayoutItems.Values.OfType<ProductConfigVariantLayoutItem>()
        .FirstOrDefault(li => li.DisplayName == "ProductConfigVariant");
      if (productConfigVariantLI != null)
      {
        productConfigVariant = productConfigVariantLI.ProductConfigVariantValue;
      }

      try
      {
        // Build key and get scenario from Settings
        return Get<string[]>(productConfigVariant + scenario);
      }
      catch
      {
        if (productConfigVariant == "")
        {
          // No ProductConfigVariant or default setting so there no more to try
          return null;
        }

        try
        {
          // Try to get a scenario list having no ProductConfigVariantValue
          var scenarioList = Get<string[]>(scenario);

          return scenarioList;
        }
        catch
        {
          return null;
        }
      }
    }

    private static T Cast<T>(object o)
    {
      return (T)o;
    }

    /// <summary>
    /// Settings is set in the static constructor, so the fallback to the generated settings is
    /// reached only if that construction yields null; the lock serializes access to the shared
    /// ScenarioSettings.
    /// </summary>
    public static T Get<T>(string key)
    {
      if (Settings == null)
      {
        return Cast<T>(ReflectionHelper.GetProperty<T>(Dooku3.Controls.Properties.Settings.Default, key));
      }

      lock (Settings)
      {
        return Cast<T>(Settings.Value<T>(key));
      }
    }

    static ScenarioConfiguration()
    {
      Settings = new ScenarioSettings(true);
    }
  }
}
