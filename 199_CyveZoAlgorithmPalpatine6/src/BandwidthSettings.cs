/*
 * Converts a bandwidth name and a numeric setting to and from a "name:value" text form, with the
 * number written and read in invariant culture. The serializer class forwards to ToString and
 * Parse, so both of its serialization paths share that one format.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Numeric;

namespace CyveZo.Algorithm.Palpatine6
{
    public class BandwidthSettings
    {
        public string Bandwidth { get; set; }
        public double Settings { get; set; }

        public override string ToString()
        {
            // Invariant culture keeps "." as the decimal point, so the text reads back the same in
            // any locale; for example, 2.5 becomes "name:2.5".
            string valueStr = Settings.ToString(CultureInfo.InvariantCulture);
            var sb = new StringBuilder(Bandwidth.Length + 1 + valueStr.Length);
            sb.Append(Bandwidth);
            sb.Append(":");
            sb.Append(valueStr);
            return sb.ToString();
        }

        public static BandwidthSettings Parse(string text)
        {
            // A name that contains ':' splits into more than two parts and is rejected here, so
            // such a name cannot be read back.
            string[] parts = text.Split(':');
            if (parts.Length != 2)
            {
                throw new FormatException(string.Format(CultureInfo.InvariantCulture, "The format of '{0}' is wrong Banwidth:Settings", text));
            }

            // A value part that is not a number makes double.Parse throw a FormatException.
            return new BandwidthSettings { Bandwidth = parts[0], Settings = double.Parse(parts[1], CultureInfo.InvariantCulture) };
        }
    }

    public class BandwidthSettingsSerializer : ValueSerializer, IStringSerializer<BandwidthSettings>
    {
        #region IStringSerializer<BandwidthSettings> Members

        public BandwidthSettings FromString(string text)
        {
            return BandwidthSettings.Parse(text);
        }

        public string ToString(BandwidthSettings instance)
        {
            return instance.ToString();
        }

        #endregion

        #region ValueSerializer Members

        public override object Deserialize(string text)
        {
            return this.FromString(text);
        }

        public override string Serialize(object value)
        {
            return this.ToString((BandwidthSettings)value);
        }

        #endregion
    }
}
