/*
 * Converts a TelecoilCalibration to and from uppercase hex text. ToString serializes the record to
 * bytes and joins BitConverter's hex pairs without dashes. FromString parses two characters per
 * byte and deserializes them into a new instance. The ValueSerializer overrides send object-typed
 * calls through these two methods.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku3
{
    public class TelecoilCalibrationSerializer : ValueSerializer, IStringSerializer<TelecoilCalibration>
    {
        /// <summary>
        /// The opposite function of <see cref="ToString(CyveZo.Algorithm.Dooku3.TelecoilCalibration)"/>.
        /// </summary>
        public TelecoilCalibration FromString(string text)
        {
            // split text to bytes
            var bytes = new Collection<Byte>();
            // Reads text.Length / 2 pairs, so an odd trailing character is ignored: "0A1" yields
            // the single byte 0x0A.
            for (int i = 0, ix = 0; i < text.Length / 2; ++i, ix += 2)
            {
                bytes.Add(Byte.Parse(text.Substring(ix, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
            }
            
            // Parse to instance
            var result = new TelecoilCalibration();
            result.DeSerialization(bytes.ToArray());
            return result;
        }

        /// <summary>
        /// The opposite function of <see cref="FromString"/>.
        /// </summary>
        public string ToString(TelecoilCalibration instance)
        {
            return BitConverter.ToString(instance.Serialization()).Replace("-", "");
        }

        #region Implementation of ValueSerializer

        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        public override string Serialize(object value)
        {
            // The value must be a TelecoilCalibration, otherwise the cast throws.
            return ToString((TelecoilCalibration) value);
        }

        #endregion
    }
}
