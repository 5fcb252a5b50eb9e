/*
 * Adapts BandwidthSettings to the Ratatosk serializer contracts, so that the typed and the
 * object-based calls both go through the class's own Parse and ToString using the
 * 'Bandwidth:Settings' text form.
 */
namespace CyveZo.Algorithm.Dooku2
{
  using CyveZo.Ratatosk;

  public class BandwidthSettingsSerializer : ValueSerializer, IStringSerializer<BandwidthSettings>
  {
    public BandwidthSettings FromString(string text)
    {
      return BandwidthSettings.Parse(text);
    }

    public string ToString(BandwidthSettings instance)
    {
      return instance.ToString();
    }

    public override object Deserialize(string text)
    {
      return this.FromString(text);
    }

    public override string Serialize(object value)
    {
      // Any value that is not a BandwidthSettings throws InvalidCastException at this cast.
      return this.ToString((BandwidthSettings)value);
    }
  }
}
