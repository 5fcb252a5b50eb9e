/*
 * Extends the base properties with per-accessory usage data and a BassStates view of
 * Bass3StateHistogram, both handled through reflection over public fields. Every constructor
 * starts the five accessory arrays with four zeroed entries each. The copy constructor then
 * replaces them with a validated deep copy when the source also carries accessory data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CyveZo.XPlatform.ADL.Interface;
using CyveZo.XPlatform.ADL.Serializer;

namespace CyveZo.XPlatform.ADL
{
    public class AdlPropertiesAccessory : ADLPropertiesBase, IAdlPropertiesAccessory
    {
        /// <summary>
        /// InitializeExtentProperties assigns this backing field directly, which skips the setter's
        /// checks.
        /// </summary>
        private Accessory _accessory;

        public Accessory Accessory
        {
            get { return _accessory; }
            set
            {
                // Checks every field of Accessory before storing it. Each array must hold exactly
                // 4 entries, and each UseTime must be from zero up to MaximumTime in hours,
                // rounded to 3 decimals. On failure the setter throws and the previous value
                // stays.
                foreach (var info in typeof(Accessory).GetRuntimeFields())
                {
                    var list = ((AccessoryData[])info.GetValue(value)).ToList();
                    if (list.Count != 4)
                    {
                        throw new ArgumentException($"The Accessory {info.Name} needs {4} programs.");
                    }

                    if (list.Any(name => name.UseTime < new TimeSpan(0) || name.UseTime.TotalHours > DataLoggingConverter.Round3(DataLoggingConverter.MaximumTime.TotalHours)))
                    {
                        throw new ArgumentOutOfRangeException($"The {nameof(Accessory)} shall be in range of  0 to {DataLoggingConverter.Round3(DataLoggingConverter.MaximumTime.TotalHours)}");
                    }
                }
                _accessory = value;
            }
        }

        public BassStates BassStates
        {
            get
            {
                var stateses = new BassStates();
                // The index-th BassStates field, in reflection order, gets the index-th histogram
                // value converted from hours. For example, 1.5 becomes 01:30:00, rounded to whole
                // seconds.
                typeof (BassStates).GetRuntimeFields().ForEach((info, index) =>
                {
                    info.SetValue(stateses, TimeSpan.FromHours(Bass3StateHistogram[index]).Round());
                }
                );
                return stateses;
            }
            set
            {
                // The reverse mapping, in the same field order: each TimeSpan becomes fractional
                // hours, so 90 minutes becomes 1.5.
                Bass3StateHistogram = typeof(BassStates).GetRuntimeFields().Select(info => ((TimeSpan)info.GetValue(value)).TotalHours).ToArray();
            }
        }

        public AdlPropertiesAccessory()
        {
            InitializeExtentProperties();
        }

        public AdlPropertiesAccessory(ADLPropertiesBase baseProperties) : base(baseProperties)
        {
            InitializeExtentProperties();
            var a = baseProperties as IAdlPropertiesAccessory;
            if (a != null)
            {
                // The copy goes through the Accessory setter, so the source's data is validated as
                // well.
                Accessory = a.Accessory.DeepCopy();
            }
        }

        private static AccessoryData[] Create()
        {
            // Range(1, 4) only sets the count: it builds four separate zeroed entries.
            return Enumerable.ToList(Enumerable.Range(1, 4)).Select(_ => new AccessoryData(new TimeSpan(0), 0)).ToArray();
        }

        private void InitializeExtentProperties()
        {
            _accessory = new Accessory
            {
                Phone = Create(),
                Btb = Create(),
                Sas = Create(),
                Sm = Create(),
                ThirdPartAccessory = Create()
            };
        }
    }

    internal static class Ext
    {
        /// <summary>
        /// Like foreach, but it also passes the element's zero-based position to the action.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T,int> action)
        {
            var index = 0;
            foreach (var element in source) action.Invoke(element, index++);
        }

        public static TimeSpan Round(this TimeSpan span)
        {
            // Math.Round uses banker's rounding by default, so 2.5 s rounds to 2 s and 3.5 s
            // rounds to 4 s.
            return TimeSpan.FromSeconds(Math.Round(span.TotalSeconds));
        }
    }
}
