namespace CyveZo.Ratatosk.Numeric
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    ///     Writes a curve as its points in frequency order, "[(125;-5):(250;-3)]", and reads it back.
    /// </summary>
    public class CurveSerializer : ValueSerializer, IStringSerializer<Curve>
    {
        public Curve FromString(string text)
        {
            var points = new SortedList<double, double>();
            foreach (var point in text.Trim().TrimStart('[').TrimEnd(']').Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = point.Trim().TrimStart('(').TrimEnd(')').Split(';');
                if (pair.Length != 2)
                {
                    throw new FormatException("A curve point is written (frequency;gain): " + point);
                }
                points.Add(double.Parse(pair[0], CultureInfo.InvariantCulture), double.Parse(pair[1], CultureInfo.InvariantCulture));
            }
            return new Curve(points);
        }

        public string ToString(Curve instance)
        {
            return "[" + string.Join(":", instance.Select(p => string.Format(CultureInfo.InvariantCulture, "({0:R};{1:R})", p.Key, p.Value))) + "]";
        }

        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        public override string Serialize(object value)
        {
            return ToString((Curve)value);
        }
    }
}
