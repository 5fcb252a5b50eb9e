/*
 * Writes analytics entries through NLog for an Application Insights target. Log calls from the
 * base class reach LogPrivate only once the logger is initialized, and LogPrivate turns the
 * parameter dictionary into properties on a LogEventInfo. LogSystemAnalyticsAsync logs each
 * inventory item as an Event named after its Win32 class, with products and PnP entities narrowed
 * by constant-based filters. It then waits until initialization is done and the pending queue is
 * empty before flushing the named target, so queued entries are included in the flush.
 */
using Newtonsoft.Json;
using NLog;
using CyveZo.Fuse3.Analytics.System.Models;
using CyveZo.Fuse3.Logging.Interfaces.Extensions;
using CyveZo.Fuse3.Logging.Web.ApplicationInsights;
using CyveZo.XPlatform.Encryption.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace CyveZo.Fuse3.Logging.Analytics.Loggers
{
    internal class ApplicationInsightsLogger : BaseAnalyticLogger
    {
        #region Logger
        internal override Logger Logger { get; }
        #endregion

        #region Constructors
        internal ApplicationInsightsLogger(ICyveZoAesEncryption cyvezoAesEncryption)
            : base(cyvezoAesEncryption)
        {
            Logger = LogManager.GetCurrentClassLogger();
        }
        #endregion

        #region Private
        /// <summary>
        /// Each item becomes one Event entry whose properties come from the item's dictionary form;
        /// a null collection logs nothing.
        /// </summary>
        private void LogSingleSystemAnalytics<T>(string name, IList<T> collection)
        {
            if (collection != null)
            {
                foreach (T item in collection)
                {
                    Log(name, Category.Event, item.ToDictionary<object>());
                }
            }
        }
        #endregion

        #region Public
        protected internal override async Task InitializeAsync()
        {
            await base.InitializeAsync();
        }

        protected internal override void LogPrivate(string message, Category category, IDictionary<object, object> parameters = null)
        {
            // A null or empty dictionary writes nothing, so a message without parameters produces
            // no entry from this method.
            if (parameters != null && parameters.Count > 0)
            {
                if (parameters.Count > 1)
                {
                    // With two or more parameters the message is kept and each entry with a
                    // non-null key becomes an event property.
                    var logEvent = new LogEventInfo(category.ToLogLevel(), Logger.Name, message ?? "");

                    foreach (var param in parameters)
                    {
                        if (param.Key != null)
                        {
                            logEvent.Properties[param.Key] = param.Value;
                        }
                    }

                    Logger.Log(logEvent);
                }
                else if (parameters.Count > 0)
                {
                    if (category == Category.Exception)
                    {
                        // The single value is attached as the event's exception; a value that is
                        // not an Exception leaves it null.
                        var logEvent = new LogEventInfo(category.ToLogLevel(), Logger.Name, message ?? "")
                        {
                            Exception = parameters.Values.First() as System.Exception
                        };

                        Logger.Log(logEvent);
                    }
                    else
                    {
                        var paramKeyValue = parameters.FirstOrDefault();

                        // The single value is expanded into its own properties. For { "Checkout":
                        // order } where order expands to { "Id": 5 }, the message becomes
                        // "Checkout" with property Id = 5.
                        var newParameters = paramKeyValue.Value.ToDictionary<object>();
                        if (newParameters == null)
                        {
                            // When the value cannot be expanded, the original one-entry dictionary
                            // is used and the message is kept.
                            newParameters = parameters;
                        }
                        else
                        {
                            message = $"{paramKeyValue.Key}";
                        }

                        var logEvent = new LogEventInfo(category.ToLogLevel(), Logger.Name, message ?? "");

                        foreach (var param in newParameters)
                        {
                            if (param.Key != null)
                            {
                                logEvent.Properties[param.Key] = param.Value;
                            }
                        }

                        Logger.Log(logEvent);
                    }
                }
            }
        }

        protected internal override async Task LogSystemAnalyticsAsync(AllSystemAnalytics allSystemAnalytics, System.Type productFilter = null, IList<ProductAnalyticsItem> additionalProducts = null, System.Type pnpFilter = null)
        {
            LogSingleSystemAnalytics("Win32_ComputerSystem", allSystemAnalytics.ComputerSystemAnalyticsItems);
            LogSingleSystemAnalytics("Win32_DiskDrive", allSystemAnalytics.DiskDriveAnalyticsItems);
            LogSingleSystemAnalytics("Win32_NetworkAdapter", allSystemAnalytics.NetworkAdapterAnalyticsItems);
            LogSingleSystemAnalytics("Win32_NetworkAdapterConfiguration", allSystemAnalytics.NetworkAdapterConfigurationAnalyticsItems);
            // Location is a single object, so it is wrapped in a one-item list to reuse the
            // collection logger.
            LogSingleSystemAnalytics("Win32_Location", new List<LocationAnalyticsItem> { allSystemAnalytics.LocationAnalyticsItem });
            LogSingleSystemAnalytics("Win32_OperatingSystem", allSystemAnalytics.OperatingSystemAnalyticsItems);
            LogSingleSystemAnalytics("Win32_Processor", allSystemAnalytics.ProcessorAnalyticsItems);
            LogSingleSystemAnalytics("Win32_SoundDevice", allSystemAnalytics.SoundDeviceAnalyticsItems);
            LogSingleSystemAnalytics("Win32_TimeZone", allSystemAnalytics.TimeZoneAnalyticsItems);
            LogSingleSystemAnalytics("Win32_VideoController", allSystemAnalytics.VideoControllerAnalyticsItems);
            LogSingleSystemAnalytics("Win32_Screen", allSystemAnalytics.ScreenAnalyticsItems);

            // Products are kept only if their name contains one of the filter constants. A null
            // productFilter gives an empty result, so no products are logged, and additional
            // products are only added when at least one product matched.
            var productItems = FilterSystemAnalyticsItemCollection(allSystemAnalytics.ProductAnalyticsItems, GetFilterCollection(productFilter), t => t?.Name);
            if (productItems != null && productItems.Count > 0)
            {
                var items = productItems.ToList();
                if (additionalProducts != null && additionalProducts.Count > 0)
                {
                    items.AddRange(additionalProducts);
                }

                LogSingleSystemAnalytics("Win32_Product", items);
            }

            // PnP entities are matched on their PNPClass; without a pnpFilter none are logged.
            var pnpItems = FilterSystemAnalyticsItemCollection(allSystemAnalytics.PnpEntityAnalyticsItems, GetFilterCollection(pnpFilter), t => t?.PNPClass);
            LogSingleSystemAnalytics("Win32_PnPEntity", pnpItems);

            await DelayUntilInitialized();

            await CyveZoApplicationInsightsLogger.FlushAsync("AnalyticsAzureApplicationInsightsTarget");
        }
        #endregion
    }
}
