/*
 * Converts an EarPieceConfiguration to and from text by packing it into three bytes and handing
 * them to the byte-array serializer from ValueSerializer.CreateSerializer; the object-typed
 * Serialize and Deserialize overrides only forward to the typed ToString and FromString.
 */
using System;
using CyveZo.Ratatosk;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
	public class EarPieceConfigurationSerializer : ValueSerializer, IStringSerializer<EarPieceConfiguration>
	{
		public override string Serialize(object value)
		{
			return ToString((EarPieceConfiguration)value);
		}

		public override object Deserialize(string text)
		{
			return FromString(text);
		}

		public string ToString(EarPieceConfiguration instance)
		{
			return ValueSerializer.CreateSerializer(typeof(byte[])).Serialize(instance.ToByteArray());
		}

		public EarPieceConfiguration FromString(string text)
		{
			var serializer = ValueSerializer.CreateSerializer(typeof(byte[]));
			var bytes = (byte[])serializer.Deserialize(text);
			// Null or any length other than three is rejected, and the three bytes are read back
			// in the same VentConfiguration, TubeLength, DomeSize order that ToByteArray writes
			// them.
			if (bytes == null || bytes.Length != 3)
			{
				throw new FormatException(string.Format("Bad format. '{0}' is not an array of 3 bytes.", text));
			}
			return new EarPieceConfiguration {VentConfiguration = bytes[0], TubeLength = bytes[1], DomeSize = bytes[2]};
		}
	}
}
