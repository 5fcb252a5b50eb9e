using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.Curves
{
    /// <summary>
    /// The curves of one kind, one per input level.
    /// </summary>
    public class CurveCollection : ObservableCollection<IDomainCurve>, ICloneable
    {
        public CurveCollection()
        {
        }

        /// <summary>
        /// A collection holding the <paramref name="curves"/>.
        /// </summary>
        public CurveCollection(IEnumerable<IDomainCurve> curves) : base(curves)
        {
        }

        /// <summary>
        /// A collection holding <paramref name="curve"/>, or empty when it is null.
        /// </summary>
        public CurveCollection(IDomainCurve curve)
        {
            if (curve != null)
            {
                Add(curve);
            }
        }

        /// <summary>
        /// The first curve at the input level, or null.
        /// </summary>
        public IDomainCurve GetCurveByInputLevel(InputLevel inputLevel)
        {
            return this.FirstOrDefault(c => c != null && c.SoundInputLevel == inputLevel);
        }

        /// <summary>
        /// The first curve of the type, or null.
        /// </summary>
        public IDomainCurve GetCurveByType(CurveType curveType)
        {
            return this.FirstOrDefault(c => c != null && c.CurveType == curveType);
        }

        /// <summary>
        /// The first curve of the type at the input level, or null.
        /// </summary>
        public IDomainCurve GetCurveByType(CurveType curveType, InputLevel inputLevel)
        {
            return this.FirstOrDefault(c => c != null && c.CurveType == curveType && c.SoundInputLevel == inputLevel);
        }

        /// <summary>
        /// The input levels of the curves, in the order of the curves.
        /// </summary>
        public List<InputLevel> GetInputLevels()
        {
            return this.Where(c => c != null).Select(c => c.SoundInputLevel).Distinct().ToList();
        }

        /// <summary>
        /// Sets the soft and loud curves to the values of the medium curve.
        /// </summary>
        public void CopyCurvesFromMidToLowAndHigh()
        {
            var medium = GetCurveByInputLevel(InputLevel.Medium);
            if (medium == null)
            {
                return;
            }

            foreach (var level in new[] { InputLevel.Soft, InputLevel.Loud })
            {
                var curve = GetCurveByInputLevel(level);
                if (curve != null)
                {
                    var copy = (IDomainCurve)medium.Clone();
                    copy.SoundInputLevel = level;
                    this[IndexOf(curve)] = copy;
                }
            }
        }

        /// <summary>
        /// Sets the medium and loud curves to the values of the soft curve.
        /// </summary>
        public void CopyCurvesFromLowToMidAndHigh()
        {
            var soft = GetCurveByInputLevel(InputLevel.Soft);
            if (soft == null)
            {
                return;
            }

            foreach (var level in new[] { InputLevel.Medium, InputLevel.Loud })
            {
                var curve = GetCurveByInputLevel(level);
                if (curve != null)
                {
                    var copy = (IDomainCurve)soft.Clone();
                    copy.SoundInputLevel = level;
                    this[IndexOf(curve)] = copy;
                }
            }
        }

        /// <summary>
        /// A new collection: each curve of this one minus the curve of <paramref name="curves"/> at the same input level.
        /// Curves with no counterpart are copied unchanged.
        /// </summary>
        public CurveCollection SubtractCollection(CurveCollection curves)
        {
            var result = new CurveCollection();
            foreach (var curve in this)
            {
                var difference = (IDomainCurve)curve.Clone();
                difference.Subtract(curves?.GetCurveByInputLevel(curve.SoundInputLevel));
                result.Add(difference);
            }

            return result;
        }

        /// <summary>
        /// A new collection: each curve of this one plus the curve of <paramref name="curves"/> at the same input level.
        /// Curves with no counterpart are copied unchanged.
        /// </summary>
        public CurveCollection AddCollection(CurveCollection curves)
        {
            var result = new CurveCollection();
            foreach (var curve in this)
            {
                var sum = (IDomainCurve)curve.Clone();
                sum.Add(curves?.GetCurveByInputLevel(curve.SoundInputLevel));
                result.Add(sum);
            }

            return result;
        }

        /// <summary>
        /// Rounds the values of every curve to whole numbers.
        /// </summary>
        public void ConvertToIntegers()
        {
            foreach (var curve in this)
            {
                curve?.ConvertToIntegers();
            }
        }

        public object Clone()
        {
            var copy = new CurveCollection();
            foreach (var curve in this)
            {
                copy.Add(curve?.Clone() as IDomainCurve);
            }

            return copy;
        }
    }
}
