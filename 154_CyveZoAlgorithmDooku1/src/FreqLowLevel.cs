using System;
using System.Globalization;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku1
{
    /// <summary>
    /// Holds one frequency-lowering setting as three text parts, written and read in the form
    /// Level:Kneepoint;CompressionRatio, e.g. "2:1500;3".
    /// </summary>
    public class FreqLowLevel
    {
        #region Data

        private const string FormatError = "The format of the FreqlowLevel is not correct, it should be like [Level:Kneepoint;CompressionRatio]";

        public string Level { get; set; }

        public string Kneepoint { get; set; }

        public string CompressionRatio { get; set; }

        public static FreqLowLevel Parse(string freqLowLevelString)
        {
            var freqLowLevel = new FreqLowLevel();
            // Exactly one ':' is required; text such as "2:1500:3" or "2" fails here, so the level
            // itself can never contain ':'.
            var s1 = freqLowLevelString.Split(':');
            if (s1.Length != 2)
            {
                throw new FormatException(FormatError);
            }
            freqLowLevel.Level = s1[0];
            // The rest must hold exactly one ';', so "1500;3;4" or "1500" is rejected and the
            // kneepoint cannot contain ';'.
            var s2 = s1[1].Split(';');
            if (s2.Length != 2)
            {
                throw new FormatException(FormatError);
            }
            // Parts are kept as given, without trimming or numeric checks, so an empty part like
            // "2:;3" still parses.
            freqLowLevel.Kneepoint = s2[0];
            freqLowLevel.CompressionRatio = s2[1];
            return freqLowLevel;
        }

        public override string ToString()
        {
            // Round-trips with Parse only while no part contains ':' or ';'; a null
            // CompressionRatio throws here.
            return Level + ":" + Kneepoint + ";" + CompressionRatio.ToString(CultureInfo.InvariantCulture);
        }

        #endregion Data
    }

    /// <summary>
    /// The Serializer for the FreqLowLevel class.
    /// </summary>
    public class FreqLowLevelSerializer : ValueSerializer, IStringSerializer<FreqLowLevel>
    {
        #region Serialization Methods

        /// <summary>
        /// De-serialize a string to <see cref="FreqLowLevel"/>.
        /// </summary>
        /// <param name="text"></param>
        /// <returns>Returns <see cref="FreqLowLevel"/>.</returns>
        public FreqLowLevel FromString(string text)
        {
            return FreqLowLevel.Parse(text);
        }

        /// <summary>
        /// Serialize <see cref="FreqLowLevel"/> to string.
        /// </summary>
        /// <param name="instance"></param>
        /// <returns>Returns the serialized <see cref="string"/>.</returns>
        public string ToString(FreqLowLevel instance)
        {
            return instance.ToString();
        }

        /// <summary>
        /// Deserializes an object.
        /// </summary>
        /// <param name="text"></param>
        /// <returns>De-serialized <see cref="FreqLowLevel"/>.</returns>
        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        /// <summary>
        /// Serializes an object.
        /// </summary>
        /// <param name="value"></param>
        /// <returns>Serialized <see cref="FreqLowLevel"/>.</returns>
        public override string Serialize(object value)
        {
            return ToString((FreqLowLevel)value);
        }
        #endregion
    }
}
