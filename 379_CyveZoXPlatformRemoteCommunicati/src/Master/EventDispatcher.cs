/*
 * Delivers incoming events to callbacks registered per event type, in three scopes. Characteristic
 * events are matched by device, service and characteristic, device events by device, and all other
 * events share one scope. Each registration stores a wrapper that casts the untyped argument back
 * to the registered type. Dispatch finds the scope's map, then the listener for the event's exact
 * runtime type, and awaits it. Missing scopes or types only produce warnings, and listener
 * exceptions are logged, not rethrown.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Central;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleCharacteristic;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice;
using CyveZo.XPlatform.RemoteCommunication.Domain.Utility;

namespace CyveZo.XPlatform.RemoteCommunication.Central.Master
{
    /// <summary>
    /// Wraps a plain Dictionary keyed by event Type, with at most one listener per key; it does no
    /// locking of its own.
    /// </summary>
    internal class EventListenerMap
    {
        public delegate Task EventListener(object sender, object args);

        private readonly global::System.Collections.Generic.Dictionary<Type, EventListener> _map;

        public int Count => _map.Count;

        public EventListener? this[Type eventType]
        {
            // Returns null instead of throwing for a type with no listener, which
            // HandleSingleEvent treats as an unhandled event.
            get => _map.TryGetValue(eventType, out var value) ? value : null;
            // Overwrites any listener already stored for the type.
            set => _map[eventType] = value!;
        }

        public EventListenerMap()
        {
            _map = new global::System.Collections.Generic.Dictionary<Type, EventListener>();
        }

        public void Remove(Type eventType)
        {
            _map.Remove(eventType);
        }

        public void RemoveAll()
        {
            _map.Clear();
        }

        public bool Exist(Type eventType)
        {
            return _map.ContainsKey(eventType);
        }

        /// <summary>
        /// Comma-joined short names of the registered types, used in the unregister warning.
        /// </summary>
        public string GetAll()
        {
            return string.Join(",", _map.Keys.Select(k => k.Name));
        }
    }

    internal class EventDispatcher : IEventDispatcher
    {
        private readonly EventListenerMap _eventsWithoutId;
        private readonly ConcurrentDictionary<CombinedGuidKey, EventListenerMap> _combinedEvents;
        private readonly ILogger _logger;

        public EventDispatcher(IRemoteChannelCentralRouter centralRouter, ILoggerFactory loggerFactory)
        {
            if (centralRouter == null)
                throw new ArgumentNullException(nameof(centralRouter));

            // A null factory is accepted and replaced with a NullLoggerFactory instead of failing.
            if (loggerFactory == null)
                loggerFactory = new NullLoggerFactory();

            _logger = loggerFactory.CreateLogger("EventDispatcher");

            centralRouter.RegisterEventDispatcher(this);

            _eventsWithoutId = new EventListenerMap();
            _combinedEvents = new ConcurrentDictionary<CombinedGuidKey, EventListenerMap>();

            _logger.Debug("EventDispatcher created");
        }

        #region Events

        public async Task DispatchEvent(EventBase eventObject)
        {
            if (eventObject == null)
                throw new ArgumentNullException(nameof(eventObject));

            // The characteristic test comes first, so an event that is both a
            // CharacteristicEventBase and a DeviceEventBase uses the characteristic key and never
            // the device key. Anything else falls to the shared scope.
            if (eventObject is CharacteristicEventBase characteristicEvent)
                await HandleCharacteristicEvent(characteristicEvent).ConfigureAwait(false);
            else
                if (eventObject is DeviceEventBase deviceBaseEvent)
                await HandleDeviceEvent(deviceBaseEvent).ConfigureAwait(false);
            else
            {
                // fire global events
                await HandleManagerEvent(eventObject).ConfigureAwait(false);
            }
        }

        private Task HandleManagerEvent(EventBase eventObject)
        {
            return HandleSingleEvent(_eventsWithoutId, eventObject);
        }

        #endregion

        #region device

        private Task HandleDeviceEvent(DeviceEventBase deviceBaseEvent)
        {
            var deviceId = deviceBaseEvent.DeviceId;
            var key = CombinedGuidKey.DeviceKey(deviceId);

            return HandleCombinedEvent(key, deviceId, deviceBaseEvent);
        }

        #endregion

        #region characteristic

        private Task HandleCharacteristicEvent(CharacteristicEventBase characteristicEvent)
        {
            var deviceId = characteristicEvent.DeviceId;
            var key = CombinedGuidKey.CharacteristicKey(deviceId, characteristicEvent.ServiceId, characteristicEvent.CharacteristicId);

            return HandleCombinedEvent(key, deviceId, characteristicEvent);
        }

        #endregion

        private async Task HandleCombinedEvent(CombinedGuidKey key, Guid deviceId, EventBase eventObject)
        {
            // Two-level lookup: a missing key (never registered, or all listeners removed for it)
            // is logged here, while a key whose map lacks the type is logged in HandleSingleEvent.
            if (_combinedEvents.TryGetValue(key, out var listenersMap))
            {
                await HandleSingleEvent(listenersMap, eventObject).ConfigureAwait(false);
            }
            else
            {
                _logger.Warn($"Unhandled event for device '{deviceId}' received of type '{eventObject.GetType()}', key: {key}");
            }
        }

        private async Task HandleSingleEvent(EventListenerMap map, EventBase eventObject)
        {
            // Matches the exact runtime type, so a listener registered for a base event type does
            // not receive derived events.
            EventListenerMap.EventListener? listener = map[eventObject.GetType()];

            if (listener != null)
            {
                try
                {
                    // Exceptions from the listener are logged and swallowed, so a failing listener
                    // does not fail DispatchEvent for its caller.
                    await listener(this, eventObject).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    _logger.Error(e, $"Event handler for event type '{eventObject.GetType()}' threw exception: {e.Message}");
                }
            }
            else
            {
                _logger.Warn($"Unhandled event received of type '{eventObject.GetType()}'");
            }
        }

        #region Register / Unregister

        #region Manager

        public void RegisterManagerEventListener<T>(EventListener<T> callback) where T : EventBase
        {
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));

            // Writes to the same map as RegisterSystemEventListener. Registering through either
            // method replaces any earlier manager or system listener for that type, without a
            // warning.
            _eventsWithoutId[typeof(T)] = (s, e) => callback(s, (T)e);
        }

        public void UnregisterManagerEventListener<T>() where T : EventBase
        {
            // Removes the type from the shared map, whichever registration method added it.
            if (_eventsWithoutId.Exist(typeof(T)))
            {
                _eventsWithoutId.Remove(typeof(T));
            }
            else
            {
                _logger.Warn("Trying to unregister unknown event-type '" + typeof(T).Name + "'");
            }
        }

        #endregion

        #region Devices

        /// <summary>
        /// Device scope: the callback receives only events whose DeviceId equals deviceId. A null
        /// callback is rejected in RegisterCombinedListener.
        /// </summary>
        public void RegisterDeviceEventListener<T>(Guid deviceId, EventListener<T> callback) where T : DeviceEventBase
        {
            var key = CombinedGuidKey.DeviceKey(deviceId);
            RegisterCombinedListener(key, callback, deviceId);
        }

        public void UnregisterDeviceEventListener<T>(Guid deviceId) where T : DeviceEventBase
        {
            var key = CombinedGuidKey.DeviceKey(deviceId);
            UnregisterCombinedEvent<T>(key, deviceId);
        }

        public void UnregisterAllDeviceEventListeners(Guid deviceId)
        {
            var key = CombinedGuidKey.DeviceKey(deviceId);
            UnregisterAllCombinedEventsForKey(deviceId, key);
        }

        #endregion

        #region characteristics

        public void RegisterCharacteristicEventListener<T>(IBleDevice device, IBleService service, IBleCharacteristic characteristic, EventListener<T> callback) where T : CharacteristicEventBase
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));

            if (service == null)
                throw new ArgumentNullException(nameof(service));

            if (characteristic == null)
                throw new ArgumentNullException(nameof(characteristic));

            // The listener fires for events whose DeviceId, ServiceId and CharacteristicId equal
            // the device id and the service and characteristic Uuids.
            var key = CombinedGuidKey.CharacteristicKey(device.DeviceId, service.Uuid, characteristic.Uuid);
            RegisterCombinedListener(key, callback, device.DeviceId);
        }

        public void UnregisterCharacteristicAllEventListeners(IBleCharacteristic characteristic)
        {
            if (characteristic == null)
                throw new ArgumentNullException(nameof(characteristic));

            var key = CombinedGuidKey.CharacteristicKey(characteristic);
            // The device id is reached through the characteristic's service and device, and is
            // used only in the warning.
            UnregisterAllCombinedEventsForKey(characteristic.Service.Device.DeviceId, key);
        }

        #endregion

        #region Global

        public void RegisterSystemEventListener<T>(EventListener<T> callback) where T : EventBase
        {
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));

            _eventsWithoutId[typeof(T)] = (s, e) => callback(s, (T)e);
        }

        public void UnregisterSystemEventListener<T>() where T : EventBase
        {
            // Removes the type from the same shared map used by the manager methods.
            if (_eventsWithoutId.Exist(typeof(T)))
            {
                _eventsWithoutId.Remove(typeof(T));
            }
            else
            {
                _logger.Warn("Trying to unregister unknown event-type '" + typeof(T).Name + "'");
            }
        }

        #endregion

        #region private methods

        private void RegisterCombinedListener<T>(CombinedGuidKey key, EventListener<T> callback, Guid deviceId) where T : EventBase
        {
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));

            // A second registration for the same key and type is refused with an error and the
            // first callback is kept, unlike the shared scope, which overwrites.
            if (_combinedEvents.TryGetValue(key, out var listenerMap))
            {
                if (listenerMap.Exist(typeof(T)))
                {
                    _logger.Error($"Listener already registered for event '{typeof(T).Name}', device: {deviceId}");
                    return;
                }

                listenerMap[typeof(T)] = (s, e) => callback(s, (T)e);
            }
            else
            {
                var listenersMap = new EventListenerMap
                {
                    [typeof(T)] = (s, e) => callback(s, (T)e)
                };

                // Creates the scope together with its first listener.
                _combinedEvents[key] = listenersMap;
            }
        }

        private void UnregisterCombinedEvent<T>(CombinedGuidKey key, Guid deviceId) where T : EventBase
        {
            if (_combinedEvents.TryGetValue(key, out var listenerMap))
            {
                if (!listenerMap.Exist(typeof(T)))
                {
                    _logger.Warn($"Trying to unregister unknown event-type '{typeof(T).Name}' (id: {deviceId}) (listeners: {listenerMap.Count}, {listenerMap.GetAll()})");
                    return;
                }

                // The map stays under its key even if this leaves it empty. Later events for the
                // key then reach HandleSingleEvent's warning instead of the key-level one, and a
                // later registration reuses the map.
                listenerMap.Remove(typeof(T));
            }
            else
            {
                _logger.Warn($"Trying to unregister events for unknown Id '{deviceId}' of event-type '{typeof(T).Name}'");
            }
        }

        private void UnregisterAllCombinedEventsForKey(Guid deviceId, CombinedGuidKey key)
        {
            if (_combinedEvents.TryRemove(key, out var listenerMap))
            {
                // The removed map is also cleared, so a dispatch that fetched it before removal
                // finds no listener.
                listenerMap.RemoveAll();
            }
            else
            {
                _logger.Warn($"Trying to unregister all events for Id '{deviceId}' but no events registered");
            }
        }
        #endregion

        #endregion
    }
}
