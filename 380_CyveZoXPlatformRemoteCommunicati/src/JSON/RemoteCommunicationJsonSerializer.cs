/*
 * Turns a CommandRoot to and from JSON text with Json.NET, using one settings object that is built
 * on first use and then reused. The settings carry the converters from GetCustomConverters, ending
 * with a CustomJsonConverter instance owned by this serializer. AddCommandAndResponse and AddEvent
 * extend that same instance's name tables, so registrations still take effect for later calls
 * after the settings exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.JSON.Converters.Events;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.JSON
{
    public class RemoteCommunicationJsonSerializer : IRemoteCommunicationSerializer
    {
        private readonly CustomJsonConverter _customJsonConverter;

        private JsonSerializerSettings _serializerSettings;

        public RemoteCommunicationJsonSerializer()
        {
            _customJsonConverter = new CustomJsonConverter();

            FormatIndented = false;
        }

        public bool FormatIndented { get; set; }

        /// <summary>
        /// Built lazily, so a subclass's GetCustomConverters override runs on a fully constructed
        /// object. Because the result is cached, the converter list is read only once.
        /// NullValueHandling.Ignore leaves null members out of the output.
        /// </summary>
        private JsonSerializerSettings SerializerSettings => _serializerSettings ?? (_serializerSettings =
                                                                 new JsonSerializerSettings
                                                                 {
                                                                     Converters = GetCustomConverters().ToArray(),
                                                                     NullValueHandling = NullValueHandling.Ignore
                                                                 });

        public CommandRoot Deserialize(string serializedData)
        {
            if (serializedData == null)
            {
                throw new ArgumentNullException(nameof(serializedData));
            }

            // Errors raised by the converters, such as an unknown type name, propagate out of this
            // call.
            return JsonConvert.DeserializeObject<CommandRoot>(serializedData, SerializerSettings);
        }

        public string Serialize(CommandRoot commandRoot)
        {
            if (commandRoot == null)
            {
                throw new ArgumentNullException(nameof(commandRoot));
            }

            // FormatIndented is read on every call, so changing it affects the next Serialize
            // without rebuilding the settings.
            var options = this.FormatIndented ? Formatting.Indented : Formatting.None;
            return JsonConvert.SerializeObject(commandRoot, options, SerializerSettings);
        }

        /// <summary>
        /// Order matters: Json.NET uses the first converter whose CanConvert accepts a type, so the
        /// specific event converters come before the broad CustomJsonConverter. An override should
        /// keep the shared _customJsonConverter in the list, or the Add methods have no effect.
        /// </summary>
        protected virtual IEnumerable<JsonConverter> GetCustomConverters()
        {
            yield return new StringEnumConverter();
            yield return new VersionConverter();
            yield return new StateChangedEventConverter();
            yield return new DisconnectedEventConverter();
            yield return new ConnectionParameterUpdateEventConverter();
            yield return new IndicationReceivedEventConverter();
            yield return new MtuSizeChangedEventConverter();
            yield return new NameChangedEventConverter();
            yield return new NotificationReceivedEventConverter();
            yield return new PacketLengthUpdateEventConverter();
            yield return new ProtocolVersionInfoConverter();
            yield return new PeripheralInitializedEventConverter();
            yield return new SignalStrengthChangedEventConverter();
            yield return _customJsonConverter;
        }

        protected internal virtual void AddCommandAndResponse<TCommand, TResponse>(
            TransportNameBase transportNameBase)
            where TCommand : CommandBase
            where TResponse : ResponseBase
        {
            // The same transport name keys both tables, which pairs a command with its response. A
            // name that is already registered makes the first Add throw.
            _customJsonConverter.AddCommand(transportNameBase.Name, typeof(TCommand));
            _customJsonConverter.AddResponse(transportNameBase.Name, typeof(TResponse));
        }

        protected internal virtual void AddEvent<TEvent>(TransportNameBase transportNameBase) where TEvent : EventBase
        {
            _customJsonConverter.AddEvent(transportNameBase.Name, typeof(TEvent));
        }
    }
}
