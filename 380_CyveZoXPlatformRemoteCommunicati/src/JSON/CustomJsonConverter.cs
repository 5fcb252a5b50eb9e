/*
 * Maps JSON messages onto command, response and event types by a type-name field, and writes name
 * objects and Uuids as plain strings. ReadJson picks one of three name-to-type tables from
 * whichever of CommandType, ResponseType or EventType is present, then hands the object back to
 * the serializer as the looked-up concrete type. WriteJson emits TransportNameBase and Uuid values
 * directly. Any other value is re-serialized through the same serializer, and a per-thread flag
 * read by CanWrite makes the converter step aside once for that value. The tables belong to each
 * instance and can be extended through the Add methods.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Names;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleCharacteristic;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDescriptor;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleManager;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleService;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.System;
using CyveZo.XPlatform.RemoteCommunication.Domain.System.ProtocolVersion;
using CyveZo.XPlatform.RemoteCommunication.Domain.System.RemoteLogging;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.JSON
{
    internal class CustomJsonConverter : JsonConverter
    {
        /// <summary>
        /// Matched by type equality only. Subclasses of CommandBase, ResponseBase and EventBase are
        /// not matched here unless listed, as StateChangedEvent is.
        /// </summary>
        private static readonly HashSet<Type> _recognizedTypes = new HashSet<Type>
        {
            typeof(CommandBase),
            typeof(ResponseBase),
            typeof(EventBase),
            typeof(Uuid),
            typeof(StateChangedEvent),
            typeof(CommandName),
            typeof(ResponseName),
            typeof(EventName)
        };

        /// <summary>
        /// Keys are the wire names carried in the CommandType field and are compared ordinally, so
        /// case must agree exactly. A key need not equal the class name; for example,
        /// GetPeripheralSupportedProtocolVersions maps to GetSupportedProtocolVersionsCommand.
        /// </summary>
        private readonly IDictionary<string, Type> _commands = new Dictionary<string, Type>(StringComparer.Ordinal)
        {
            {"ResetSystem", typeof(ResetSystemCommand)},
            {"StartScan", typeof(StartScanCommand)},
            {"StopScan", typeof(StopScanCommand)},
            {"GetPeripheralSupportedProtocolVersions", typeof(GetSupportedProtocolVersionsCommand)},
            {"Connect", typeof(ConnectCommand)},
            {"Disconnect", typeof(DisconnectCommand)},
            {"DiscoverServices", typeof(DiscoverServicesCommand)},
            {"ForgetServices", typeof(ForgetServicesCommand)},
            {"GetMtuSize", typeof(GetMtuSizeCommand)},
            {"GetName", typeof(GetNameCommand)},
            {"GetRssi", typeof(GetRssiCommand)},
            {"GetState", typeof(GetStateCommand)},
            {"NegotiateMtuSize", typeof(NegotiateMtuSizeCommand)},
            {"UpdatePacketLength", typeof(UpdatePacketLengthCommand)},
            {"DiscoverDescriptors", typeof(DiscoverDescriptorsCommand)},
            {"ReadCharacteristic", typeof(ReadCharacteristicCommand)},
            {"SetIndicationsStatus", typeof(SetIndicationsStatusCommand)},
            {"SetNotificationsStatus", typeof(SetNotificationsStatusCommand)},
            {"WriteCharacteristic", typeof(WriteCharacteristicCommand)},
            {"PrepareWriteCharacteristicBatch", typeof(PrepareWriteCharacteristicBatchCommand)},
            {"ExecuteWriteCharacteristicBatch", typeof(ExecuteWriteCharacteristicBatchCommand)},
            {"ReadDescriptor", typeof(ReadDescriptorCommand)},
            {"WriteDescriptor", typeof(WriteDescriptorCommand)},
            {"DiscoverCharacteristics", typeof(DiscoverCharacteristicsCommand)},
            {"DiscoverIncludedServices", typeof(DiscoverIncludedServicesCommand)},
            {"ConfigureRemoteLogging", typeof(ConfigureRemoteLoggingCommand)}
        };

        /// <summary>
        /// Looked up by the EventType field; OnPacketLengthUpdate is the wire name for
        /// PacketLengthUpdateEvent.
        /// </summary>
        private readonly IDictionary<string, Type> _events = new Dictionary<string, Type>(StringComparer.Ordinal)
        {
            {"BleManagerStateChanged", typeof(BleManagerStateChangedEvent)},
            {"ScanStateChanged", typeof(ScanStateChangedEvent)},
            {"DeviceUpdate", typeof(DeviceUpdateEvent)},
            {"ConnectionParameterUpdate", typeof(ConnectionParameterUpdateEvent)},
            {"Disconnected", typeof(DisconnectedEvent)},
            {"MtuSizeChanged", typeof(MtuSizeChangedEvent)},
            {"NameChanged", typeof(NameChangedEvent)},
            {"OnPacketLengthUpdate", typeof(PacketLengthUpdateEvent)},
            {"SignalStrengthChanged", typeof(SignalStrengthChangedEvent)},
            {"StateChanged", typeof(StateChangedEvent)},
            {"IndicationReceived", typeof(IndicationReceivedEvent)},
            {"NotificationReceived", typeof(NotificationReceivedEvent)},
            {"MessageLogged", typeof(MessageLoggedEvent)},
            {"PeripheralInitialized", typeof(PeripheralInitializedEvent)}
        };

        /// <summary>
        /// Shares its keys with _commands, so one transport name resolves to a command or a
        /// response depending on which type field the object carries.
        /// </summary>
        private readonly IDictionary<string, Type> _responses = new Dictionary<string, Type>(StringComparer.Ordinal)
        {
            {"ResetSystem", typeof(ResetSystemResponse)},
            {"StartScan", typeof(StartScanResponse)},
            {"StopScan", typeof(StopScanResponse)},
            {"Connect", typeof(ConnectResponse)},
            {"Disconnect", typeof(DisconnectResponse)},
            {"DiscoverServices", typeof(DiscoverServicesResponse)},
            {"ForgetServices", typeof(ForgetServicesResponse)},
            {"NegotiateMtuSize", typeof(NegotiateMtuSizeResponse)},
            {"UpdatePacketLength", typeof(UpdatePacketLengthResponse)},
            {"DiscoverDescriptors", typeof(DiscoverDescriptorsResponse)},
            {"ReadCharacteristic", typeof(ReadCharacteristicResponse)},
            {"SetIndicationsStatus", typeof(SetIndicationsStatusResponse)},
            {"SetNotificationsStatus", typeof(SetNotificationsStatusResponse)},
            {"WriteCharacteristic", typeof(WriteCharacteristicResponse)},
            {"PrepareWriteCharacteristicBatch", typeof(PrepareWriteCharacteristicBatchResponse)},
            {"ExecuteWriteCharacteristicBatch", typeof(ExecuteWriteCharacteristicBatchResponse)},
            {"ReadDescriptor", typeof(ReadDescriptorResponse)},
            {"WriteDescriptor", typeof(WriteDescriptorResponse)},
            {"DiscoverCharacteristics", typeof(DiscoverCharacteristicsResponse)},
            {"DiscoverIncludedServices", typeof(DiscoverIncludedServicesResponse)},
            {"GetState", typeof(GetStateResponse)},
            {"GetRssi", typeof(GetRssiResponse)},
            {"GetMtuSize", typeof(GetMtuSizeResponse)},
            {"GetName", typeof(GetNameResponse)},
            {"GetPeripheralSupportedProtocolVersions", typeof(GetSupportedProtocolVersionsResponse)},
            {"ConfigureRemoteLogging", typeof(ConfigureRemoteLoggingResponse)}
        };

        /// <summary>
        /// Matched by inheritance rather than equality, so any subclass of CommandName,
        /// ResponseName or EventName is accepted and later written by WriteJson as its bare Name
        /// string.
        /// </summary>
        private static readonly HashSet<Type> RecognizedParentTypes = new HashSet<Type>
        {
            typeof(CommandName),
            typeof(ResponseName),
            typeof(EventName)
        };

        /// <summary>
        /// One flag per thread, so serializations running on different threads do not see each
        /// other's skip request.
        /// </summary>
        [ThreadStatic]
        private static bool _skipNextWrite;

        public override bool CanWrite
        {
            get
            {
                // Reading the flag consumes it. The first CanWrite check after WriteJson raises it
                // returns false, letting Json.NET serialize that value without this converter.
                // Later checks return true again, so nested members still come here.
                if (_skipNextWrite)
                {
                    _skipNextWrite = false;
                    return false;
                }

                return true;
            }
        }

        public override bool CanConvert(Type objectType)
        {
            if (_recognizedTypes.Contains(objectType))
            {
                return true;
            }

            foreach (var parentType in RecognizedParentTypes)
            {
                // IsSubclassOf is false for the parent type itself; those three exact types are
                // already covered by _recognizedTypes.
                if (objectType.GetTypeInfo().IsSubclassOf(parentType))
                {
                    return true;
                }
            }

            return false;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            // A bare string token is tried as a Uuid first. If parsing throws, the raw string is
            // returned unchanged, so string values that are not Uuids still deserialize.
            if (reader.TokenType == JsonToken.String)
            {
                try
                {
                    return Uuid.Parse(reader.Value as string);
                }
                catch (Exception)
                {
                    return reader.Value;
                }
            }

            // JObject.Load throws on a token that does not start an object, such as a number or an
            // array.
            var jsonObject = JObject.Load(reader);
            if (objectType == typeof(Uuid))
            {
                return Uuid.Parse(jsonObject.Value<string>());
            }

            string typeName;
            IDictionary<string, Type> runtimeTypes;

            // CommandType is checked before ResponseType and EventType, so an object carrying more
            // than one of these fields is treated as a command. For example,
            // {"ResponseType":"GetRssi"} has no CommandType, selects _responses and resolves to
            // GetRssiResponse.
            var commandTypeNameToken = jsonObject["CommandType"];
            if (commandTypeNameToken != null)
            {
                typeName = commandTypeNameToken.Value<string>();
                runtimeTypes = _commands;
            }
            else
            {
                var responseTypeNameToken = jsonObject["ResponseType"];
                if (responseTypeNameToken != null)
                {
                    typeName = responseTypeNameToken.Value<string>();
                    runtimeTypes = _responses;
                }
                else
                {
                    var eventTypeNameToken = jsonObject["EventType"];
                    if (eventTypeNameToken != null)
                    {
                        typeName = eventTypeNameToken.Value<string>();
                        runtimeTypes = _events;
                    }
                    else
                    {
                        // With none of the three fields the object cannot be routed, and the
                        // message names the requested type rather than anything from the JSON.
                        throw new JsonDeserializationException("Unknown object type: " + objectType.Name);
                    }
                }
            }

            // typeName is null when the field is present but holds a JSON null.
            if (runtimeTypes == null || typeName == null)
            {
                throw new JsonDeserializationException("Unable to deserialize type '" + typeName + "'");
            }

            // A name that is unknown or differs only in case falls through to the exception below.
            if (runtimeTypes.TryGetValue(typeName, out var runtimeType))
            {
                // ToObject runs with the same serializer, so the other registered converters and
                // the null-handling setting apply to the concrete type's members.
                return jsonObject.ToObject(runtimeType, serializer);
            }

            throw new JsonDeserializationException("Unable to deserialize type '" + typeName + "'");
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Name objects go out as their Name string, the same text AddCommandAndResponse and
            // AddEvent use as table keys.
            if (value is TransportNameBase transportNameBase)
            {
                writer.WriteValue(transportNameBase.Name);
            }
            else if (value is Uuid)
            {
                var uuid = (Uuid) value;
                // A Uuid is written as the string of its Value, which the string-token branch of
                // ReadJson passes to Uuid.Parse when reading.
                writer.WriteValue(uuid.Value.ToString());
            }
            else
            {
                // The value is rebuilt through the given serializer so its settings and converters
                // apply to nested members; this converter steps aside for the value itself.
                _skipNextWrite = CanConvert(value.GetType());
                // The finally clears the flag even if CanWrite was never consulted or
                // serialization throws. Otherwise a leftover true could make a later, unrelated
                // value on this thread skip the converter.
                try
                {
                    JObject.FromObject(value, serializer).WriteTo(writer);
                }
                finally
                {
                    _skipNextWrite = false;
                }
            }
        }

        internal void AddCommand(string name, Type type)
        {
            // Dictionary.Add throws ArgumentException for a name already present, including
            // built-in entries such as StartScan. The change affects only this converter instance.
            _commands.Add(name, type);
        }

        internal void AddEvent(string name, Type type)
        {
            // Same duplicate rule as AddCommand, applied to the event table.
            _events.Add(name, type);
        }

        internal void AddResponse(string name, Type type)
        {
            // Same duplicate rule as AddCommand, applied to the response table.
            _responses.Add(name, type);
        }
    }
}
