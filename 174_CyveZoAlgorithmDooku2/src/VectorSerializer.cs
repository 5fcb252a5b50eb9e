/*
 * Serializes a Vector through ArrayStringSerializer as a one-dimensional double array. It casts
 * the Vector to double[] on write and wraps the parsed array on read.
 */
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku2
{
  public class VectorSerializer : ValueSerializer, IStringSerializer<Vector>
  {
    public Vector FromString(string text)
    {
      // The parsed object must be a double[], or the cast throws.
      return new Vector((double[])ArrayStringSerializer.FromString(text, typeof(double)));
    }

    public string ToString(Vector instance)
    {
      return ArrayStringSerializer.ToString((double[])instance);
    }

    public override object Deserialize(string text)
    {
      return FromString(text);
    }

    public override string Serialize(object value)
    {
      return ToString((Vector)value);
    }
  }
}
