/*
 * Converts a read-only map from names to Int16 arrays to and from text. Entries are joined with
 * semicolons as key=array, where each array's text comes from ArrayStringSerializer<Int16>. A null
 * or empty map gives an empty string, and an empty string parses back to an empty map.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace CyveZo.Ratatosk.NvramLayout
{
    public class HardwareConfigurationInt16ArraySerializer : ValueSerializer,
                                                             IStringSerializer<HardwareConfigurationInt16Array>
    {
        public string ToString(HardwareConfigurationInt16Array instance)
        {
            if (instance == null || instance.Count == 0)
            {
                return string.Empty;
            }

            var text = instance.Aggregate(
                                          string.Empty,
                                          (ac, kp) =>
                                          ac + ";" + kp.Key + "=" + ArrayStringSerializer<Int16>.ToString(kp.Value));

            // Every entry adds a leading semicolon, so Substring(1) removes only the first one.
            return text.Substring(1);
        }

        public HardwareConfigurationInt16Array FromString(string text)
        {
            var hardwareCfg = new Dictionary<string, Int16[]>();

            var parts = text.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var part in parts)
            {
                // Only the first two '='-separated pieces are used, as key and array text.
                var kp = part.Split(new[] { "=" }, StringSplitOptions.RemoveEmptyEntries);

                var value = ArrayStringSerializer<Int16>.FromString(kp[1]) as Int16[];

                // A repeated key makes Dictionary.Add throw, so duplicate names are rejected.
                hardwareCfg.Add(kp[0], value);
            }

            return new HardwareConfigurationInt16Array(hardwareCfg);
        }

        public override string Serialize(object value)
        {
            return ToString((HardwareConfigurationInt16Array)value);
        }

        public override object Deserialize(string text)
        {
            return FromString(text);
        }
    }
}
