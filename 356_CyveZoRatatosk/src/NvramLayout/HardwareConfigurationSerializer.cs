/*
 * Converts a read-only string-to-Int16 map to and from comma-separated key=value text, each value
 * written as four lowercase hex digits. Serialize and Deserialize are untyped entry points
 * forwarding to ToString and FromString.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.NvramLayout
{
    public class HardwareConfigurationSerializer : ValueSerializer, IStringSerializer<HardwareConfiguration>
    {
        public string ToString(HardwareConfiguration instance)
        {
            if (instance == null || instance.Count == 0)
            {
                return string.Empty;
            }

            // For example {gain:-2} gives ",gain=fffe"; the leading comma is then cut by
            // Substring(1).
            var text = instance.Aggregate(string.Empty,
                                          (ac, kp) => ac + string.Format(@",{0}={1:x4}", kp.Key, kp.Value));

            return text.Substring(1);
        }

        public HardwareConfiguration FromString(string text)
        {
            var hardwareCfg = new Dictionary<string, Int16>();

            var parts = text.Split(new[] {","}, StringSplitOptions.RemoveEmptyEntries);

            foreach (var part in parts)
            {
                var kp = part.Split(new[] {"="}, StringSplitOptions.RemoveEmptyEntries);

                // Convert.ToInt16 with base 16 reads "fffe" back as -2, so negative values
                // round-trip.
                var value = Convert.ToInt16(kp[1], 16);

                hardwareCfg.Add(kp[0], value);
            }

            return new HardwareConfiguration(hardwareCfg);
        }

        public override string Serialize(object value)
        {
            return ToString((HardwareConfiguration) value);
        }

        public override object Deserialize(string text)
        {
            return FromString(text);
        }
    }
}
