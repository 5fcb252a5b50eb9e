/*
 * Converts ReceiverData to and from text through one byte-array ValueSerializer created per
 * serializer instance; the object-typed overrides forward to the typed FromString and ToString.
 */
using CyveZo.Ratatosk;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    public class ReceiverDataSerializer : ValueSerializer, IStringSerializer<ReceiverData>
    {
        private readonly ValueSerializer _valueSerializer = ValueSerializer.CreateSerializer(typeof(byte[]));

        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        public ReceiverData FromString(string text)
        {
            // The (byte)2 argument goes to ReceiverData.FromBytes unchanged, the same value
            // TransducerModule passes when it decodes the GATT variable.
            return ReceiverData.FromBytes((byte[])_valueSerializer.Deserialize(text), (byte)2);
        }

        public override string Serialize(object value)
        {
            return ToString((ReceiverData) value);
        }

        public string ToString(ReceiverData receiverData)
        {
            return _valueSerializer.Serialize(receiverData.ToBytes());
        }
    }
}
