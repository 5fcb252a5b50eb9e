/*
 * Adapts BandwidthSettings to two serializer contracts: the untyped Deserialize and Serialize
 * forward to the typed FromString and ToString, which use Parse and the class's own ToString.
 */
using CyveZo.Algorithm.Dooku3.TypesAndConverters;
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku3
{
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


		#region ValueSerializer

		public override object Deserialize(string text)
		{
			return FromString(text);
		}

		public override string Serialize(object value)
		{
			return this.ToString((BandwidthSettings)value);
		}

		#endregion

	}
}
