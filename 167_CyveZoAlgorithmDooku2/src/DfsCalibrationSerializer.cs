using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku2
{
    public class DfsCalibrationSerializer : ValueSerializer, IStringSerializer<DfsCalibration>
    {
        /// <summary>
        /// Parses pairs of hex digits; an odd final character is ignored and non-hex text throws
        /// FormatException.
        /// </summary>
        public DfsCalibration FromString(string text)
        {
            var ori = new Collection<byte>();
            var i = 0;
            var j = 0;
            while (i < text.Length / 2)
            {
                ori.Add(byte.Parse(text.Substring(j, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                ++i;
                j += 2;
            }
            var result = new DfsCalibration();
            // On a length mismatch the result stays a default calibration, not an error.
            result.DeSerialization(ori.ToArray());
            return result;
        }

        public string ToString(DfsCalibration instance)
        {
            // Uppercase hex with the separators removed, two characters per byte, which FromString
            // accepts.
            return BitConverter.ToString(instance.Serialization()).Replace("-", "");
        }

        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        public override string Serialize(object value)
        {
            return ToString((DfsCalibration)value);
        }
    }
}
