/*
 * Converts EarPieceConfiguration values to and from text; both directions delegate to the
 * serializer that ValueSerializer creates for byte arrays.
 */
using System;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
  public class EarPieceConfigurationSerializer : ValueSerializer, IStringSerializer<EarPieceConfiguration>
  {
    public override string Serialize(object value)
    {
      // The cast throws InvalidCastException if value is of another type.
      return ToString((EarPieceConfiguration) value);
    }

    public override object Deserialize(string text)
    {
      return FromString(text);
    }

    public string ToString(EarPieceConfiguration instance)
    {
      return ValueSerializer.CreateSerializer(typeof (byte[])).Serialize(instance.ToByteArray());
    }

    public EarPieceConfiguration FromString(string text)
    {
      byte[] a = (byte[]) ValueSerializer.CreateSerializer(typeof (byte[])).Deserialize(text);
      // Arrays of any length but three are refused, since the fields map one-to-one onto indexes 0
      // to 2.
      if (a == null || a.Length != 3)
        throw new FormatException(string.Format("Bad format. '{0}' is not an array of 3 bytes.", text));
      return new EarPieceConfiguration() { VentConfiguration = a[0], TubeLength = a[1], DomeSize = a[2] };
    }
  }
}
