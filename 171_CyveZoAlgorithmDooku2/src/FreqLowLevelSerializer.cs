/*
 * Holds a level setting as three strings written as Level:Kneepoint;CompressionRatio and converts
 * between that text and the object for the serializer framework. Parse splits on ':' then ';', and
 * ToString joins the parts with the same separators, so parsed text round-trips unchanged. The
 * untyped Deserialize and Serialize forward to FromString and ToString.
 */
using CyveZo.Ratatosk;
using System;
using System.Globalization;

namespace CyveZo.Algorithm.Dooku2
{
    public class FreqLowLevel
    {
        private const string FormatError = "The format of the FreqlowLevel is not correct, it should be like [Level:Kneepoint;CompressionRatio]";
        public String Level { get; set; }
        public String Kneepoint { get; set; }
        public String CompressionRatio { get; set; }

        public static FreqLowLevel Parse(string freqLowLevelString)
        {
            FreqLowLevel result = new FreqLowLevel();
            // Example: "40:50;2" gives Level "40", then "50;2" gives Kneepoint "50" and
            // CompressionRatio "2"; an extra ':' or ';' changes the part count and throws.
            string[] array = freqLowLevelString.Split(':');
            if (array.Length != 2)
                throw new FormatException(FreqLowLevel.FormatError);
            result.Level = array[0];
            string[] pair = array[1].Split(';');
            if (pair.Length != 2)
                throw new FormatException(FreqLowLevel.FormatError);


            // Parts stay as text with no numeric check, so ":;" parses into three empty strings.
            result.Kneepoint = pair[0];
            result.CompressionRatio = pair[1];
            return result;

        }

        public override string ToString()
        {
            return this.Level + ":" + this.Kneepoint + ";" + this.CompressionRatio.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class FreqLowLevelSerializer : ValueSerializer, IStringSerializer<FreqLowLevel>
    {
        public FreqLowLevel FromString(string text)
        {
            return FreqLowLevel.Parse(text);
        }

        public string ToString(FreqLowLevel instance)
        {
            return instance.ToString();
        }

        public override Object Deserialize(String text)
        {
            return this.FromString(text);
        }

        public override String Serialize(Object value)
        {
            // A value of any other type throws InvalidCastException here.
            return this.ToString((FreqLowLevel)value);
        }
    }
}
