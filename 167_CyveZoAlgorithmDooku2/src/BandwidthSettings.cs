// ReSharper disable UseNameofExpression
// ReSharper disable MemberCanBePrivate.Global
namespace CyveZo.Algorithm.Dooku2
{
  using System;
  using System.Globalization;
  using System.Text;
  using CyveZo.Algorithm.Dooku2.TypesAndConverters;

  /// <summary>
  /// Immutable pair of a text and a number whose text form 'Bandwidth:Settings' is read back by
  /// Parse.
  /// </summary>
  public class BandwidthSettings
  {
    public readonly string Bandwidth;
    public readonly double Settings;

    public BandwidthSettings()
    {}

    public BandwidthSettings(string bandwidth, double settings)
    {
      this.Bandwidth = bandwidth;
      this.Settings = settings;
    }

    #region object overrides
    public override bool Equals(object obj)
    {
      if (obj == null)
      {
        return false;
      }

      var other = obj as BandwidthSettings;

      if (other != null)
      {
        // string.Equals treats two null texts as equal, and double.Equals treats NaN as equal to
        // NaN.
        return string.Equals(this.Bandwidth, other.Bandwidth) && this.Settings.Equals(other.Settings);
      }
      else
      {
        return false;
      }
    }

    public override int GetHashCode()
    {      
      // Combines the hashes of the same two fields that Equals compares, so equal instances hash
      // alike.
      return EqualsHelper.ShiftAndWrap(this.Bandwidth.GetHashCode(), 2) ^ this.Settings.GetHashCode();
    }

    public override string ToString()
    {
      // Invariant culture keeps '.' as the decimal separator, so 2.5 becomes "2.5" on any machine,
      // which is what Parse expects.
      var settingsAsText = this.Settings.ToString(CultureInfo.InvariantCulture);

      var sb = new StringBuilder(this.Bandwidth.Length + 1 + settingsAsText.Length);
      sb.Append(this.Bandwidth);
      sb.Append(":");
      sb.Append(settingsAsText);

      return sb.ToString();
    }
    #endregion

    public static BandwidthSettings Parse(string text)
    {
      // Exactly one colon is required: "wide:1.5" gives "wide" and 1.5, while "a:b:1" or text
      // without a colon throws FormatException, as does a non-numeric second part.
      var result = text.Split(new[] { ':' });

      if (result.Length != 2)
      {
        throw new FormatException(string.Format(CultureInfo.InvariantCulture, "The format of '{0}' is wrong Bandwidth:Settings", text));
      }
      
      return new BandwidthSettings(
        result[0], 
        double.Parse(result[1], CultureInfo.InvariantCulture));
    }
  }
}
