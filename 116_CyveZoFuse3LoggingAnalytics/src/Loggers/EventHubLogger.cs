/*
 * Sends analytics through NLog to an event hub target. The constructor prepares the JSON settings
 * and a class logger, and it records the log producer in the global diagnostics context.
 * InitializeAsync decrypts the connection string and the hub name and puts them on the configured
 * event hub target. LogPrivate turns each usable parameter into its own NLog event, with the JSON
 * value as a property. LogSystemAnalyticsAsync converts each system collection into
 * SystemAnalyticsItem lists and logs one entry per item. TestEventHubConnectionAsync checks the
 * credentials with a separate service by sending an empty event.
 */
#nullable enable
namespace CyveZo.Fuse3.Logging.Analytics.Loggers;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Azure.Messaging.EventHubs;
using Newtonsoft.Json;
using NLog;
using NLog.Layouts;
using CyveZo.Fuse3.Analytics.System.Models;
using CyveZo.Fuse3.Logging.Analytics.Common;
using CyveZo.Fuse3.Logging.Analytics.Extensions;
using CyveZo.Fuse3.Logging.Analytics.Utilities;
using CyveZo.Fuse3.Logging.AzureEventHub.Targets;
using CyveZo.Fuse3.Logging.AzureEventHub.Targets.Interfaces;
using CyveZo.Fuse3.Logging.AzureEventHub.Targets.Services;
using CyveZo.Fuse3.Logging.Interfaces.Extensions;
using CyveZo.XPlatform.Encryption.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

// ReSharper disable once InvalidXmlDocComment
///<summary>
/// Provides the capability to log analytics to an event hub destination.
///</summary>
internal class EventHubLogger : BaseAnalyticLogger
{
  /// <summary>
  /// Built once from AnalyticsJsonSettings and reused for every parameter value that LogPrivate
  /// serializes.
  /// </summary>
  private readonly JsonSerializerSettings _JsonSerializerSettings;

  internal override Logger Logger { get; }

  /// <summary>
  /// Until SetLogEnvironment is called this holds the enum default, Development, and FormatMessage
  /// prints that value.
  /// </summary>
  internal LogEnvironment LogEnvironment { get; private set; }

  internal EventHubLogger(ICyveZoAesEncryption cyvezoAesEncryption) : base(cyvezoAesEncryption)
  {
    _JsonSerializerSettings = AnalyticsJsonSettings.InitializeJsonSerializerSettings();

    Logger = LogManager.GetCurrentClassLogger();

    // set log producer:
    GlobalDiagnosticsContext.Set(GlobalDiagnosticsContextVariables.LogProducer, GlobalDiagnosticsContextVariables.JALLERIX_LOG_PRODUCER);
  }

  /// <summary>
  /// Each non-null item goes into its own one-entry dictionary keyed by name, so every item becomes
  /// a separate Log call titled "{name} System Analytics". A null collection or a null item logs
  /// nothing.
  /// </summary>
  private void LogSingleSystemAnalytics(string name, IList<SystemAnalyticsItem>? collection)
  {
    if (collection != null)
    {
      foreach (var item in collection)
      {
        if (item != null)
        {
          IDictionary<object, object> @params = new Dictionary<object, object>
          {
            {name, item}
          };
          Log($"{name} System Analytics", XPlatform.Logging.Interfaces.Category.Info, @params);
        }
      }
    }
  }

  /// <summary>
  /// For example, MachineId "M1", SessionId "S1", environment Test and message "Started" give "M1
  /// during S1 in Test did Started". A null message leaves the text after "did" empty.
  /// </summary>
  private string FormatMessage(string message) =>
      $"{MachineId} during {SessionId} in {LogEnvironment } did {message?.ToString(CultureInfo.InvariantCulture)}";

  /// <summary>
  /// The base initialization runs before the target lookup. If there is no configuration or no
  /// target with that name, nothing is changed. Any failure is swallowed.
  /// </summary>
  protected internal async Task InitializeAsync(byte[] connectionStringValue, byte[] nameValue, byte[] password, byte[] salt)
  {
    await InitializeAsync();
    
    try
    {
      var target = LogManager.Configuration?.FindTargetByName<CyveZoEventHubTarget>(LogVariables.AnalyticsAzureEventHubTarget);
      if (target != null)
      {
        // Both values are decrypted with the same password and salt, and the decrypted bytes are
        // read as UTF-8.
        var connectionStringArray = await CyveZoAesEncryption.DecryptAsync(connectionStringValue, password, salt);
        target.ConnectionString = new SimpleLayout(UTF8Encoding.UTF8.GetString(connectionStringArray));
          
        // If this decryption throws, the connection string assigned just above stays in place, but
        // the hub name is not updated.
        var nameArray = await CyveZoAesEncryption.DecryptAsync(nameValue, password, salt);
        target.EventHubName = new SimpleLayout(UTF8Encoding.UTF8.GetString(nameArray));
      }
    }
    catch
    {
      // ignore
    }
  }

  /// <summary>
  /// Nothing is logged when parameters is null. Entries with a null key or value are skipped but
  /// still counted in size, and itemIndex advances only for logged entries. For example, with three
  /// parameters and a null middle value, the two events read "1 of 3" and "2 of 3".
  /// </summary>
  protected internal override void LogPrivate(
    string message,
    Category category,
    IDictionary<object, object>? parameters = null)
  {
    if (parameters != null)
    {
      // get nlog log level.
      var nlogLogLevel = category.ToLogLevel();

      var size = parameters.Count;
      var itemIndex = 1;
      foreach (var parameter in parameters)
      {
        if (parameter.Key != null && parameter.Value != null)
        {
          var serialized = true;
          string? json = null;
          // If serialization throws, json stays null unless the value is a string, which is then
          // logged as raw text.
          try
          {
            json = JsonConvert.SerializeObject(parameter.Value, this._JsonSerializerSettings);
          }
          catch
          {
            // ignore as serialized is cleared
            serialized = false;
          }

          if (!serialized && parameter.Value is string)
          {
            json = parameter.Value.ToString();
          }

          var logEvent = new LogEventInfo(nlogLogLevel, Logger.Name, $"{this.FormatMessage(message)} | {itemIndex} of {size}");
          // Each event carries exactly one property, named by the parameter key.
          logEvent.Properties[parameter.Key] = json;
          Logger.Log(logEvent);

          itemIndex++;
        }
      }
    }
  }

  /// <summary>
  /// The sections are logged in this fixed order. A null source collection gives a null itemResult,
  /// which LogSingleSystemAnalytics ignores. All logging happens synchronously before the returned
  /// DelayUntilInitialized task.
  /// </summary>
  protected internal override Task LogSystemAnalyticsAsync(AllSystemAnalytics allSystemAnalytics, Type? productFilter = null,
    IList<ProductAnalyticsItem>? additionalProducts = null, Type? pnpFilter = null)
  {
    var itemResult = allSystemAnalytics.ComputerSystemAnalyticsItems?.ToComputerSystemValuesAsSystemAnalyticsItem();
    LogSingleSystemAnalytics("Win32_ComputerSystem", itemResult);

    itemResult = allSystemAnalytics.DiskDriveAnalyticsItems?.ToDiskDriveValuesAsSystemAnalyticsItem();
    LogSingleSystemAnalytics("Win32_DiskDrive", itemResult);

    itemResult = allSystemAnalytics.NetworkAdapterAnalyticsItems?.ToNetworkAdapterValuesAsSystemAnalyticsItem();
    LogSingleSystemAnalytics("Win32_NetworkAdapter", itemResult);

    itemResult = allSystemAnalytics.NetworkAdapterConfigurationAnalyticsItems
      ?.ToNetworkAdapterConfigurationValuesAsSystemAnalyticsItem();
    LogSingleSystemAnalytics("Win32_NetworkAdapterConfiguration", itemResult);

    itemResult = allSystemAnalytics.OperatingSystemAnalyticsItems?.ToOperatingSystemValuesAsSystemAnalyticsItem();
    LogSingleSystemAnalytics("Win32_OperatingSystem", itemResult);

    itemResult = allSystemAnalytics.ProcessorAnalyticsItems?.ToProcessorValuesAsSystemAnalyticsItem();
    LogSingleSystemAnalytics("Win32_Processor", itemResult);

    itemResult = allSystemAnalytics.SoundDeviceAnalyticsItems?.ToSoundDeviceValuesAsSystemAnalyticsItem();
    LogSingleSystemAnalytics("Win32_SoundDevice", itemResult);

    itemResult = allSystemAnalytics.TimeZoneAnalyticsItems?.ToTimeZoneValuesAsSystemAnalyticsItem();
    LogSingleSystemAnalytics("Win32_TimeZone", itemResult);

    itemResult = allSystemAnalytics.VideoControllerAnalyticsItems?.ToVideoControllerValuesAsSystemAnalyticsItem();
    LogSingleSystemAnalytics("Win32_VideoController", itemResult);

    itemResult = allSystemAnalytics.ScreenAnalyticsItems?.ToScreenValuesAsSystemAnalyticsItem();
    LogSingleSystemAnalytics("Win32_Screen", itemResult);

    // filter items by any classes inside this filter type:
    var productItems = this.FilterSystemAnalyticsItemCollection(allSystemAnalytics.ProductAnalyticsItems, GetFilterCollection(productFilter),
      t => t?.Name);

    // Products are logged only when the filtered list is non-empty. additionalProducts are
    // appended only in that case, so they are never logged on their own.
    itemResult = productItems?.ToProductValuesAsSystemAnalyticsItem();
    if (itemResult is {Count: > 0})
    {
      var itemResultList = itemResult.ToList();
      var moreItems = additionalProducts?.ToProductValuesAsSystemAnalyticsItem()?.ToList();
      if (moreItems is {Count: > 0})
      {
        itemResultList.AddRange(moreItems);
      }

      LogSingleSystemAnalytics("Win32_Product", itemResultList);
    }

    // Windows PnP Entity
    var pnpEntityItems = this.FilterSystemAnalyticsItemCollection(allSystemAnalytics.PnpEntityAnalyticsItems, GetFilterCollection(pnpFilter),
      t => t?.PNPClass);

    itemResult = pnpEntityItems?.ToPnpEntityValuesAsSystemAnalyticsItem();
    LogSingleSystemAnalytics("Win32_PnPEntity", itemResult);

    return this.DelayUntilInitialized();
  }

  /// <summary>
  /// The base call runs first so that ClientId already holds the new value. A "Started" event
  /// carrying that id is then logged.
  /// </summary>
  protected internal override void SetClientId(string value)
  {
    base.SetClientId(value);

    // send start event of application
    IDictionary<object, object> @params = new Dictionary<object, object>
    {
      {"Started", this.ClientId}
    };

    Log($"{this.ClientId} Started", Category.Info, @params);
  }

  /// <summary>
  /// The value is kept for FormatMessage and also stored in the global diagnostics context under
  /// "environment", where the NLog layouts can read it.
  /// </summary>
  internal void SetLogEnvironment(LogEnvironment value)
  {
    LogEnvironment = value;

    GlobalDiagnosticsContext.Set(GlobalDiagnosticsContextVariables.Environment, value);
  }

  /// <summary>
  /// The test uses its own service instance instead of the NLog target, and it decrypts the values
  /// the same way InitializeAsync does. It returns true only when the send of one empty-bodied
  /// event completes. Any exception from decryption, connect or send yields false.
  /// </summary>
  internal async Task<bool> TestEventHubConnectionAsync(byte[] connectionStringValue, byte[] nameValue, byte[] password, byte[] salt)
  {
    var isConnected = false;
    IEventHubService? eventHubClient = new CyveZoEventHubService();
    try
    {
      var builder = eventHubClient;

      var connectionStringArray = await CyveZoAesEncryption.DecryptAsync(connectionStringValue, password, salt);
      var connectionString = UTF8Encoding.UTF8.GetString(connectionStringArray);
      
      var nameArray = await CyveZoAesEncryption.DecryptAsync(nameValue, password, salt);
      var name = UTF8Encoding.UTF8.GetString(nameArray);
      
      builder.Connect(connectionString, name);

      // test run send
      var eventData = new List<EventData> {new(Array.Empty<byte>())};

      await eventHubClient.SendAsync(eventData).ConfigureAwait(false);

      isConnected = true;
    }
    catch (Exception)
    {
      // if we get here there most likely was a connectivity issue
    }
    finally
    {
      // Close runs before dispose, and errors from either are swallowed so that they cannot
      // replace the result.
      try
      {
        if (eventHubClient != null)
        {
          await eventHubClient.CloseAsync().ConfigureAwait(false);
          await eventHubClient.DisposeAsync().ConfigureAwait(false);
        }
      }
      catch
      {
        // ignore
      }
    }

    return isConnected;
  }
}
