/*
 * Pairs a bandwidth label with a numeric setting and converts it to and from the text form
 * "Bandwidth:Settings", using the invariant culture for the number so the text reads the same on
 * every locale.
 */
using System;
using System.Globalization;
using System.Text;
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku1 {
	public class BandwidthSettings {
		public string Bandwidth {
			get;
			set;
		}

		public double Settings {
			get;
			set;
		}

		public override string ToString() {
			var settingsText = Settings.ToString(CultureInfo.InvariantCulture);
			var totalCapacity = Bandwidth.Length + 1 + settingsText.Length;

			var builder = new StringBuilder(totalCapacity);
			builder.Append(Bandwidth);
			builder.Append(":");
			builder.Append(settingsText);

			return builder.ToString();
		}

		public static BandwidthSettings Parse(string text) {
			// Text with no colon or more than one is rejected, so "wide:1.5" parses to "wide" and
			// 1.5 but "a:b:1" throws.
			var segments = text.Split(':');
			if (segments.Length != 2) {
				var message = string.Format(CultureInfo.InvariantCulture, "The format of '{0}' is wrong Banwidth:Settings", text);
				throw new FormatException(message);
			}

			return new BandwidthSettings {
				Bandwidth = segments[0],
				Settings = double.Parse(segments[1], CultureInfo.InvariantCulture),
			};
		}
	}
}
