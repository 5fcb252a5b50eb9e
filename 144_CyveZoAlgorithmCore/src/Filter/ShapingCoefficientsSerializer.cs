/*
 * ShapingCoefficients joins a bandwidth string, two Filter objects B and A, and an output scaling
 * as "Bandwidth;{B};{A};ScalingOut", where each filter writes its own "Scaling;vector" text.
 * Filter text contains ';' itself, so Parse takes only the first and last ';' fields directly. It
 * finds the two filters by matching brace positions. ShapingCoefficientsSerializer passes Parse
 * and ToString through to the Ratatosk serializer interfaces.
 */
namespace CyveZo.Algorithm.Core.Filter
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  [Serializable]
  public class ShapingCoefficients
  {
    public Filter B { get; set; } = new Filter();
    public Filter A { get; set; } = new Filter();
    public string Bandwidth;
    public int ScalingOut;

    public override string ToString()
    {
      return $"{Bandwidth};{{{B}}};{{{A}}};{ScalingOut}";
    }
    /// <summary>
    /// Returns every index of c in order. The search starts at index 1, so a character at index 0
    /// is not reported; in the serialized form, index 0 belongs to Bandwidth.
    /// </summary>
    private static List<int> Find (string text, char c)
    {
      var startIndex = 0;
      var listHashSet = new List<int>();
      do
      {
        startIndex = text.IndexOf(c, startIndex + 1);
        if (startIndex != -1)
        {
          listHashSet.Add(startIndex);
        }
      } while (startIndex != -1);
      return listHashSet;
    }

    /// <summary>
    /// Returns each outermost braced group, braces included. For example, with opens [o1, o2] and
    /// closes [c1, c2], the lists become [o1, o2, c2+1] and [c1, c1, c2]. At i=1, o2 &gt; c1 emits
    /// text o1..c1, and at i=2, c2+1 &gt; c2 emits o2..c2.
    /// </summary>
    private static string [] FindFilter (string text)
    {
      var startIndex = 0;

      List<int> openBraces = Find(text, '{');
      List<int> closeBraces = Find(text, '}');;
      // A sentinel open placed past the last close forces the final group to be emitted; with no
      // '}' at all, Last throws InvalidOperationException.
      openBraces.Add(closeBraces.Last() + 1);
      // Repeating the first close shifts the list so closeBraces[i] is the close before
      // openBraces[i].
      closeBraces.Insert(0, closeBraces.First());
      var list = new List<string>();

      for (var i = 0; i < openBraces.Count; i++)
      {
        if (openBraces[i] > closeBraces[i])
        {
          list.Add(text.Substring(openBraces[startIndex], closeBraces[i] - openBraces[startIndex] + 1));
          startIndex = i;
        }
      }

      return list.ToArray();
    }

    public static ShapingCoefficients Parse(string text)
    {
      // Only the first and last fields are used, so Bandwidth must not contain ';'.
      var splits = text.Split(';');
      var stringofBA = FindFilter(text);
      return new ShapingCoefficients
        {
          Bandwidth = splits.First(),
          ScalingOut = int.Parse(splits.Last()),
          B = Filter.Parse(stringofBA[0].Substring(1, stringofBA[0].Length - 2)),
          A = Filter.Parse(stringofBA[1].Substring(1, stringofBA[1].Length - 2)),
        };
    }

    #region Equality members
    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;
      var o = obj as ShapingCoefficients;
      return o != null && (Equals(this.A, o.A) && Equals(this.B, o.B) && ScalingOut == o.ScalingOut && Bandwidth == o.Bandwidth);
    }
    public override int GetHashCode()
    {
      var hash = 17;
      // Only the coefficients are hashed, which stays consistent with Equals because objects it
      // calls equal have equal coefficients.
      foreach (var c in A.FixedPointCoefficients.Concat(B.FixedPointCoefficients))
        hash = unchecked(hash * 31 + c);
      return hash;
    }
    #endregion
  }

  public class ShapingCoefficientsSerializer : Ratatosk.ValueSerializer, Ratatosk.IStringSerializer<ShapingCoefficients>
  {
    public ShapingCoefficients FromString(string text)
    {
      return ShapingCoefficients.Parse(text);
    }

    public string ToString(ShapingCoefficients instance)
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
      return this.ToString((ShapingCoefficients)value);
    }
    #endregion
  }
}
