/*
 * Converts ReceiverData to and from text through bytes. ToString serializes the result of
 * ReceiverData.ToBytes with a shared byte-array ValueSerializer, and FromString reverses this,
 * passing 2 to ReceiverData.FromBytes. The object-typed Serialize and Deserialize overrides only
 * cast and delegate, so a value that is not ReceiverData fails the cast.
 */
using CyveZo.Ratatosk;
using CyveZo.XPlatform.HardwareExtensions;
using System;
using CyveZo.XPlatform.Transform;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    public class ReceiverDataSerializer : ValueSerializer, IStringSerializer<ReceiverData>
    {
        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        public ReceiverData FromString(string text)
        {
            return ReceiverData.FromBytes((byte[])_valueSerializer.Deserialize(text), 2);
        }

        public override string Serialize(object value)
        {
            return ToString((ReceiverData) value);
        }

        public string ToString(ReceiverData receiverData)
        {
            return _valueSerializer.Serialize(receiverData.ToBytes());
        }

        // Preallocate for better performance
        readonly ValueSerializer _valueSerializer = ValueSerializer.CreateSerializer(typeof(byte[]));
    }
}
