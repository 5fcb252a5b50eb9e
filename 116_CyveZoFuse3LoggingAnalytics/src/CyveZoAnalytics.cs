/*
 * Provides a single shared analytics logger that forwards every call to an EventHubLogger, and
 * collects system inventory through SystemAnalytics. Callers run Setup, or let InitializeAsync run
 * it, to create a session id and set the environment. InitializeAsync then initializes the event
 * hub logger with the given encrypted connection values and derives a machine id from the host
 * name and a network adapter's MAC address. Application, market, brand and client id are set
 * separately through their setters. Log rewrites exception parameters into an
 * ExceptionAnalyticsItem before passing them on.
 */
using CyveZo.Fuse3.Analytics.Data.Models;
using CyveZo.Fuse3.Analytics.System;
using CyveZo.Fuse3.Analytics.System.Models;
using CyveZo.Fuse3.Logging.Analytics.Common;
using CyveZo.Fuse3.Logging.Analytics.Loggers;
using CyveZo.Fuse3.Management;
using CyveZo.Fuse3.Management.ManagementObjects;
using CyveZo.XPlatform.Encryption;
using CyveZo.XPlatform.Encryption.Interfaces;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.Logging.Analytics
{
    public sealed class CyveZoAnalytics : IAnalyticsLogger, IDisposable
    {
        /// <summary>
        /// The constructor is private, so this instance, built with AES encryption, is the only
        /// one.
        /// </summary>
        public static CyveZoAnalytics Instance { get; } = new CyveZoAnalytics(new CyveZoAesEncryption());
        /// <summary>
        /// Starts as an unstarted placeholder task, so the first Setup call always replaces it with
        /// a running one.
        /// </summary>
        private Task _SetupTask = new Task(() => { });
        private readonly EventHubLogger _EventHubLogger;
        private readonly SystemAnalytics _SystemAnalytics;

        private bool _IsInitialized = false;
        private bool _IsInitializing = false;

        private CyveZoAnalytics(ICyveZoAesEncryption cyvezoAesEncryption)
        {
            _EventHubLogger = new EventHubLogger(cyvezoAesEncryption);
            _SystemAnalytics = new SystemAnalytics();
        }

        /// <summary>
        /// Performs some of the configuration that needs to be executed before doing calls to InitializeAsync() 
        /// </summary>
        public Task Setup(LogEnvironment logEnvironment = LogEnvironment.Development)
        {
            // Once the setup task has completed, later calls return it without running setup
            // again, so a different logEnvironment passed later is not applied here. A faulted
            // task also counts as completed and is not rerun.
            if (_SetupTask.Status != TaskStatus.Running && !_SetupTask.IsCompleted)
            {
                _SetupTask = Task.Run(() =>
                {
                    InitializeSessionId();
                    SetEnvironment(logEnvironment);
                });
            }

            return _SetupTask;
        }

        public async Task InitializeAsync(byte[] connectionStringValue, byte[] nameValue, byte[] password, byte[] salt, LogEnvironment logEnvironment = LogEnvironment.Development)
        {
            await Setup(logEnvironment).ConfigureAwait(false);

            // These flags only guard against re-entry on a single flow. They are not thread-safe,
            // and if an inner await throws, _IsInitializing is reset so a later call can try
            // initialization again.
            if (!_IsInitialized && !_IsInitializing)
            {
                _IsInitializing = true;

                try
                {
                    // Initialization stops here if this throws, and the machine id is not set;
                    // _IsInitialized stays false so a later call repeats both steps.
                    await _EventHubLogger.InitializeAsync(connectionStringValue, nameValue, password, salt);

                    await InitializeMachineIdAsync().ConfigureAwait(false);

                    _IsInitialized = true;
                }
                finally
                {
                    _IsInitializing = false;
                }
            }
        }

        public void SetApplication(string application)
        {
            _EventHubLogger.SetApplication(application);
        }

        public void SetMarket(string market)
        {
            _EventHubLogger.SetMarket(market);
        }

        public void SetBrand(string brand)
        {
            _EventHubLogger.SetBrand(brand);
        }

        public string GetBrand()
        {
            return _EventHubLogger.Brand;
        }

        public void SetClientId(string clientId)
        {
            _EventHubLogger.SetClientId(clientId);
        }

        public void SetEnvironment(LogEnvironment logEnvironment)
        {
            _EventHubLogger.SetLogEnvironment(logEnvironment);
        }

        public string GetMachineId()
        {
            return _EventHubLogger.MachineId;
        }

        public async Task LogSystemAnalyticsAsync(Type productFilter = null, IList<ProductAnalyticsItem> additionalProducts = null, Type pnpFilter = null, SecureString accessKey = null)
        {
            // All system data is gathered before anything is sent, so a failure while collecting
            // means nothing is logged.
            var allSystemAnalytics = await _SystemAnalytics.GetAllSystemAnalytics(accessKey);

            var tasks = new[]
            {
                Task.Run(async () => await _EventHubLogger.LogSystemAnalyticsAsync(allSystemAnalytics, productFilter, additionalProducts, pnpFilter))
            };

            await Task.WhenAll(tasks);
        }

        public Task<bool> TestEventHubConnectionAsync(byte[] connectionStringValue, byte[] nameValue, byte[] password, byte[] salt)
        {
            return _EventHubLogger.TestEventHubConnectionAsync(connectionStringValue, nameValue, password, salt);
        }

        /// <summary>
        /// If parameters holds an "Exception" key, the logged text becomes the exception's message
        /// and every other parameter is dropped. For example, { "Exception": ex, "User": "a" } is
        /// sent as ex.Message with only { "Exception": ExceptionAnalyticsItem(ex) }.
        /// </summary>
        public void Log(string message, Category category = Category.Trace, IDictionary<object, object> parameters = null)
        {
            if (parameters?.ContainsKey("Exception") ?? false)
            {
                // A value that is not an Exception yields null here, and the entry then goes out
                // with a null message.
                var exception = parameters["Exception"] as Exception;

                var exceptionAsProp = new Dictionary<object, object>
                {
                    { "Exception", new ExceptionAnalyticsItem(exception) }
                };

                _EventHubLogger.Log(exception?.Message, category, exceptionAsProp);
            }
            else
            {
                _EventHubLogger.Log(message, category, parameters);
            }
        }

        public void Dispose()
        {
            // Only a completed task is disposed; the setup task is left alone while it is still
            // running.
            if (_SetupTask != null && _SetupTask.IsCompleted)
            {
                _SetupTask.Dispose();
            }
        }

        private async Task InitializeMachineIdAsync()
        {
            var managementObjectSearcher = new CyveZoManagementObjectSearcher();

            IList<Win32_NetworkAdapter> networkAdapterList = await managementObjectSearcher.GetWin32NetworkAdapterAsync().ConfigureAwait(false);

            // Takes the first adapter whose PNP device id starts with "PCI\" and that reports a
            // MAC address; a null list or no match leaves physicalAddress null.
            var networkAdapter = networkAdapterList?.FirstOrDefault(p =>
            {
                return (p?.PNPDeviceID?.StartsWith("PCI\\") ?? false) && p.MACAddress != null;
            });

            var physicalAddress = networkAdapter?.MACAddress?.Replace(":", string.Empty);

            // For host "PC1" and MAC "00:1A:2B:3C:4D:5E" this gives "PC1 | 001A2B3C4D5E"; with no
            // matching adapter it gives "PC1 | ".
            var machineId = Environment.MachineName + " | " + physicalAddress;

            _EventHubLogger.SetMachineId(machineId);
        }

        private void InitializeSessionId()
        {
            // Because Setup runs at most once, the instance keeps one session id for its lifetime.
            var sessionId = Guid.NewGuid().ToString();

            _EventHubLogger.SetSessionId(sessionId);
        }
    }
}
