/*
 * Converts a read-only string-to-int map to and from text of comma-separated key=value pairs, each
 * value written as eight lowercase hex digits. Serialize and Deserialize forward to ToString and
 * FromString.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace CyveZo.Ratatosk.NvramLayout
{
    public class HardwareConfiguration32Serializer : ValueSerializer, IStringSerializer<HardwareConfiguration32>
    {
        public override string Serialize(object value)
        {
            return ToString(value as HardwareConfiguration32);
        }

        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        public string ToString(HardwareConfiguration32 instance)
        {
            if (instance == null || instance.Count == 0)
            {
                return string.Empty;
            }

            // Each pair gets a leading comma, e.g. {a:1,b:-1} gives ",a=00000001,b=ffffffff";
            // Substring(1) then drops only the first comma.
            var text = instance.Aggregate(string.Empty, (ac, kp) => ac + string.Format(@",{0}={1:x8}", kp.Key, kp.Value));

            return text.Substring(1);
        }

        public HardwareConfiguration32 FromString(string text)
        {
            var hardwareCfg = new Dictionary<string, Int32>();

            var parts = text.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var part in parts)
            {
                var kp = part.Split(new[] { "=" }, StringSplitOptions.RemoveEmptyEntries);

                // Base-16 parsing reads "ffffffff" back as -1, so negative values round-trip.
                var value = Convert.ToInt32(kp[1], 16);

                hardwareCfg.Add(kp[0], value);
            }

            return new HardwareConfiguration32(hardwareCfg);
        }
    }
}
