/*
 * Adapts BandwidthSettings to ValueSerializer and IStringSerializer, routing both the untyped
 * overrides and the typed methods through BandwidthSettings.Parse and its ToString.
 */
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku1 {
	public class BandwidthSettingsSerializer : ValueSerializer, IStringSerializer<BandwidthSettings> {
		public BandwidthSettings FromString(string text) {
			return BandwidthSettings.Parse(text);
		}

		public string ToString(BandwidthSettings instance) {
			return instance.ToString();
		}

		public override object Deserialize(string text) {
			return this.FromString(text);
		}

		public override string Serialize(object value) {
			return this.ToString((BandwidthSettings)value);
		}
	}
}
