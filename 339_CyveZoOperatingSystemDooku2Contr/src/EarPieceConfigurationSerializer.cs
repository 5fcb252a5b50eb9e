/*
 * Converts an EarPieceConfiguration to and from text by handing its three bytes to the byte-array
 * serializer from CreateSerializer. The text form is whatever that serializer produces for a byte
 * array. The object-typed Serialize and Deserialize overrides only cast and forward to ToString
 * and FromString.
 */
using System;
using CyveZo.Ratatosk;
using RProductSpecialized = CyveZo.Ratatosk.Product.Specialized;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    public class EarPieceConfigurationSerializer : ValueSerializer, IStringSerializer<EarPieceConfiguration>
    {
        public override string Serialize(object value)
        {
            // A value that is not an EarPieceConfiguration makes this cast throw
            // InvalidCastException.
            return this.ToString((EarPieceConfiguration)value);
        }

        public override object Deserialize(string text)
        {
            return this.FromString(text);
        }

        public string ToString(EarPieceConfiguration instance)
        {
            return CreateSerializer(typeof(byte[])).Serialize(instance.ToByteArray());
        }

        public EarPieceConfiguration FromString(string text)
        {
            var values = (byte[])CreateSerializer(typeof(byte[])).Deserialize(text);
            // A null result, or an array of any length other than three, is rejected. The accepted
            // bytes are read in the same order ToByteArray writes them: vent, tube length, dome.
            if (values == null || values.Length != 3)
            {
                throw new FormatException(string.Format("Bad format. '{0}' is not an array of 3 bytes.", text));
            }

            return new EarPieceConfiguration { VentConfiguration = values[0], TubeLength = values[1], DomeSize = values[2] };
        }
    }
}
