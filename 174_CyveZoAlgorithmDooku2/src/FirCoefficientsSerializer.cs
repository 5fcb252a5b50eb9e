using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku2
{
  /// <summary>
  /// Convert from FilterCoefficients format to string and reverse.
  /// </summary>
  public class FirCoefficientsSerializer : ValueSerializer, IStringSerializer<FirCoefficients>
  {
    /// <summary>
    /// Deserialize from string.
    /// </summary>
    /// <param name="text">String to deserialize.</param>
    /// <returns>Filter coefficients.</returns>
    public new FirCoefficients FromString(string text)
    {
      // Any format error is passed up from Parse.
      return FirCoefficients.Parse(text);
    }

    /// <summary>
    /// Serializes to string.
    /// </summary>
    /// <param name="instance">Filter coefficients.</param>
    /// <returns>String representation.</returns>
    public new string ToString(FirCoefficients instance)
    {
      // A null instance throws NullReferenceException.
      return instance.ToString();
    }

    public override object Deserialize(string text)
    {
      return FromString(text);
    }

    public override string Serialize(object value)
    {
      // The cast throws if value is not FirCoefficients.
      return ToString((FirCoefficients)value);
    }
  }
}
