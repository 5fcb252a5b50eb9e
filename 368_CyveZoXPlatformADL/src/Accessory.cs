using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace CyveZo.XPlatform.ADL
{
    /// <summary>
    /// Usage type of the Accessory Data
    /// </summary>
    public class AccessoryData
    {
        /// <summary>
        ///     Amount of usetime
        /// </summary>
        public TimeSpan UseTime;

        /// <summary>
        ///     Quantity of times the accessory was 'entered'
        /// </summary>
        public int Entered;

        /// <summary>
        ///     Nothing exist yet
        /// </summary>
        public AccessoryData() : this(new TimeSpan(0), 0)
        {
        }

        /// <summary>
        ///     Initialize with the given data
        /// </summary>
        /// <param name="useTime">Amount of usetime</param>
        /// <param name="entered">Quantity of times the accessory was 'entered'</param>
        public AccessoryData(TimeSpan useTime, int entered)
        {
            UseTime = useTime;
            Entered = entered;
        }

        public static AccessoryData operator +(AccessoryData a, AccessoryData b)
        {
            // Both operands must be non-null. Use times and entry counts are added field by field
            // into a new instance.
            return new AccessoryData(a.UseTime + b.UseTime, a.Entered+b.Entered);
        }

        /// <summary>
        ///     Return a "deep copy" of the class
        /// </summary>
        /// <returns></returns>
        public AccessoryData DeepCopy()
        {
            return new AccessoryData(UseTime, Entered);
        }

        /// <summary>
        /// Builds a JSON-like string from the fields by reflection. TimeSpan values are quoted and
        /// other values are written raw.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("{");

            var enumerable = typeof(AccessoryData).GetRuntimeFields();
            var first = true;

            foreach (var info in enumerable)
            {
                if (!first)
                {
                    sb.Append(",");
                }

                sb.Append("\"" + info.Name + "\":");
                var e = info.GetValue(this);
                if (e is TimeSpan)
                {
                    sb.Append($"\"{e}\"");
                }
                else
                {
                    sb.Append($"{e}");
                }
                
                first = false;
            }
            sb.Append("}");
            return sb.ToString();
        }
    }

    /// <summary>
    /// Usage of the different Accessories
    /// </summary>
    public class Accessory
    {
        public AccessoryData[] Phone;
        public AccessoryData[] Btb;
        public AccessoryData[] Sas;
        public AccessoryData[] Sm;
        public AccessoryData[] ThirdPartAccessory;

        /// <summary>
        ///     Return a "deep copy" of the class
        /// </summary>
        /// <returns></returns>
        public Accessory DeepCopy()
        {
            // MemberwiseClone shares the arrays, so each one is replaced below. A null array stays
            // null in the copy.
            var copy = (Accessory) MemberwiseClone();
            foreach (var info in typeof(Accessory).GetRuntimeFields())
            {
                var array = new List<AccessoryData>();
                var fields = (AccessoryData[])info.GetValue(this);
                if (fields != null)
                {
                    foreach (var children in fields)
                    {
                        // A null element inside an array would throw here.
                        array.Add(children.DeepCopy());
                    }
                    info.SetValue(copy, array.ToArray());
                }
            }
            return copy;
        }
    }
}
