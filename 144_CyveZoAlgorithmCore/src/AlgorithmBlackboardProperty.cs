/*
 * Holds one named value together with its declared type, as the import converters build it.
 * ToString writes int[] and double[] values as a braced list and any other value through its own
 * ToString.
 */
using System;
using System.Globalization;
using System.Linq;

namespace CyveZo.Algorithm.Core
{
    public class AlgorithmBlackboardProperty
    {
        public AlgorithmBlackboardProperty()
        {
            Name = string.Empty;
            Value = null;
            SystemType = null;
        }

        public AlgorithmBlackboardProperty(string name, object value, Type type)
        {
            Name = name;
            Value = value;
            SystemType = type;
        }

        public object Value { get; set; }
        public Type SystemType { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            var vstr = Value.ToString();

            if (SystemType != typeof(int[]) && SystemType != typeof(double[]))
            {
                return vstr;
            }

            // The choice goes by SystemType, not by the runtime type of Value. int[] {1, 2} builds
            // "1, 2, ", which trims to "1, 2,"; dropping the last comma gives "{1, 2}", and an
            // empty array gives "{}".
            vstr = string.Empty;

            if (SystemType == typeof(int[]))
            {
                vstr = ((int[])Value).Aggregate(vstr, (current, i) => current + i.ToString(CultureInfo.InvariantCulture) + ", ");
            }
            else if (SystemType == typeof(double[]))
            {
                vstr = ((double[])Value).Aggregate(vstr, (current, i) => current + i.ToString(CultureInfo.InvariantCulture) + ", ");
            }

            vstr = vstr.Trim();
            if (vstr.EndsWith(",", StringComparison.Ordinal))
            {
                vstr = vstr.Remove(vstr.Length - 1, 1);
            }

            return string.Format("{{{0}}}", vstr);
        }
    }
}
