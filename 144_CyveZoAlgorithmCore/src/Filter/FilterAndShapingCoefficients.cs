/*
 * Filter stores integer coefficients on a 2^-23 scale plus a power-of-two Scaling exponent,
 * converts them to and from a MathNet Vector, checks them, and round-trips through the text
 * "Scaling;matlab-vector". FilterCoefficients holds two double vectors, B and A, with A defaulting
 * to Vector(1, 1). It serializes them as two braced double arrays, B first, and Parse reads them
 * back in that order. FilterCoefficientsSerializer exposes that Parse and ToString through the
 * Ratatosk serializer interfaces.
 */
using System;
using System.Linq;
using CyveZo.Algorithm.Core.LinearAlgebra;

namespace CyveZo.Algorithm.Core.Filter
{
  [System.Serializable]
  public class Filter
  {
    /// <summary>
    /// Raw integers; the real coefficient is value * 2^Scaling * 2^-23.
    /// </summary>
    public int[] FixedPointCoefficients { get; set; }

    public int Scaling{ get; set;}

    public MathNet.Numerics.LinearAlgebra.Vector Coefficients
    {
      // For example, fixed value 4194304 with Scaling 1 gives 4194304 * 2 / 8388608 = 1.0.
      get { return FixedPointCoefficients.ToVector () * Math.Pow (2.0, Scaling) * Math.Pow (2.0, -23); }
      set
      {
        // Scales by 2^23 and rounds half to even with Convert.ToInt32, which throws
        // OverflowException once a value reaches about ±256. Scaling is reset to 0 so the getter
        // returns the rounded inputs, for example 0.5 becomes 4194304.
        var fix1 = value * Math.Pow (2.0, 23);
        FixedPointCoefficients = (fix1).Select (Convert.ToInt32).ToArray ();
        Scaling = 0;
      }
    }

    public bool IsStable()
    {
      // Treats the coefficient vector as a polynomial and checks that every root lies strictly
      // inside the unit circle.
      return MathNet.Numerics.LinearAlgebra.Matlab.max(MathNet.Numerics.LinearAlgebra.Matlab.abs(MathNet.Numerics.LinearAlgebra.Matlab.roots(Coefficients))) < 1;
    }

    public bool IsCorrectNumberOfCoefficients()
    {
      return FixedPointCoefficients.Length == 6;
    }

    public bool IsInRange()
    {
      // Checks the unsigned 24-bit range 0 to 16777215; Min and Max throw
      // InvalidOperationException on an empty array.
      return 0 <= FixedPointCoefficients.Min() && FixedPointCoefficients.Max() <= 16777215;
    }

    public bool IsSymmetry()
    {
      // Compares mirrored pairs from both ends. The middle element of an odd length is not
      // checked, and an empty or one-element array counts as symmetric.
      for (var i = 0; i < FixedPointCoefficients.Length / 2; i++)
      {
        if(FixedPointCoefficients[i] != FixedPointCoefficients[FixedPointCoefficients.Length - 1 - i])
          return false;
      }

      return true;
    }

    public override string ToString()
    {
      var coefficientsStr = FixedPointCoefficients.ToVector().ToMatlabString();
      // Parse splits this text on ';' and reads Scaling from the first part and the vector from
      // the second.
      return string.Format("{0};{1}", Scaling, coefficientsStr);
    }

    public static Filter Parse(string value)
    {
      var array = value.Split(';');
      return new Filter
        {
          Scaling = int.Parse(array[0]),
          FixedPointCoefficients = MathNet.Numerics.LinearAlgebra.Vector.ParseMatlabString(array[1]).Select(Convert.ToInt32).ToArray(),
        };
    }

    #region Equality members
    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;
      var o = obj as Filter;
      // Compares the stored integers and Scaling, not the derived Coefficients, so Scaling 1 with
      // [1] is unequal to Scaling 0 with [2] even though both give the same values.
      return o != null && (FixedPointCoefficients.SequenceEqual(o.FixedPointCoefficients) && Scaling == o.Scaling);
    }

    public override int GetHashCode()
    {
      // The hash uses the same fields as Equals, so equal filters hash alike.
      var hash = Scaling;
      foreach (var c in FixedPointCoefficients)
        hash = unchecked(hash * 31 + c);
      return hash;
    }
    #endregion
  }

  [Serializable]
  public class FilterCoefficients
  {
    public readonly MathNet.Numerics.LinearAlgebra.Vector A;
    public readonly MathNet.Numerics.LinearAlgebra.Vector B;

    public FilterCoefficients()
    {
    }
    public FilterCoefficients(MathNet.Numerics.LinearAlgebra.Vector b, MathNet.Numerics.LinearAlgebra.Vector a = null)
    {
      if (null == a)
      {
        a = new MathNet.Numerics.LinearAlgebra.Vector(1, 1);
      }

      this.A = a;
      this.B = b;

    }

    public override string ToString()
    {
      // B comes before A, matching the order in which Parse reads the braced groups.
      var s = Ratatosk.ValueSerializer.CreateSerializer(typeof(double[]));
      var a = s.Serialize(this.A.ToArray());
      return s.Serialize(this.B.ToArray()) + "," + a;
    }

    public static FilterCoefficients Parse(string value)
    {
      var s = Ratatosk.ValueSerializer.CreateSerializer(typeof(double[]));
      // The lazy pattern matches each braced group separately, and each match value keeps its
      // braces. With fewer than two groups, indexing m[1] throws ArgumentOutOfRangeException.
      var exp = @"{(.*?)}"; //matches anything between { }
      var r = new System.Text.RegularExpressions.Regex(exp);
      var m = r.Matches(value);

      return new FilterCoefficients((MathNet.Numerics.LinearAlgebra.Vector)(double[])s.Deserialize(m[0].Value),(MathNet.Numerics.LinearAlgebra.Vector)(double[])s.Deserialize(m[1].Value));
    }

    #region Equality members

    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;
      var o = obj as FilterCoefficients;

      // The static object.Equals defers to the Vector type's own Equals for A and B.
      return   o != null && ( Equals(this.A, o.A) && Equals(this.B, o.B));
    }

    public override int GetHashCode()
    {
      unchecked
      {
        return TypesAndConverters.EqualsHelper.ShiftAndWrap(this.A.GetHashCode(), 2) ^ this.B.GetHashCode();
      }
    }
    #endregion
  }

  public class FilterCoefficientsSerializer : Ratatosk.ValueSerializer, Ratatosk.IStringSerializer<FilterCoefficients>
  {
    public FilterCoefficients FromString(string text)
    {
      return FilterCoefficients.Parse(text);
    }

    public string ToString(FilterCoefficients instance)
    {
      return instance.ToString();
    }

    #region ValueSerializer Members

    public override object Deserialize(string text)
    {
      return this.FromString(text);
    }

    public override string Serialize(object value)
    {
      return this.ToString((FilterCoefficients)value);
    }
    #endregion
  }
}
