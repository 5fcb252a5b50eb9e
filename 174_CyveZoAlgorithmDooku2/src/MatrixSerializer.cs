/*
 * Serializes a Matrix through ArrayStringSerializer<double> as a two-dimensional double array. It
 * copies the matrix out with CopyToArray on write and rebuilds it with Matrix.Create on read.
 */
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku2
{
  public class MatrixSerializer : ValueSerializer, IStringSerializer<Matrix>
  {
    public Matrix FromString(string text)
    {
      // The parsed object must be a double[,], or the cast throws.
      return Matrix.Create((double[,])ArrayStringSerializer<double>.FromString(text));
    }


    public string ToString(Matrix instance)
    {
      return ArrayStringSerializer<double>.ToString(instance.CopyToArray());
    }

    public override object Deserialize(string text)
    {
      return FromString(text);
    }

    public override string Serialize(object value)
    {
      return ToString((Matrix)value);
    }
  }
}
