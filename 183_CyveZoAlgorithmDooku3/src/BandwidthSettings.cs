/*
 * Pairs a bandwidth name with a numeric setting and converts it to and from the text "Name:Value",
 * e.g. "Wide:1.5". ToString and Parse both use the invariant culture, so the text round-trips on
 * any locale. Equality and hashing compare both fields.
 */
using System;
using System.Globalization;
using System.Text;
using CyveZo.Algorithm.Dooku3.TypesAndConverters;
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku3
{
	public class BandwidthSettings
	{
		public readonly string Bandwidth;
		public readonly double Settings;

		public BandwidthSettings()
		{
		}
		public BandwidthSettings(string bandwidth, double settings)
		{
			this.Bandwidth = bandwidth;
			this.Settings = settings;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, null)) return false;

			BandwidthSettings casted = obj as BandwidthSettings;
			return casted != null
				&& Equals(Bandwidth, casted.Bandwidth)
				&& Equals(Settings, casted.Settings);
		}

		public override int GetHashCode()
		{
			return EqualsHelper.ShiftAndWrap(Bandwidth.GetHashCode(), 2)
				^ Settings.GetHashCode();
		}

		public override string ToString()
		{
			// The invariant culture keeps '.' as the decimal separator that Parse expects; 0.25 is
			// written "0.25" even under a comma locale.
			string strSettings = Settings.ToString(CultureInfo.InvariantCulture);
			StringBuilder sb = new StringBuilder(Bandwidth.Length + 1 + strSettings.Length);
			sb.Append(Bandwidth);
			sb.Append(":");
			sb.Append(strSettings);
			return sb.ToString();
		}

		public static BandwidthSettings Parse(string text)
		{
			string[] splitted = text.Split(':');
			// Exactly one colon is accepted: "A:2:3" splits into three parts and "A2" into one, so
			// both throw here. A non-number after the colon makes double.Parse throw instead.
			if (splitted.Length != 2)
				throw new FormatException(string.Format(CultureInfo.InvariantCulture, "The format of '{0}' is wrong Bandwidth:Settings", text));

			return new BandwidthSettings(splitted[0],
										 double.Parse(splitted[1], CultureInfo.InvariantCulture));
		}
	}

}
