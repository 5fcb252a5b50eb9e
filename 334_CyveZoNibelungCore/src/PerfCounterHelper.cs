using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using NLog;
using CyveZo.Nibelung.Core.Domain;


namespace CyveZo.Nibelung.Core
{
    /// <summary>
    /// Helper class for registering and updating Performance counters.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class PerfCounterHelper
        : IPerfCounterHelper, IDisposable
    {
        #region Private Classes

        /// <summary>
        /// Private class to carry all neccesary information to create a Performance counter.
        /// </summary>
        private class CounterInfo
        {
            #region Public Properties

            /// <summary>
            /// Gets the counter name.
            /// </summary>
            public string Name { get; }

            /// <summary>
            /// Gets the counter description / help.
            /// </summary>
            public string Help { get; }

            /// <summary>
            /// Gets the instance flag of the counter; it is set for counters of the 'global' category.
            /// </summary>
            public bool Instance { get; }

            /// <summary>
            /// Gets the counter type of the counter
            /// </summary>
            public PerformanceCounterType CounterType { get; }

            /// <summary>
            /// Gets the <see cref="Counters"/> enumeration index of the counter.
            /// </summary>
            public Counters Index { get; }

            /// <summary>
            /// Gets a value determining whether this counter comes from the 'global' category.
            /// </summary>
            public bool IsGlobal
            {
                // IsGlobal is the same flag as Instance, so true means the global category with no
                // instance name; LoadGlobalCounters, PrepareNewInstance and
                // GetCounterCreatationDataCollection all split the counter list on this value.
                get { return Instance; }
            }

            #endregion
            #region CounterInfo Constructor

            /// <summary>
            /// Initializes a new instance of the <see cref="CounterInfo"/> class.
            /// </summary>
            public CounterInfo(string name, string help, bool instance, PerformanceCounterType counterType, Counters index)
            {
                this.Name = name;
                // An empty help text falls back to the counter name; every entry in _counterInfo
                // passes "", so help always equals the name.
                this.Help = string.IsNullOrEmpty(help) ? name : help;
                this.Instance = instance;
                this.CounterType = counterType;
                this.Index = index;
            }

            #endregion
            #region Private Member Functions

            /// <summary>
            /// Gets the performance counter.
            /// </summary>
            public PerformanceCounter GetPerformanceCounter(string instanceName)
            {
                // A null name selects the single-instance global category, and any other name
                // selects the per-connection category. Passing false for readOnly opens the
                // counter for writing, which Increment needs.
                if (instanceName == null)
                {
                    return new PerformanceCounter(GlobalCategory, this.Name, false);
                }
                else
                {
                    return new PerformanceCounter(InstancedCategory, this.Name, instanceName, false);
                }
            }

            /// <summary>
            /// Gets the counter creation data.
            /// </summary>
            public CounterCreationData GetCounterCreationData()
            {
                return new CounterCreationData(this.Name, this.Help, this.CounterType);
            }

            #endregion
        }

        #endregion
        #region Private Enums

        /// <summary>
        /// Enum defining which counters that is used.
        /// If more Counters is needed these should be added at the end of this enumeration
        /// </summary>
        private enum Counters
        {
            Hci_CommandsSend,
            Hci_EventsReceived,
            Hci_LmpErrors,

            Att_PacketsReceived,
            Att_PacketsSend,
            /// <summary>
            /// Shares its display name with Att_PacketsReceived. The two sit in different
            /// categories, so each category's creation data holds unique names.
            /// </summary>
            Att_ConnectionPacketsReceived,
            Att_ConnectionPacketsSend,

        }

        #endregion
        
        #region Private Static Constant Members
        
        /// <summary>
        /// Name of Category containing all global counters.
        /// </summary>
        private const string GlobalCategory = "CPD Performance";

        /// <summary>
        /// Name of Category containing all instanced counters.
        /// </summary>
        private const string InstancedCategory = "CPD Connections";

        /// <summary>
        /// Logger instance.
        /// </summary>
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion
        #region Private Constant Members

        /// <summary>
        /// Colleaction of counter information.
        /// </summary>
        private readonly CounterInfo[] _counterInfo = new CounterInfo[]
        {
            // All global counters must be initialized as the first ones counters! (so that they can be grouped by the IsGlobal Flag)
            // Make sure that indices in 'Counters' enumeration match initialization order.
            new CounterInfo("HCI Commands Send", "", true, PerformanceCounterType.NumberOfItems64, Counters.Hci_CommandsSend),
            new CounterInfo("HCI Events Received", "", true, PerformanceCounterType.NumberOfItems64, Counters.Hci_EventsReceived),
            new CounterInfo("HCI LMP Errors Received", "", true, PerformanceCounterType.NumberOfItems64, Counters.Hci_LmpErrors),

            new CounterInfo("ATT Packets Received", "", true, PerformanceCounterType.NumberOfItems64, Counters.Att_PacketsReceived),
            new CounterInfo("ATT Packets Send", "", true, PerformanceCounterType.NumberOfItems64, Counters.Att_PacketsSend),

            //All instanced counters must be after all globals
            new CounterInfo("ATT Packets Received", "", false, PerformanceCounterType.NumberOfItems64, Counters.Att_ConnectionPacketsReceived),
            new CounterInfo("ATT Packets Send", "", false, PerformanceCounterType.NumberOfItems64, Counters.Att_ConnectionPacketsSend),
        };
        
        #endregion
        #region Private Member Variables

        // Dicitonary mapping counter indices to counters created.
        private Dictionary<Counters, PerformanceCounter> _counters;

        /// <summary>
        /// Maps each connection handle to its instanced counters, keyed by the Att_Connection*
        /// values. All access goes through _instanceUpdateLock, and the field is set to null on
        /// dispose.
        /// </summary>
        private Dictionary<ConnectionHandle, Dictionary<Counters, PerformanceCounter>> _instancedCounters;

        private readonly object _instanceUpdateLock;

        private bool _disposed;

        #endregion
        #region PerfCounterHelper Constructor and Public Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="PerfCounterHelper"/> class.
        /// </summary>
        public PerfCounterHelper()
        {
            // _counters is deliberately left null here; it is created only by a successful
            // LoadGlobalCounters, and null means disabled.
            _instancedCounters = new Dictionary<ConnectionHandle, Dictionary<Counters, PerformanceCounter>>();
            _instanceUpdateLock = new object();
        }

        /// <summary>
        /// Gets the name of the global counter category.
        /// </summary>
        public string GlobalCounterCategory
        {
            get { return GlobalCategory; }
        }

        /// <summary>
        /// Gets the name of the instance counter category.
        /// </summary>
        public string InstanceCounterCategory
        {
            get { return InstancedCategory; }
        }

        #endregion
        #region Public Member Functions

        /// <summary>
        /// Load global counters.
        /// </summary>
        /// <returns><b>True</b> if counters started successfully; otherwise <b>False</b>.</returns>
        public bool LoadGlobalCounters()
        {
            Logger.Debug("LoadGlobalCounters()");

            // Repeated calls keep the existing counters and report success.
            if (_counters != null)
            {
                Logger.Debug("Performance Counters already started!");
                return true;
            }

            // If the category is not installed, _counters stays null, and every global and
            // per-connection increment becomes a no-op.
            if (PerformanceCounterCategory.Exists(GlobalCategory) == false)
            {
                Logger.Debug("Global Category '{0}' not configured. Disabling Performance Counters!", GlobalCategory);
                return false;
            }

            try
            {
                // ToDictionary finishes before the assignment, so if creating any counter throws,
                // _counters stays null and counters remain disabled.
                _counters = _counterInfo.Where(ci => ci.IsGlobal).ToDictionary(ci => ci.Index, ci => ci.GetPerformanceCounter(null));
            }
            catch (Exception exception)
            {
                Logger.Warn(exception, "Error configuring Performance Counters. Disabling Performance Counters!");
                return false;
            }

            return true;
        }


        /// <summary>
        /// True yields creation data for the global category, false for the per-connection
        /// category.
        /// </summary>
        public CounterCreationDataCollection GetCounterCreatationDataCollection(bool globalCounters)
        {
            return new CounterCreationDataCollection(
                globalCounters ?
                    _counterInfo.Where(ci => ci.IsGlobal).Select(ci => ci.GetCounterCreationData()).ToArray() :
                    _counterInfo.Where(ci => ci.IsGlobal == false).Select(ci => ci.GetCounterCreationData()).ToArray());
        }

        public void PrepareNewInstance(ConnectionHandle connectionHandle, string instanceName)
        {
            if (instanceName == null)
            {
                // Null is rejected because GetPerformanceCounter treats a null instance name as
                // the global category, so these counters would land in the wrong category.
                throw new ArgumentNullException(nameof(instanceName));
            }

            if (_counterInfo == null)
            {
                return;
            }

            Logger.Debug("Adding New Instance. Connection Handle: {0}, Instance Name: {1}", connectionHandle, instanceName);

            var counters = this._counterInfo.Where(ci => ci.IsGlobal == false).ToDictionary(ci => ci.Index, ci => ci.GetPerformanceCounter(instanceName));

            lock (_instanceUpdateLock)
            {
                // Any set already stored for this handle is replaced. The counters are built
                // before taking the lock, so the lock only covers the dictionary write.
                _instancedCounters[connectionHandle] = counters;
            }
        }

        /// <summary>
        /// Removing an unknown handle is a no-op.
        /// </summary>
        public void RemoveInstance(ConnectionHandle connectionHandle)
        {
            Logger.Debug("Removing instance with Connection Handle: {0}", connectionHandle);

            lock (_instanceUpdateLock)
            {
                Dictionary<Counters, PerformanceCounter> instanceCounters;

                lock (_instanceUpdateLock)
                {
                    if (_instancedCounters.TryGetValue(connectionHandle, out instanceCounters) == false)
                    {
                        return;
                    }

                    _instancedCounters.Remove(connectionHandle);
                }


                // The counters are disposed only after the entry is gone, so later increments for
                // this handle find nothing and skip.
                foreach (var instanceCounter in instanceCounters.Values)
                {
                    instanceCounter.Dispose();
                }
            }
        }

        #endregion
        #region Private Increment Counter Members
        private void IncrementCounter(Counters counterIndex)
        {
            // _counters is null before a successful load, after a failed one and after disposal,
            // and in each case this is a no-op. Once loaded, every global index is a key.
            var counter = _counters?[counterIndex];
            counter?.Increment();
        }

        private void IncrementCounter(ConnectionHandle connectionHandle, Counters counterIndex)
        {
            // Per-connection counters are only updated while the global counters are loaded. An
            // unknown handle leaves instanceCounters null, so the call does nothing.
            if (_counters != null)
            {
                Dictionary<Counters, PerformanceCounter> instanceCounters;
                lock (_instanceUpdateLock)
                {
                    _instancedCounters.TryGetValue(connectionHandle, out instanceCounters);
                }
                // The increment runs outside the lock, which only covers the dictionary lookup.
                var counter = instanceCounters?[counterIndex];
                counter?.Increment();
            }
        }
        #endregion
        #region Increment Counter Functions

        /// <summary>
        /// Increments the HCI Send Command counter.
        /// </summary>
        public void Hci_IncrCommandsSend()
        {
            IncrementCounter(Counters.Hci_CommandsSend);
        }

        /// <summary>
        /// Increments the Rx'ed HCI Event counter.
        /// </summary>
        public void Hci_IncrEventsReceived()
        {
            IncrementCounter(Counters.Hci_EventsReceived);
        }

        /// <summary>
        /// Increments the LMP Error Received counter.
        /// </summary>
        public void Hci_IncrLmpErrors()
        {
            IncrementCounter(Counters.Hci_LmpErrors);
        }

        /// <summary>
        /// Increments the HCI Error Response Received counter.
        /// </summary>
        public void Hci_IncrErrorResponseReceived()
        {
        }

        /// <summary>
        /// Increments the HCI Success Response Received counter.
        /// </summary>
        public void Hci_IncrSuccessResponseReceived()
        {
        }

        /// <summary>
        /// Increments the HCI Data Packets Received counter.
        /// </summary>
        public void Hci_IncrDataPacketsReceived()
        {
        }

        public void Hci_IncrDataPacketsSend()
        {
        }

        /// <summary>
        /// Increments the HCI Connections Created counter.
        /// </summary>
        public void Hci_IncrConnectionsCreated()
        {
        }

        /// <summary>
        /// Increments the HCI Connections Closed counter.
        /// </summary>
        public void Hci_IncrConnectionsClosed()
        {
        }

        /// <summary>
        /// Increments the L2CAP Signalling Packets Received counter.
        /// </summary>
        public void L2Cap_IncrSignallingReceoved()
        {
        }

        /// <summary>
        /// Increments the L2CAP Signalling Packets MAP_CHANGED Event counter.
        /// </summary>
        public void L2Cap_IncrSignallingChannelMapChanged()
        {
        }

        /// <summary>
        /// Increments the ATT packets received counter.
        /// </summary>
        public void Att_IncrPacketsReceived()
        {
            IncrementCounter(Counters.Att_PacketsReceived);
        }

        /// <summary>
        /// Increments the ATT packets Send counter.
        /// </summary>
        public void Att_IncrPacketsSend()
        {
            IncrementCounter(Counters.Att_PacketsSend);
        }

        /// <summary>
        /// Increments the HCI Connection Updates counter.
        /// </summary>
        public void Hci_IncrConnectionUpdates(int connectionHandle)
        {
        }

        public void Att_IncrPacketsReceived(ConnectionHandle connectionHandle)
        {
            IncrementCounter(connectionHandle, Counters.Att_ConnectionPacketsReceived);
        }

        /// <summary>
        /// Increments the ATT packets Sent counter.
        /// </summary>
        public void Att_IncrPacketsSend(int connectionHandle)
        {
        }

        /// <summary>
        /// Increments the ATT Error Response Received counter.
        /// </summary>
        public void Att_IncrErrorResponseReceived(int connectionHandle)
        {
        }

        /// <summary>
        /// Increments the ATT Error Responses Sent counter.
        /// </summary>
        public void Att_IncrErrorResponseSend(int connectionHandle)
        {
        }

        /// <summary>
        /// Increments the ATT Success Received counter.
        /// </summary>
        public void Att_IncrSuccessResponseReceived(int connectionHandle)
        {
        }

        /// <summary>
        /// Increments the ATT Success Sent counter.
        /// </summary>
        public void Att_IncrSuccessResponseSend(int connectionHandle)
        {
        }

        /// <summary>
        /// Increments the GATT Characteristics Read counter.
        /// </summary>
        public void Gatt_IncrCharacteristicsRead(int connectionHandle)
        {
        }

        /// <summary>
        /// Increments the GATT Characteristics Written counter.
        /// </summary>
        public void Gatt_IncrCharacteristicsWrite(int connectionHandle)
        {
        }

        /// <summary>
        /// Increments the GATT Characteristics Written No Response counter.
        /// </summary>
        public void Gatt_IncrCharacteristicsWriteNoResponse(int connectionHandle)
        {
        }

        /// <summary>
        /// Increments the GATT Notifications Received counter.
        /// </summary>
        public void Gatt_IncrNotificationsReceived(int connectionHandle)
        {
        }

        /// <summary>
        /// Increments the GATT Indications Received counter.
        /// </summary>
        public void Gatt_IncrIndicationsReceived(int connectionHandle)
        {
        }
        #endregion
        #region IDisposable Member Functions

        protected virtual void Dispose(bool disposing)
        {
            // Dispose only runs once, and only on the disposing path; a call with false does
            // nothing.
            if (disposing == false || _disposed)
            {
                return;
            }

            _disposed = true;

            if (_counters == null)
            {
                return;
            }

            // A failure while disposing is logged rather than thrown, and both fields are cleared
            // either way.
            try
            {
                foreach (var counter in _counters.Values)
                {
                    counter.Dispose();
                }

                lock(_instanceUpdateLock)
                {
                    foreach (var instanceCounters in _instancedCounters.Values)
                    {
                        foreach (var counter in instanceCounters.Values)
                        {
                            counter.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Error disposing Performance Counters");
            }

            // With _counters null, every later increment is skipped.
            _counters = null;
            _instancedCounters = null;
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        #endregion
    }
}
