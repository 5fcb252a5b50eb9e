/*
 * Base for the analytics loggers: it keeps the context values (application, brand, client id,
 * machine id, market and session id) and mirrors each into NLog's GlobalDiagnosticsContext. Log
 * calls made before machine id, application, market and brand are all non-null are queued as
 * closures. Each of those four setters replays the queue once the condition holds. Subclasses
 * supply LogPrivate for the actual write and LogSystemAnalyticsAsync for inventory, using the
 * filter helpers defined here.
 */
using NLog;
using CyveZo.Fuse3.Analytics.System.Models;
using CyveZo.XPlatform.Encryption.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.Logging.Analytics.Loggers
{
    internal abstract class BaseAnalyticLogger
    {
        #region Logger
        internal virtual Logger Logger { get; }
        #endregion

        #region Properties
        internal ConcurrentQueue<Action> PreInitializedActions { get; }
        internal ICyveZoAesEncryption CyveZoAesEncryption { get; }
        #endregion

        #region GlobalDiagnosticsContext
        internal string Application { get; private set; }
        internal string Brand { get; private set; }
        internal string ClientId { get; private set; }
        internal string MachineId { get; private set; }
        internal string Market { get; private set; }
        internal string SessionId { get; private set; }
        #endregion

        #region Constructors
        internal BaseAnalyticLogger(ICyveZoAesEncryption cyvezoAesEncryption)
        {
            CyveZoAesEncryption = cyvezoAesEncryption;
            PreInitializedActions = new ConcurrentQueue<Action>();
        }
        #endregion

        #region Private
        /// <summary>
        /// Each queued action calls Log again, which now goes straight to LogPrivate because the
        /// logger is initialized. Entries are replayed in the order they were queued.
        /// </summary>
        private void DequeuePendingLogs()
        {
            if (CheckIfIsInitialized())
            {
                while (PreInitializedActions.Count > 0)
                {
                    if (PreInitializedActions.TryDequeue(out Action action))
                    {
                        action?.Invoke();
                    }
                }
            }
        }
        #endregion

        #region Public
        protected internal virtual Task InitializeAsync() => Task.CompletedTask;

        /// <summary>
        /// Client id and session id are not part of the initialization check, so their setters do
        /// not replay the queue.
        /// </summary>
        protected internal virtual void SetClientId(string value)
        {
            ClientId = value;
            GlobalDiagnosticsContext.Set("clientId", value);
        }

        protected internal void SetApplication(string value)
        {
            Application = value;
            GlobalDiagnosticsContext.Set("application", value);

            DequeuePendingLogs();
        }

        protected internal void SetBrand(string value)
        {
            Brand = value;
            GlobalDiagnosticsContext.Set("brand", value);

            DequeuePendingLogs();
        }

        protected internal void SetMachineId(string value)
        {
            MachineId = value;
            GlobalDiagnosticsContext.Set("machineId", value);

            DequeuePendingLogs();
        }

        protected internal void SetMarket(string value)
        {
            Market = value;
            GlobalDiagnosticsContext.Set("market", value);

            DequeuePendingLogs();
        }

        protected internal void SetSessionId(string value)
        {
            SessionId = value;
            GlobalDiagnosticsContext.Set("sessionId", value);
        }

        protected internal bool CheckIfIsInitialized()
        {
            // Only null counts as missing; an empty string satisfies the check.
            return (MachineId != null && Application != null && Market != null && Brand != null);
        }

        protected internal void Log(string message, Category category = Category.Trace, IDictionary<object, object> parameters = null)
        {
            // A null or empty message is dropped before queuing, so it is never written, even
            // after initialization.
            if (!string.IsNullOrEmpty(message))
            {
                if (!CheckIfIsInitialized())
                {
                    // The closure keeps a reference to the same parameters dictionary, so later
                    // changes by the caller show up when the entry is replayed.
                    PreInitializedActions.Enqueue(() => Log(message, category, parameters));
                }
                else
                {
                    LogPrivate(message, category, parameters);
                }
            }
        }

        protected internal abstract void LogPrivate(string message, Category category, IDictionary<object, object> parameters = null);

        protected internal abstract Task LogSystemAnalyticsAsync(AllSystemAnalytics allSystemAnalytics, Type productFilter = null, IList<ProductAnalyticsItem> additionalProducts = null, Type pnpFilter = null);

        /// <summary>
        /// Matching is case-insensitive substring search, and an item is added at most once even if
        /// several filters match. For example, filter "office" keeps a product named "Microsoft
        /// Office Professional". A null collection or a null or empty filter list returns an empty
        /// list, never null. Items with a blank property value and blank filters are skipped.
        /// </summary>
        protected internal IList<T> FilterSystemAnalyticsItemCollection<T>(IList<T> productAnalyticsItemCollection, IList<string> filterCollection, Func<T, string> propertyValueAction)
        {
            IList<T> result = new List<T>();

            if (productAnalyticsItemCollection != null && filterCollection != null && filterCollection.Count > 0)
            {
                for (int i = 0; i < productAnalyticsItemCollection.Count; i++)
                {
                    var item = productAnalyticsItemCollection[i];

                    var propertyValue = propertyValueAction?.Invoke(item)?.ToLower();

                    if (!string.IsNullOrWhiteSpace(propertyValue))
                    {
                        foreach (var filter in filterCollection)
                        {
                            if (!string.IsNullOrWhiteSpace(filter) && propertyValue.Contains(filter.ToLower()))
                            {
                                result.Add(item);
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        protected internal IList<string> GetFilterCollection(Type type)
        {
            // FlattenHierarchy includes public constants declared on base classes of the filter
            // type.
            var classType = type?.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);

            return classType != null
                ? classType
                    .Where(fi => fi.IsLiteral && !fi.IsInitOnly)
                    .Select(f => f.GetRawConstantValue()?.ToString())
                    .ToList()
                : null;
        }

        protected internal async Task DelayUntilInitialized()
        {
            // Polls once per second with no time limit, so this never completes while any of the
            // four required values stays null.
            while (!CheckIfIsInitialized() || PreInitializedActions.Count != 0)
            {
                await Task.Delay(1000);
            }
        }
        #endregion Public
    }
}
